// Stand-in for Unity (UnityEngine.UI.ScrollRect): dragging moves the content's anchoredPosition
// inside the viewport; after the drag the content keeps its velocity (inertia) and an elastic or
// clamped content returns within the viewport; normalized positions come from the content and
// viewport rects as in Unity.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this one has no scroll-wheel handling, no scrollbars and no
    /// onValueChanged event, so only left-button drags and LateUpdate move the content and nothing
    /// is told when it moves.
    /// </summary>
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public bool inertia = true;
        public float decelerationRate = 0.135f;

        /// <summary>
        /// No OnDisable resets these two: Unity's ScrollRect clears the velocity and the dragging
        /// flag when the component is disabled, while this stub keeps both, so a drag cut short by
        /// disabling still counts as dragging when the component is enabled again.
        /// </summary>
        private Vector2 itsVelocity;
        private bool itsDragging;
        private Vector2 itsPointerStartLocalCursor;
        private Vector2 itsContentStartPosition;
        private Vector2 itsPrevPosition;
        private Vector2 itsViewMin, itsViewMax, itsContentMin, itsContentMax;

        public Vector2 velocity
        {
            get { return itsVelocity; }
            set { itsVelocity = value; }
        }

        protected RectTransform viewRect
        {
            get { return viewport != null ? viewport : (RectTransform)transform; }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            itsVelocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
            {
                return;
            }
            UpdateBounds();
            itsPointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out itsPointerStartLocalCursor);
            itsContentStartPosition = content.anchoredPosition;
            itsDragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            itsDragging = false;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!itsDragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
            {
                return;
            }
            Vector2 aLocalCursor;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out aLocalCursor))
            {
                return;
            }
            UpdateBounds();
            Vector2 aPosition = itsContentStartPosition + (aLocalCursor - itsPointerStartLocalCursor);
            Vector2 anOffset = CalculateOffset(aPosition - content.anchoredPosition);
            aPosition += anOffset;
            if (movementType == MovementType.Elastic)
            {
                Vector2 aViewSize = itsViewMax - itsViewMin;
                if (anOffset.x != 0)
                {
                    aPosition.x = aPosition.x - RubberDelta(anOffset.x, aViewSize.x);
                }
                if (anOffset.y != 0)
                {
                    aPosition.y = aPosition.y - RubberDelta(anOffset.y, aViewSize.y);
                }
            }
            SetContentAnchoredPosition(aPosition);
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!horizontal)
            {
                position.x = content.anchoredPosition.x;
            }
            if (!vertical)
            {
                position.y = content.anchoredPosition.y;
            }
            if (position != content.anchoredPosition)
            {
                content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        protected virtual void LateUpdate()
        {
            if (content == null)
            {
                return;
            }
            UpdateBounds();
            // This is the scaled Time.deltaTime, unlike Unity, which uses Time.unscaledDeltaTime
            // here; with a time scale of zero the delta is zero, so the guard below skips both
            // inertia and the elastic return until time runs again.
            float aDeltaTime = Time.deltaTime;
            Vector2 anOffset = CalculateOffset(Vector2.zero);
            if (aDeltaTime > 0.0f)
            {
                if (!itsDragging && (anOffset != Vector2.zero || itsVelocity != Vector2.zero))
                {
                    Vector2 aPosition = content.anchoredPosition;
                    for (int anAxis = 0; anAxis < 2; anAxis++)
                    {
                        if (movementType == MovementType.Elastic && anOffset[anAxis] != 0)
                        {
                            float aSpeed = itsVelocity[anAxis];
                            aPosition[anAxis] = SmoothDamp(content.anchoredPosition[anAxis], content.anchoredPosition[anAxis] + anOffset[anAxis], ref aSpeed, elasticity, aDeltaTime);
                            if (Mathf.Abs(aSpeed) < 1)
                            {
                                aSpeed = 0;
                            }
                            itsVelocity[anAxis] = aSpeed;
                        }
                        else if (inertia)
                        {
                            itsVelocity[anAxis] *= (float)Math.Pow(decelerationRate, aDeltaTime);
                            if (Mathf.Abs(itsVelocity[anAxis]) < 1)
                            {
                                itsVelocity[anAxis] = 0;
                            }
                            aPosition[anAxis] += itsVelocity[anAxis] * aDeltaTime;
                        }
                        else
                        {
                            itsVelocity[anAxis] = 0;
                        }
                    }
                    if (movementType == MovementType.Clamped)
                    {
                        aPosition += CalculateOffset(aPosition - content.anchoredPosition);
                    }
                    SetContentAnchoredPosition(aPosition);
                }
                if (itsDragging && inertia)
                {
                    Vector2 aNewVelocity = (content.anchoredPosition - itsPrevPosition) / aDeltaTime;
                    itsVelocity = Vector2.Lerp(itsVelocity, aNewVelocity, aDeltaTime * 10);
                }
            }
            itsPrevPosition = content.anchoredPosition;
        }

        private float GetNormalizedPosition(int theAxis)
        {
            UpdateBounds();
            float aContentSize = itsContentMax[theAxis] - itsContentMin[theAxis];
            float aViewSize = itsViewMax[theAxis] - itsViewMin[theAxis];
            if (aContentSize <= aViewSize || Mathf.Approximately(aContentSize, aViewSize))
            {
                return itsViewMin[theAxis] > itsContentMin[theAxis] ? 1 : 0;
            }
            return (itsViewMin[theAxis] - itsContentMin[theAxis]) / (aContentSize - aViewSize);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (content == null)
            {
                return;
            }
            UpdateBounds();
            float aHiddenLength = (itsContentMax[axis] - itsContentMin[axis]) - (itsViewMax[axis] - itsViewMin[axis]);
            float aContentMinPosition = itsViewMin[axis] - value * aHiddenLength;
            Vector3 aLocalPosition = content.localPosition;
            float aNewLocalPosition = aLocalPosition[axis] + aContentMinPosition - itsContentMin[axis];
            if (Mathf.Abs(aLocalPosition[axis] - aNewLocalPosition) > 0.01f)
            {
                aLocalPosition[axis] = aNewLocalPosition;
                content.localPosition = aLocalPosition;
                itsVelocity[axis] = 0;
                UpdateBounds();
            }
        }

        // The viewport's rect and the content's corners, both in the viewport's local space; content
        // smaller than the viewport counts as viewport-sized around its pivot.
        protected void UpdateBounds()
        {
            Rect aViewRect = viewRect.rect;
            itsViewMin = new Vector2(aViewRect.xMin, aViewRect.yMin);
            itsViewMax = new Vector2(aViewRect.xMax, aViewRect.yMax);
            if (content == null)
            {
                itsContentMin = itsContentMax = Vector2.zero;
                return;
            }
            Vector3[] aCorners = new Vector3[4];
            content.GetWorldCorners(aCorners);
            itsContentMin = new Vector2(float.MaxValue, float.MaxValue);
            itsContentMax = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 aCorner in aCorners)
            {
                Vector2 aLocal = viewRect.InverseTransformPoint(aCorner);
                itsContentMin = new Vector2(Mathf.Min(itsContentMin.x, aLocal.x), Mathf.Min(itsContentMin.y, aLocal.y));
                itsContentMax = new Vector2(Mathf.Max(itsContentMax.x, aLocal.x), Mathf.Max(itsContentMax.y, aLocal.y));
            }
            for (int anAxis = 0; anAxis < 2; anAxis++)
            {
                float anExcess = (itsViewMax[anAxis] - itsViewMin[anAxis]) - (itsContentMax[anAxis] - itsContentMin[anAxis]);
                if (anExcess > 0)
                {
                    float aShift = -anExcess * (content.pivot[anAxis] - 0.5f);
                    itsContentMin[anAxis] += aShift - anExcess * 0.5f;
                    itsContentMax[anAxis] += aShift + anExcess * 0.5f;
                }
            }
        }

        // How far the content (moved by theDelta) must move back to stay within the viewport.
        private Vector2 CalculateOffset(Vector2 theDelta)
        {
            Vector2 anOffset = Vector2.zero;
            if (movementType == MovementType.Unrestricted)
            {
                return anOffset;
            }
            Vector2 aMin = itsContentMin + theDelta;
            Vector2 aMax = itsContentMax + theDelta;
            if (horizontal)
            {
                float aMaxOffset = itsViewMax.x - aMax.x;
                float aMinOffset = itsViewMin.x - aMin.x;
                if (aMinOffset < -0.001f)
                {
                    anOffset.x = aMinOffset;
                }
                else if (aMaxOffset > 0.001f)
                {
                    anOffset.x = aMaxOffset;
                }
            }
            if (vertical)
            {
                float aMaxOffset = itsViewMax.y - aMax.y;
                float aMinOffset = itsViewMin.y - aMin.y;
                if (aMaxOffset > 0.001f)
                {
                    anOffset.y = aMaxOffset;
                }
                else if (aMinOffset < -0.001f)
                {
                    anOffset.y = aMinOffset;
                }
            }
            return anOffset;
        }

        private static float RubberDelta(float theOverStretching, float theViewSize)
        {
            return (1 - (1 / ((Mathf.Abs(theOverStretching) * 0.55f / theViewSize) + 1))) * theViewSize * Mathf.Sign(theOverStretching);
        }

        // Unity's Mathf.SmoothDamp (critically damped spring), for the elastic return.
        private static float SmoothDamp(float theCurrent, float theTarget, ref float theVelocity, float theSmoothTime, float theDeltaTime)
        {
            theSmoothTime = Mathf.Max(0.0001f, theSmoothTime);
            float anOmega = 2.0f / theSmoothTime;
            float anX = anOmega * theDeltaTime;
            float anExp = 1.0f / (1.0f + anX + 0.48f * anX * anX + 0.235f * anX * anX * anX);
            float aChange = theCurrent - theTarget;
            float aTemp = (theVelocity + anOmega * aChange) * theDeltaTime;
            theVelocity = (theVelocity - anOmega * aTemp) * anExp;
            float anOutput = theTarget + (aChange + aTemp) * anExp;
            if ((theTarget - theCurrent > 0.0f) == (anOutput > theTarget))
            {
                anOutput = theTarget;
                theVelocity = (anOutput - theTarget) / theDeltaTime;
            }
            return anOutput;
        }
    }
}
