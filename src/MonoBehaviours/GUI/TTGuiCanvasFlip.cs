/*
 * Mirrors this object horizontally for the left-handed setting. It listens for settings changes
 * from Awake until destruction and only reacts to the left-handed setting, setting x scale to -1
 * or back to 1.
 */
using UnityEngine;
using KGF;

public class TTGuiCanvasFlip : KGFObject
{
  protected override void KGFAwake()
  {
    TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    TTGlobals.EventSettingsChanged -= HandleEventSettingsChanged;
  }

  protected virtual void HandleEventSettingsChanged(object arg1, TTSetting arg2)
  {
    if(arg2 == TTSetting.LeftHanded)
    {
      UpdateFlipState();
    }
  }

  public void UpdateFlipState()
  {
    if(TTGlobals.GetSettingLeftHanded() == true)
    {
      transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
    }else
    {
      transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    }
  }
}
