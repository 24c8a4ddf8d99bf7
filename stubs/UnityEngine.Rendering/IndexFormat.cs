// Stand-in for Unity (UnityEngine.Rendering.IndexFormat): the index width a Mesh declares.
namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}
