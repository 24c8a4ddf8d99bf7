// Stand-in for Keijiro's KlakSyphon (Klak.Syphon.SyphonServer) and KlakNDI (Klak.Ndi.NdiSender,
// NdiResources, CaptureMethod): components that hold their settings; nothing is shared (rendering output
// is plain in the stand-in). A server or sender logs when it starts publishing and when it is removed, as
// the other applications that receive it would see it.
using UnityEngine;

namespace Klak.Syphon
{
    public class SyphonServer : MonoBehaviour
    {
        public bool alphaSupport;
        public Texture sourceTexture;

        void Start()
        {
            Debug.Log("Syphon server " + name + " publishes " + (sourceTexture != null ? sourceTexture.name + " " + sourceTexture.width + "x" + sourceTexture.height : "nothing"));
        }

        void OnDestroy()
        {
            Debug.Log("Syphon server " + name + " stopped");
        }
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
        /// <summary>
        /// These two are held but never read here; in KlakNDI they choose what is captured and
        /// whether alpha is sent.
        /// </summary>
        public bool keepAlpha;
        public CaptureMethod captureMethod;
        public RenderTexture sourceTexture;

        private NdiResources itsResources;

        public void SetResources(NdiResources resources)
        {
            itsResources = resources;
        }

        void Start()
        {
            Debug.Log("NDI sender " + ndiName + " publishes " + (sourceTexture != null ? sourceTexture.name + " " + sourceTexture.width + "x" + sourceTexture.height : "nothing"));
        }

        void OnDestroy()
        {
            Debug.Log("NDI sender " + ndiName + " stopped");
        }
    }
}
