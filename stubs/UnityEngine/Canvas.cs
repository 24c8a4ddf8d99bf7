// Stand-in for Unity (UnityEngine.Canvas, RenderMode): a root canvas in screen space lays its
// RectTransform over the screen (pivot in the screen centre, size = screen size / scaleFactor, scaled
// by scaleFactor), so that the world space of a screen-space canvas is screen pixels. Nothing renders.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private float itsScaleFactor = 1.0f;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100.0f;

        public float scaleFactor
        {
            get { return itsScaleFactor; }
            set
            {
                itsScaleFactor = value;
                UpdateScreenRect();
            }
        }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas aRoot = this;
                for (Transform aTransform = transform.parent; aTransform != null; aTransform = aTransform.parent)
                {
                    Canvas aCanvas = aTransform.GetComponent<Canvas>();
                    if (aCanvas != null)
                    {
                        aRoot = aCanvas;
                    }
                }
                return aRoot;
            }
        }

        private void Awake()
        {
            UpdateScreenRect();
        }

        private void OnEnable()
        {
            UpdateScreenRect();
        }

        // A screen space canvas (overlay, or camera mode without a camera) covers the screen in pixels.
        private void UpdateScreenRect()
        {
            if (renderMode == RenderMode.WorldSpace || (renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null) || !isRootCanvas)
            {
                return;
            }
            RectTransform aRectTransform = GetComponent<RectTransform>();
            if (aRectTransform == null)
            {
                return;
            }
            aRectTransform.anchorMin = Vector2.zero;
            aRectTransform.anchorMax = Vector2.zero;
            aRectTransform.pivot = new Vector2(0.5f, 0.5f);
            aRectTransform.sizeDelta = new Vector2(Screen.width / itsScaleFactor, Screen.height / itsScaleFactor);
            aRectTransform.localScale = new Vector3(itsScaleFactor, itsScaleFactor, itsScaleFactor);
            aRectTransform.rotation = Quaternion.identity;
            aRectTransform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0.0f);
        }
    }
}
