/*
 * Each time the component is enabled, it looks up the translation of itsText in GetText and raises
 * itsEventData with that translation as its single string argument, named Text.
 */
using UnityEngine;
using KGF;

public class KGFGetTextHelper : MonoBehaviour
{
    [HideInInspector]
    public KGFEvent.KGFEventData itsEventData = new KGFEvent.KGFEventData(true, new KGFEvent.EventParameterType[] { new KGFEvent.EventParameterType("Text", typeof(string)) });


    public string itsText = "";

    protected virtual void OnEnable()
    {
        UpdateText();
    }

    private void UpdateText()
    {
        string translation = GetText.GetTranslation(itsText);

        itsEventData.Trigger(this, new object[]{ translation });
    }
}
