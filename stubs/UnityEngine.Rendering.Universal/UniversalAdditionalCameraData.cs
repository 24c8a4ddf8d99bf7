// Stand-in for Unity URP (UnityEngine.Rendering.Universal.UniversalAdditionalCameraData, AntialiasingMode,
// CameraExtensions): the per-camera URP settings, plain: they keep the values set on them.
namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode
    {
        None = 0,
        FastApproximateAntialiasing = 1,
        SubpixelMorphologicalAntiAliasing = 2
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }

        // The index of the renderer in the pipeline asset's list that this camera uses.
        public int rendererIndex { get; private set; }

        public void SetRenderer(int index)
        {
            rendererIndex = index;
        }
    }

    public static class CameraExtensions
    {
        // As URP: the camera's data component, added to its GameObject if it has none yet.
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            UniversalAdditionalCameraData aData = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            if (aData == null)
            {
                aData = camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            }
            return aData;
        }
    }
}
