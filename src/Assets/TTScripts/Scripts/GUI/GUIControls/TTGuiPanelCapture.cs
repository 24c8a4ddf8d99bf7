/*
 * Shows a captured image of this control's own screen area. Each GUI mode change asks the camera
 * manager to capture this control's rect, and the texture sent back through the manager's capture
 * event is set on the RawImage on the same object.
 */
using UnityEngine.UI;

public class TTGuiPanelCapture : TTGuiControl
{
    private TTData itsData;
    private RawImage itsRawImage;

    protected override void KGFAwake()
    {
        base.KGFAwake();

        itsRawImage = GetComponent<RawImage>();        
        itsRectTransform = GetComponent<UnityEngine.RectTransform>();
    }

    public override void StartInternal()
    {
        base.StartInternal();
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventGuiModeChanged += theVacuumLayers => HandleEventGuiModeChange();

        itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
        itsCameraManager.EventCapturedGuiRect += HandleEventCapturedGuiRect;
    }

    private void HandleEventGuiModeChange()
    {
        itsCameraManager.CaptureGuiRect(itsRectTransform);
    }

    private void HandleEventCapturedGuiRect(UnityEngine.Texture2D theTexture)
    {
        UnityEngine.Debug.Log("HandleEventCapturedGuiRect: " + theTexture);
        // Every texture the manager raises on this event lands here, because the handler is
        // subscribed to the manager's shared event.
        itsRawImage.texture = theTexture;
    }
}
