/*
 * Sets the external display camera's orthographic size once at start, using the stored canvas
 * aspect and TTSceneGraphCameraManager.CalculateOrthographicSize; later aspect changes are not
 * applied here.
 */
using UnityEngine;

public class TTExternalDisplayController : MonoBehaviour
{
    [SerializeField] private Camera _externalDisplayCamera;
    TTSceneGraphCameraManager _sceneGraphCameraManager;

    private void Start()
    {
        _sceneGraphCameraManager = KGFAccessor.GetObject<TTSceneGraphCameraManager>();
        var canvasAspect = TTGlobals.GetSettingCanvasAspect();
        var orthographicSize = TTSceneGraphCameraManager.CalculateOrthographicSize(canvasAspect);
        _externalDisplayCamera.orthographicSize = orthographicSize;
    }
}
