/*
 * Puts a translated string on the Text component of the same object. itsText is a key that is
 * looked up through KGF.GetText on start and on each re-enable, and GetTexts exposes that key for
 * the IKGFGetText interface.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TTGuiText : KGFObject, IKGFGetText
{
    public string               itsText;

    Text                        itsLabel;

    protected override void     Awake()
    {
        base.Awake();

        itsLabel = GetComponent<Text>();
    }

	// Use this for initialization
	void    Start()
	{
        UpdateButtonText();

        TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public List<string>     GetTexts()
    {
        List<string>    tList = new List<string>();
        tList.Add(itsText);

        return tList;
    }

    void    UpdateButtonText()
    {
        // Without a Text component on this object, nothing is shown and no error is raised.
        if (itsLabel != null)
        {
            itsLabel.text = KGF.GetText.GetTranslation(itsText);
        }
    }

    void    OnEnable()
    {
        UpdateButtonText();
    }

    public void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
    }
}
