// Stand-in for Keijiro's KlakSyphon (Klak.Syphon.SyphonServer) and KlakNDI (Klak.Ndi.NdiSender,
// NdiResources, CaptureMethod): components that hold their settings; nothing is shared (rendering output
// is plain in the stand-in).
using UnityEngine;

namespace Klak.Syphon
{
    public class SyphonServer : MonoBehaviour
    {
        public bool alphaSupport;
        public Texture sourceTexture;
    }
}

namespace Klak.Ndi
{
    public enum CaptureMethod
    {
        GameView,
        Camera,
        Texture
    }

    /// <summary>KlakNDI's resource asset (a ScriptableObject in Unity).</summary>
    public class NdiResources : Object
    {
    }

    public class NdiSender : MonoBehaviour
    {
        public string ndiName;
        public bool keepAlpha;
        public CaptureMethod captureMethod;
        public RenderTexture sourceTexture;

        private NdiResources itsResources;

        public void SetResources(NdiResources resources)
        {
            itsResources = resources;
        }
    }
}
