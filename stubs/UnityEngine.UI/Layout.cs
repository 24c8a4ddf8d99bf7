// Stand-in for Unity (UnityEngine.UI.LayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup,
// LayoutElement, CanvasScaler): layout components hold their values (children are placed by the
// project's own code); CanvasScaler sets its canvas's scale factor from the screen size as Unity does.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing = 0;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinHeight = -1;
        [SerializeField] private float m_PreferredWidth = -1;
        [SerializeField] private float m_PreferredHeight = -1;

        public virtual float minHeight
        {
            get { return m_MinHeight; }
            set { m_MinHeight = value; }
        }

        public virtual float preferredWidth
        {
            get { return m_PreferredWidth; }
            set { m_PreferredWidth = value; }
        }

        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { m_PreferredHeight = value; }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected float m_MatchWidthOrHeight = 0;

        private Canvas itsCanvas;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            itsCanvas = GetComponent<Canvas>();
            Handle();
        }

        protected override void OnDisable()
        {
            if (itsCanvas != null)
            {
                itsCanvas.scaleFactor = 1;
            }
            base.OnDisable();
        }

        protected virtual void Update()
        {
            Handle();
        }

        // ScaleWithScreenSize matches width or height by matchWidthOrHeight (Unity's log-space blend).
        protected virtual void Handle()
        {
            if (itsCanvas == null || !itsCanvas.isRootCanvas || itsCanvas.renderMode == RenderMode.WorldSpace)
            {
                return;
            }
            // Only ScaleWithScreenSize computes a factor here, so ConstantPhysicalSize falls back
            // to the scaleFactor field just like ConstantPixelSize, unlike Unity, which derives
            // that mode's factor from the screen's DPI.
            float aScaleFactor = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                double aLogWidth = Math.Log(Screen.width / m_ReferenceResolution.x, 2);
                double aLogHeight = Math.Log(Screen.height / m_ReferenceResolution.y, 2);
                // This stub always blends by matchWidthOrHeight, unlike Unity's CanvasScaler,
                // which also offers the Expand and Shrink screen match modes.
                aScaleFactor = (float)Math.Pow(2, aLogWidth + (aLogHeight - aLogWidth) * m_MatchWidthOrHeight);
            }
            itsCanvas.scaleFactor = aScaleFactor;
        }
    }
}
