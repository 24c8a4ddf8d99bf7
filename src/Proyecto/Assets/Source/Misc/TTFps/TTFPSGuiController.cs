using UnityEngine;
using UnityEngine.UI;

// The FPS counter panel: shows FPSCounter's value and moves to the place of the current GUI mode
// (paint mode, animation mode or full screen).
public class TTFPSGuiController : MonoBehaviour
{
    public Text itsText;
    public Vector2 itsPositionPaintMode;
    public Vector2 itsPositionAnimationMode;
    public Vector2 itsPositionFullScreen;

    private bool itsFullScreen;

    void Update()
    {
        if (itsText != null)
        {
            itsText.text = Mathf.RoundToInt(FPSCounter.Instance.GetCurrentFPS()) + " FPS";
        }
    }

    public void HandleFullScreen(bool theFullScreen)
    {
        itsFullScreen = theFullScreen;
        UpdatePosition(false);
    }

    public void UpdatePosition(bool theForcePaintMode)
    {
        Vector2 aPosition = itsPositionAnimationMode;
        if (itsFullScreen)
        {
            aPosition = itsPositionFullScreen;
        }
        else if (theForcePaintMode || KGFAccessor.GetObject<TTData>().GetGuiMode() == TTData.eGuiMode.ePaint)
        {
            aPosition = itsPositionPaintMode;
        }
        GetComponent<RectTransform>().anchoredPosition = aPosition;
    }
}
