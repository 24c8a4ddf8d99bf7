// Stand-in for Unity (UnityEngine.Experimental.Rendering.GraphicsFormat): src/ imports the namespace and
// uses nothing from it; the enum holds the formats that match the RenderTextureFormats declared here.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB = 8,
        R8G8B8A8_UNorm = 4,
        B8G8R8A8_UNorm = 88
    }
}
