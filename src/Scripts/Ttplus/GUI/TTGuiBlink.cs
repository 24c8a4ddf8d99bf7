/*
 * Makes a GUI control pulse between two colors while blinking is on. Update calls Blink every
 * frame, which advances a phase in degrees by blink speed times 360 per second and colors the
 * control from the sine of that phase. StartBlinking and StopBlinking both set the first color.
 */
using UnityEngine;

public class TTGuiBlink: KGFObject 
{
    public float itsBlinkSpeed = 1f;
    TTGuiControl itsControl;

    public Color itsColor1;
    public Color itsColor2;

    bool itsIsBlinking = false;

    float itsTime;

    protected override void KGFAwake()
    {
        base.KGFAwake();

        itsControl = GetComponent<TTGuiControl>();
    }

    public void Blink()
    {

        if(!itsIsBlinking)
        {
            return;
        }

        if (itsControl == null)
        {
            itsControl = GetComponent<TTGuiControl>();
            return;
        }

        itsTime += Time.deltaTime * itsBlinkSpeed * 360f;
        itsTime = itsTime % 360f;
        // Sine mapped into 0..1: phase 0 gives 0.5, 90 gives 1 (itsColor2) and 270 gives 0
        // (itsColor1).
        float aValue = (Mathf.Sin(itsTime * Mathf.Deg2Rad) + 1) / 2f;

        itsControl.SetColor(Color.Lerp(itsColor1, itsColor2, aValue));
    }

    public void StartBlinking()
    {
        itsControl.SetColor(itsColor1);
        itsIsBlinking = true;
    }

    public void StopBlinking()
    {
        itsControl.SetColor(itsColor1);
        itsIsBlinking = false;
    }

    void Update()
    {
        Blink();
    }

    public Color GetOriginalColor()
    {
        return itsColor1;
    }

    public void SetBlinkColor(Color originalColor, Color blinkColor, float alpha)
    {
        var value = 1 - alpha;
        itsColor1 = originalColor;
        // Blends toward the blink color by alpha across all four channels: alpha 0.25 gives 75%
        // original plus 25% blink color.
        itsColor2 = originalColor * value + blinkColor * alpha;
    }
}
