// Stand-in for Unity (UnityEngine.Camera): holds its settings; pixel sizes from the target texture
// or the screen; screen <-> world points from the camera transform (orthographic: real maths).
// Render() draws nothing.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum TransparencySortMode
    {
        Default = 0,
        Perspective = 1,
        Orthographic = 2,
        CustomAxis = 3
    }

    public class Camera : Behaviour
    {
        public enum GateFitMode
        {
            None = 0,
            Vertical = 1,
            Horizontal = 2,
            Fill = 3,
            Overscan = 4
        }

        /// <summary>
        /// The perspective field of view is fixed here at 60 degrees, measured vertically, and
        /// drives every perspective screen and world conversion. Unity's Camera instead has a
        /// settable fieldOfView property, which starts at 60.
        /// </summary>
        const float FieldOfView = 60f; // of a perspective camera

        float? itsAspect;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public RenderTexture activeTexture { get { return targetTexture; } }
        public int targetDisplay { get; set; }
        public bool allowMSAA { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public TransparencySortMode transparencySortMode { get; set; }
        public GateFitMode gateFit { get; set; } = GateFitMode.Horizontal;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get
            {
                Rect aRect = rect;
                return new Rect(aRect.x * TargetWidth, aRect.y * TargetHeight, aRect.width * TargetWidth, aRect.height * TargetHeight);
            }
            set
            {
                rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
            }
        }

        public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
        public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

        // pixelWidth / pixelHeight until set.
        public float aspect
        {
            get
            {
                Rect aRect = pixelRect;
                return itsAspect ?? (aRect.height == 0f ? 1f : aRect.width / aRect.height);
            }
            set { itsAspect = value; }
        }

        public void Render() { }

        // Half sizes of the view at the given distance.
        void GetHalfSize(float theDistance, out float theHalfWidth, out float theHalfHeight)
        {
            theHalfHeight = orthographic ? orthographicSize : theDistance * (float)Math.Tan(FieldOfView * Math.PI / 360.0);
            theHalfWidth = theHalfHeight * aspect;
        }

        // z of the point: the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect aRect = pixelRect;
            float aHalfWidth, aHalfHeight;
            GetHalfSize(position.z, out aHalfWidth, out aHalfHeight);
            var aLocal = new Vector3(((position.x - aRect.x) / aRect.width * 2f - 1f) * aHalfWidth,
                                     ((position.y - aRect.y) / aRect.height * 2f - 1f) * aHalfHeight, position.z);
            return transform.position + (transform.rotation * aLocal);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Rect aRect = pixelRect;
            Vector3 aLocal = TransformMath.Inverse(transform.rotation) * (position - transform.position);
            float aHalfWidth, aHalfHeight;
            GetHalfSize(aLocal.z, out aHalfWidth, out aHalfHeight);
            return new Vector3(aRect.x + (aLocal.x / aHalfWidth + 1f) * 0.5f * aRect.width,
                               aRect.y + (aLocal.y / aHalfHeight + 1f) * 0.5f * aRect.height, aLocal.z);
        }
    }
}
