/*
 * Applies the stored antialiasing choice to a serialized list of URP camera data and to the scene
 * graph viewport camera. Awake starts a coroutine that waits, finds the scene graph camera
 * manager, reads the saved AA type, applies it through SwitchType, re-applies the saved MSAA
 * quality when the type is MSAA, and picks a quality level from the supersampling setting.
 * SwitchType and SetMSAAQuality both persist their value through TTGlobals and then ask the camera
 * manager to rebuild the viewport render texture. Both therefore need the manager that the delayed
 * load finds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class TTAASetting : MonoBehaviour
{
    /// <summary>
    /// Starts at x8 but is overwritten from the stored setting by the load coroutine and by both
    /// getters.
    /// </summary>
    private MSAAQuality _currentMSAAQuality = MSAAQuality.x8;
    private TTSceneGraphCameraManager itsSceneGraphCameraManager;
    private UniversalAdditionalCameraData _cameraData;
    [SerializeField] private System.Collections.Generic.List<UniversalAdditionalCameraData> _cameraDataList;

    public AAType CurrentType { get; private set; }

    void Awake()
    {
        // The string overload passes 1 as the coroutine's single argument, so the delay is one
        // second.
        StartCoroutine(nameof(LoadAASettingsDelayed), 1);
    }

    IEnumerator LoadAASettingsDelayed(float delayInSeconds = 1)
    {
        
        yield return new WaitForSeconds(delayInSeconds);
        // The manager is only assigned here, so SwitchType and SetMSAAQuality must not run before
        // this point.
        itsSceneGraphCameraManager = FindObjectOfType<TTSceneGraphCameraManager>();
        var aaType = GetAAType();

        SwitchType(aaType);

        if (aaType == AAType.MSAA)
        {
            _currentMSAAQuality = GetMSAAQuality();
            SetMSAAQuality(_currentMSAAQuality);
        }

        // The supersampling setting, read with 0 as its second argument, selects quality level 2
        // when set and level 0 otherwise.
        if (TTGlobals.GetSetting(TTSetting.SuperSampling, 0))
            QualitySettings.SetQualityLevel(2);
        else
            QualitySettings.SetQualityLevel(0);
    }

    public void SwitchType(AAType type)
    {
        TTGlobals.SetSettingAAType(type);
        CurrentType = type;

        // MSAA sets every listed camera's post-process antialiasing to None, just like None does;
        // the MSAA quality itself is applied separately through SetMSAAQuality.
        switch (type)
        {
            case AAType.None:

                foreach (var data in _cameraDataList)
                {
                    data.antialiasing = AntialiasingMode.None;
                }

                break;

            case AAType.FXAA:

                foreach (var data in _cameraDataList)
                {
                    data.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
                }

                break;

            case AAType.SMAA:

                foreach (var data in _cameraDataList)
                {
                    data.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                }

                break;

            case AAType.MSAA:

                foreach (var data in _cameraDataList)
                {
                    data.antialiasing = AntialiasingMode.None;
                }

                break;
        }

        // The render texture is rebuilt before the viewport camera receives its AA settings, and
        // listeners of OnViewportRenderTextureCreated then get the viewport camera's current
        // target texture.
        itsSceneGraphCameraManager.UpdateViewportRenderTexture();
        itsSceneGraphCameraManager.UpdateViewportCameraAASettings(type);
        itsSceneGraphCameraManager.OnViewportRenderTextureCreated?.Invoke(itsSceneGraphCameraManager.GetViewportCamera().GetCamera().targetTexture);
    }

    public AAType GetAAType()
    {
        return TTGlobals.GetSettingAAType();
    }

    public void SetMSAAQuality(MSAAQuality quality)
    {
        _currentMSAAQuality = quality;
        // The setting is stored first and the viewport render texture is rebuilt afterwards.
        TTGlobals.SetSettingMSAAQuality(quality);
        itsSceneGraphCameraManager.UpdateViewportRenderTexture();
    }

    public MSAAQuality GetMSAAQuality()
    {
        _currentMSAAQuality = TTGlobals.GetSettingMSAAQuality();
        return _currentMSAAQuality;
    }

    public int GetMSAAQualityAsInt()
    {
        // Re-reads the stored setting, so the result follows TTGlobals rather than the last local
        // value; any quality other than x2, x4 or x8 yields 0.
        _currentMSAAQuality = TTGlobals.GetSettingMSAAQuality();

        switch (_currentMSAAQuality)
        {
            case MSAAQuality.x2:
                return 2;
            case MSAAQuality.x4:
                return 4;
            case MSAAQuality.x8:
                return 8;
            default:
                return 0;
        }
    }
}
