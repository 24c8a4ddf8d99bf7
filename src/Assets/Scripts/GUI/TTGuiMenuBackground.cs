/*
 * Keeps the background color in step between a color chooser, TTData and the network client. A
 * change in the chooser is stored in TTData as HSL with alpha forced to 1, converted to RGB, and
 * sent over the network. A change in TTData, and each OnEnable, pushes the stored HSL color back
 * into the chooser. The IsPro setting decides whether the chooser or the palette is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiMenuBackground : TTGuiControl
{
    private TTData itsData;
    public TTGuiColorChooser itsColorChooser;
    public GameObject itsColorPalette;
    public TTNetworkClient itsNetworkClient;

    public override void StartInternal()
	{
		base.StartInternal();

        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventBackgroundColorChanged += new System.Action<bool>(HandleEventBackgroundColorChanged);

        itsColorChooser.EventColorChanged += new System.Action<Color>(HandleEventColorChooserColorChanged);

        // This overwrites whatever was assigned to the public field with the instance from the
        // accessor.
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
    }

    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
	{
		base.HandleEventSettingsChanged (arg1, arg2);
		if(arg2 == TTSetting.IsPro)
		{
			if(!TTGlobals.GetIsPro())
			{
				itsColorChooser.gameObject.SetActive(false);
				itsColorPalette.SetActive(true);
			}
			else
			{
				itsColorChooser.gameObject.SetActive(true);
				itsColorPalette.SetActive(false);
			}
		}
	}

    private void HandleEventColorChooserColorChanged(Color theColor)
    {
        Color aColorHSL = theColor;
        // Alpha is forced to 1, so the chooser's alpha never reaches the stored or sent color.
        aColorHSL.a = 1f;
        itsData.SetBackgroundColorHSLA(aColorHSL, false);
        // RGB is derived from the HSL value as read back from TTData, not directly from the
        // chooser color.
        itsData.SetBackgroundcolorRGBA(KGFUtility.HSL_to_RGB(itsData.GetBackgroundColorHSLA(true)));
        itsNetworkClient.SendChangeBackgroundColor(aColorHSL);
    }

    private void HandleEventBackgroundColorChanged(bool theFromNetwork)
    {
        // OnEnable calls this, and itsData stays null until StartInternal has run, so such early
        // calls do nothing.
        if (itsData == null)
            return;
        Color aColorHSL = itsData.GetBackgroundColorHSLA(true);
        itsColorChooser.SetColorHSL(aColorHSL, false);
        itsColorChooser.SetAlpha(aColorHSL.a, false);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        HandleEventBackgroundColorChanged(false);
    }
}
