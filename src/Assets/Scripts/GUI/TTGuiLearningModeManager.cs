/*
 * Applies the values of a default learning mode entry when ApplyDefaultMessage is called.
 * itsLearningModeEntryDefault must be assigned in the inspector first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TTGuiLearningModeManager : KGFObject
{
    public TTLearningModeEntry itsLearningModeEntryDefault;
    
    private void Start()
    {
    }

    private void HandleEventSettingsChanged(object theObject, TTSetting theSetting)
    {
    }

    public void ApplyDefaultMessage()
    {
        itsLearningModeEntryDefault.ApplyValues();
    }
}
