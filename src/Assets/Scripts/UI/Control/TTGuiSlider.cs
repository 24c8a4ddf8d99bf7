/*
 * A UI slider control that keeps a normalized position in itsValue and eases it each frame toward
 * itsTargetValue, resizing the anchors of a fill panel and moving a handle to match. A press calls
 * Reset to record the screen start point and the previous position. A drag turns the screen offset
 * since then into a relative position, scaled by sensitivity and wrap style. A tap instead sets
 * the target from the absolute tap point, snapping near the ends and, for center sliders, near the
 * middle. GetValue and SetValue map between the normalized value and the itsOutputValueMin to
 * itsOutputValueMax range. Pointer enter and exit behave like press and release.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using TMPro;

public class TTGuiSlider : TTGuiControl
{
	public bool itsUseTapAnimation = true;
	public RectTransform itsHandle;
	public bool itsIsCenterSlider = false;
	/// <summary>
	/// A full-range drag covers itsWidth divided by this factor, so width 400 and sensitivity 2
	/// means 200 pixels move the value by 1.0.
	/// </summary>
	public float itsSensitivity = 1.0f;
	public float itsOutputValueMin = 0.0f;
	public float itsOutputValueMax = 1.0f;
	/// <summary>
	/// The normalized value currently shown, while itsTargetValue is where Update eases it.
	/// </summary>
	protected float itsValue = 0.0f;
	protected float itsTargetValue = 0.0f;

	public bool itsIsVertical = false;
	private Canvas itsCanvas;
	protected RectTransform itsRectTransformSlider;
	protected TTGuiControl itsRectTransformSliderControl;
	public TTGuiControl itsMask;
	public Image itsSlider;

	public Action EventValueChanged = null;
	public Action EventTouchStart = null;
	public Action EventTouchEnd = null;

	/// <summary>
	/// The last computed normalized position. Inspector values here set the starting value in
	/// StartInternal, and Reset copies them into the Old fields so that a new drag continues from
	/// them.
	/// </summary>
	public float itsCurrentPositionX;
	public float itsCurrentPositionY;
	protected float itsCurrentPositionOldX;
	protected float itsCurrentPositionOldY;
	/// <summary>
	/// Screen-pixel position where the current press began; drag offsets are measured from it.
	/// </summary>
	protected float itsStartPositionX;
	protected float itsStartPositionY;

	// for readability
	private Vector2 itsLeft;
	private Vector2 itsTop;
	private Vector2 itsRight;
	private Vector2 itsBottom;
	/// <summary>
	/// Screen-space size from CalculateClientRect, used as the divisor in the click and drag math.
	/// </summary>
	protected float itsWidth;
	protected float itsHeight;
	protected float itsValueOld = 0.0f;


	// icon
	public Image itsIconImage;
	private Vector3 itsIconPosition;
	private Vector3 itsIconPositionIncButtonLabel;

	// lines
	public GameObject itsLineTop;
	public GameObject itsLineBottom;
	[SerializeField] private TMP_Text _sliderLabel;

	/// <summary>
	/// eClamp limits a drag to 0..1, eRepeat wraps it, and eInfinite leaves it unbounded so
	/// GetValue returns it raw.
	/// </summary>
	public enum eWrapStyle
	{
		eClamp,
		eRepeat,
		eInfinite
	}

	public eWrapStyle itsWrapStyleX = eWrapStyle.eClamp;
	public eWrapStyle itsWrapStyleY = eWrapStyle.eClamp;

	protected override void KGFAwake() {
        base.KGFAwake();

		// Caches the icon position and a copy raised by 15 units, which HandleEventSettingsChanged
		// swaps between when button labels are toggled.
		itsIconPosition = itsIconImage.transform.localPosition;
		itsIconPositionIncButtonLabel = itsIconPosition;
		itsIconPositionIncButtonLabel.y += 15;

	}

	public override void StartInternal ()
	{
        base.StartInternal();

		itsCanvas = GetComponentInParent<Canvas>();
		
		// Panel_Slider is the fill whose anchors SetValueInternal resizes; without it only
		// itsValue and the events are updated.
		Transform lTransformMaskSlider = transform.Find("Panel_Slider");
		if(lTransformMaskSlider != null) {
			itsRectTransformSlider = lTransformMaskSlider.GetComponent<RectTransform>();
			itsRectTransformSliderControl = lTransformMaskSlider.GetComponent<TTGuiControl>();
		}

		// The rect must be known before any click or drag math, and Reset then seeds the Old
		// positions from the inspector values.
		CalculateClientRect();
		Reset(new Vector2(itsCurrentPositionX, itsCurrentPositionY));

		// Only a non-zero initial position is applied, and applying it fires EventValueChanged
		// during start.
		if(itsIsVertical && itsCurrentPositionY != 0.0f) {
			SetValueInternal(itsCurrentPositionY, true);
			SetTargetValue(itsCurrentPositionY);
		} else	if(!itsIsVertical && itsCurrentPositionX != 0.0f) {
			SetValueInternal(itsCurrentPositionX, true);
			SetTargetValue(itsCurrentPositionX);
		}
		// Reapplies the current interactable state so the fill and background colors match it.
		SetInteractable(GetInteractable());
	}

	protected void AdaptLines(bool theEnableTopLine, bool theEnableBottomLine) {
		itsLineTop.SetActive(theEnableTopLine);
		itsLineBottom.SetActive(theEnableBottomLine);
	}	

	public virtual void SetHideSliderImage(bool theHide) {
		itsSlider.enabled = !theHide;
	}

	private void CalculateClientRect()
	{
		// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order.
		// The null camera maps world to screen directly, and the field names follow that order,
		// not the real corner names. Corners at x 100 and 500 give itsWidth 400.
		Vector3[] lCorners = new Vector3[4];
		itsRectTransform.GetWorldCorners(lCorners);

		itsLeft = RectTransformUtility.WorldToScreenPoint(null, lCorners[0]);
		itsTop = RectTransformUtility.WorldToScreenPoint(null, lCorners[1]);
		itsRight = RectTransformUtility.WorldToScreenPoint(null, lCorners[2]);
		itsBottom = RectTransformUtility.WorldToScreenPoint(null, lCorners[3]);
		itsWidth = Mathf.Abs(itsRight.x - itsLeft.x);
		itsHeight = itsTop.y - itsBottom.y;
	}

	public void StopAnimating()
	{
		// Jumps straight to the target, so Update has no gap left to animate.
		SetValueInternal(itsTargetValue, true);
	}

	public override void OnPointerEnter(PointerEventData theData)
	{
		base.OnPointerEnter(theData);
		// Hovering alone restarts the drag reference and fires EventTouchStart.
		DoOnPointerDown(theData);
	}

	public override void OnPointerExit(PointerEventData theData)
	{
        base.OnPointerExit(theData);
		DoOnPointerUp(theData);
	}

	public override void OnPointerDown(PointerEventData theData)
	{
		// A second press is ignored while any pointer is tracked, so only one finger drives the
		// slider.
		if(itsPointerIDs.Count != 0) {
			return;
		}

		base.OnPointerDown(theData);
		DoOnPointerDown(theData);
	}

	public override void OnPointerUp(PointerEventData theData)
	{
		// Only releases from a tracked pointer are handled.
		if(!itsPointerIDs.Contains(theData.pointerId)) {
			return;
		}

        base.OnPointerUp(theData);
		DoOnPointerUp(theData);
	}

    /// <summary>
    /// The start point is the raw screen position, and Reset stores the current normalized position
    /// as the base, so later drags move relative to where the value was rather than jumping to the
    /// finger.
    /// </summary>
    public virtual void DoOnPointerDown(PointerEventData theData) {
        if(GetInteractable()) {
            Vector2 lNormalizedValue = GetMousePosition(theData.position);
            Reset(lNormalizedValue);

            if(EventTouchStart != null) {
                EventTouchStart();
            }
        }
        
	}

	protected override void UpdateAppearance()
	{

		// Inactive sliders skip all color work.
		if(!gameObject.activeInHierarchy)
			return;

		base.UpdateAppearance();

		// Disabled wins over pressed, pressed over hovered, and hovered over normal. Each state is
		// also passed to the fill control and the mask when they exist.
		if(itsControlStyle != null) {
			if(!GetInteractable()) {
				SetColor(itsControlStyle.itsColorButtonDisabled);
                SetContentColor(itsControlStyle.itsColorIconDisabled);
                //set knob color
				if(itsRectTransformSliderControl != null) {
					itsRectTransformSliderControl.SetColorDisabled();
				}
				if(itsMask != null) {
					itsMask.SetColorDisabled();
				}
			} else
			if(itsIsPressed) {
				SetColor(itsControlStyle.itsColorButtonPressed);
                SetContentColor(itsControlStyle.itsColorIconPressed);
				if(itsRectTransformSliderControl != null) {
					itsRectTransformSliderControl.SetColorPressed();
				}
				if(itsMask != null) {
					itsMask.SetColorPressed();
				}
			} else
			if(itsIsHovered) {
                SetColor(itsControlStyle.itsColorButtonHover);
                SetContentColor(itsControlStyle.itsColorIconHover);
				if(itsRectTransformSliderControl != null) {
					itsRectTransformSliderControl.SetColorHover();
				}
				if(itsMask != null) {
					itsMask.SetColorHover();
				}
			} else {
                SetColor(itsControlStyle.itsColorButtonNormal);
                SetContentColor(itsControlStyle.itsColorIconNormal);
				if(itsRectTransformSliderControl != null) {
					itsRectTransformSliderControl.SetColorNormal();
				}
				if(itsMask != null) {
					itsMask.SetColorNormal();
				}
			}
		}
	}

	public override void OnTap (PointerEventData theData)
	{
		base.OnTap(theData);

		// The rect is recomputed first because the layout may have changed since start. Only the
		// target is set here, and Update animates toward it.
		if(GetInteractable() && itsUseTapAnimation) {
			CalculateClientRect();

			Vector2 lNormalizedValue = GetMousePosition(theData.position);
			Vector2 lValue = CalculateNormalizedValueClick(lNormalizedValue);

			if(itsIsVertical) {
				itsTargetValue = lValue.y;
			} else {
				itsTargetValue = lValue.x;
			}

			// Tap values are not clamped, so a tap left of the rect gives a negative value that
			// snaps to 0. A tap at 0.9 becomes 1.0. On a center slider, a tap at 0.45 becomes 0.5.
			if(itsTargetValue < 0.15f) {
				itsTargetValue = 0.0f;
			}
			if(itsTargetValue > 0.85f) {
				itsTargetValue = 1.0f;
			}
			if(itsIsCenterSlider){
				if( itsTargetValue > 0.425 && itsTargetValue < 0.5f) {
					itsTargetValue = 0.5f;
				}
				if( itsTargetValue < 0.575f && itsTargetValue > 0.5f) {
					itsTargetValue = 0.5f;
				}
			}
		}
	}

    public virtual void DoOnPointerUp(PointerEventData theData) {
        if(GetInteractable()) {
            if(EventTouchEnd != null) {
                EventTouchEnd();
            }
        }
	}


	/// <summary>
	/// Passes the screen position through unchanged, so the click and drag math work in screen
	/// pixels.
	/// </summary>
	protected Vector2 GetMousePosition(Vector2 thePosition)
	{
		Vector2 lMousePosition = thePosition;

		return lMousePosition;
	}

	void Update()
	{
		float newValue = 0;
		// Each frame covers 10% of the remaining gap, so going from 0 to 1 passes 0.1, 0.19 and
		// 0.271. The easing stops within 0.001 of the target and fires EventValueChanged every
		// frame on the way.
		if(Mathf.Abs(itsValue - itsTargetValue) > 0.001f) {
			newValue = Mathf.Lerp(itsValue, itsTargetValue, 0.1f);
			SetValueInternal(newValue, true);
		}
	}

	public override void OnDrag(PointerEventData theData)
    {
        if(!itsPointerIDs.Contains(theData.pointerId)) {
            return;
        }

        base.OnDrag(theData);
        DoOnDrag(theData);
	}

    public virtual void DoOnDrag(PointerEventData theData) {
        if(GetInteractable()) {
            Vector2 lNormalizedValue = GetMousePosition(theData.position);

            // Value and target are set together, so Update does not fight the finger.
            Vector2 lValue = CalculateNormalizedValueDrag(lNormalizedValue, itsWrapStyleX, itsWrapStyleY);

            if(itsIsVertical) {
                SetValueInternal(lValue.y, true);
                SetTargetValue(lValue.y);
            } else {
                SetValueInternal(lValue.x, true);
                SetTargetValue(lValue.x);
            }
        }
	}

	private void SetCurrentPosition(Vector2 thePosition)
	{
		itsCurrentPositionX = thePosition.x;
		itsCurrentPositionY = thePosition.y;
	}

	protected void SetTargetValue(float theTargetValue)
	{
		itsTargetValue = theTargetValue;
	}

	public void SetIsCenterSlider(bool theIsCenterSlider)
	{
		itsIsCenterSlider = theIsCenterSlider;
	}

	/// <summary>
	/// On a center slider the fill spans from 0.5 to the value, so value 0.3 gives anchors 0.3 to
	/// 0.5. Otherwise only anchorMax moves. The handle's left inset centers it on the value: width
	/// 400, handle 20 and value 0.25 give 90. Vertical sliders move no handle but call AdaptLines,
	/// so both line objects must be assigned.
	/// </summary>
	protected virtual void SetValueInternal(float theValue, bool theSendEvent)
	{

		itsValue = theValue;
		itsValueOld = itsValue;
		if(itsRectTransformSlider != null) {
			if(itsIsVertical == false) {
				if(itsIsCenterSlider) {
					if(theValue > 0.5f) {
						itsRectTransformSlider.anchorMin = new Vector2(0.5f, itsRectTransformSlider.anchorMin.y);
						itsRectTransformSlider.anchorMax = new Vector2(theValue, itsRectTransformSlider.anchorMax.y);
					} else {
						itsRectTransformSlider.anchorMin = new Vector2(theValue, itsRectTransformSlider.anchorMin.y);
						itsRectTransformSlider.anchorMax = new Vector2(0.5f, itsRectTransformSlider.anchorMax.y);
					}
					if(itsHandle != null) {
						float lPosition = theValue * GetRectTransform().rect.width - itsHandle.rect.width / 2;
						itsHandle.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, lPosition, itsHandle.rect.size.x);
					}
				} else {
					itsRectTransformSlider.anchorMax = new Vector2(theValue, itsRectTransformSlider.anchorMax.y);
					if(itsHandle != null) {
						float lPosition = theValue * GetRectTransform().rect.width - itsHandle.rect.width / 2;
						itsHandle.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, lPosition, itsHandle.rect.size.x);
					}
				}
			} else {
				if(itsIsCenterSlider) {
					if(theValue > 0.5f) {
						itsRectTransformSlider.anchorMin = new Vector2(itsRectTransformSlider.anchorMin.x, 0.5f);
						itsRectTransformSlider.anchorMax = new Vector2(itsRectTransformSlider.anchorMax.x, theValue);
					} else {
						itsRectTransformSlider.anchorMin = new Vector2(itsRectTransformSlider.anchorMin.x, theValue);
						itsRectTransformSlider.anchorMax = new Vector2(itsRectTransformSlider.anchorMax.x, 0.5f);
					}
				} else {
					itsRectTransformSlider.anchorMin = new Vector2(itsRectTransformSlider.anchorMin.x, 0.0f);
					itsRectTransformSlider.anchorMax = new Vector2(itsRectTransformSlider.anchorMax.x, theValue);
				}

				// The top line shows only at exactly 1 and the bottom line only at exactly 0.
				AdaptLines(theValue == 1.0f, theValue == 0.0f);

			}

		}

		// SetValue passes false by default, so programmatic changes stay silent, while drags,
		// easing and start always notify.
		if(EventValueChanged != null && theSendEvent == true) {
			EventValueChanged();
		}
	}

	public float GetValue()
	{
		// With min 10, max 20 and value 0.25 this returns 12.5. Mathf.Lerp clamps its factor to
		// 0..1, so only eInfinite returns values outside the range.
		if(itsIsVertical) {
			if(itsWrapStyleY == eWrapStyle.eInfinite) {
				return itsValue;
			}
			return Mathf.Lerp(itsOutputValueMin, itsOutputValueMax, itsValue);
		}

		if(itsWrapStyleX == eWrapStyle.eInfinite) {
			return itsValue;
		}

		return Mathf.Lerp(itsOutputValueMin, itsOutputValueMax, itsValue);
	}


	/// <summary>
	/// Mathf.InverseLerp clamps to 0..1, so 15 with range 10..20 becomes 0.5. The current position
	/// is updated too, so the next drag starts from the new value.
	/// </summary>
	public void SetValue(float theValue, bool theSendEvent = false)
	{
		float lValue = Mathf.InverseLerp(itsOutputValueMin, itsOutputValueMax, theValue);
		SetValueInternal(lValue, theSendEvent);
		SetTargetValue(lValue);

		if(itsIsVertical) {
			SetCurrentPosition(new Vector2(0.0f, lValue));
		} else {
			SetCurrentPosition(new Vector2(lValue, 0.0f));
		}
	}

	public void SetOutputValueMin(float theOutputValueMin)
	{
		itsOutputValueMin = theOutputValueMin;
	}

	public void SetOutputValueMax(float theOutputValueMax)
	{
		itsOutputValueMax = theOutputValueMax;
	}

	/// <summary>
	/// Absolute mapping: with left 100 and width 400, x 300 gives 0.5.
	/// </summary>
	protected virtual Vector2 CalculateNormalizedValueClick(Vector2 thePosition)
	{
		float offsetX = itsLeft.x;
		itsCurrentPositionX = (thePosition.x - offsetX) / itsWidth;
		itsCurrentPositionY = (thePosition.y - itsBottom.y) / itsHeight;
		return new Vector2(itsCurrentPositionX, itsCurrentPositionY);
	}

	/// <summary>
	/// The new value is the old one plus (position minus start) divided by (size divided by
	/// sensitivity). With old 0.2, start 100, current 200, width 400 and sensitivity 1, the result
	/// is 0.45. X under eRepeat adds or subtracts 8 once per call, while Y wraps by modulo 1.
	/// </summary>
	protected virtual Vector2 CalculateNormalizedValueDrag(Vector2 thePosition, eWrapStyle theWrapStyleX, eWrapStyle theWrapStyleY)
	{
		float lSensitivity = itsSensitivity;

		itsCurrentPositionX =
		(thePosition.x - itsStartPositionX) / (itsWidth / lSensitivity);

		itsCurrentPositionX += itsCurrentPositionOldX;

		if(theWrapStyleX == eWrapStyle.eClamp) {
			itsCurrentPositionX = Mathf.Clamp(itsCurrentPositionX, 0, 1);
		} else if(theWrapStyleX == eWrapStyle.eRepeat) {
			if(itsCurrentPositionX < 0.0f) {
				itsCurrentPositionX = 8 + itsCurrentPositionX;
			} else if(itsCurrentPositionX > 8) {
				itsCurrentPositionX -= 8;
			}
		}


		itsCurrentPositionY = (thePosition.y - itsStartPositionY) / (itsHeight / lSensitivity);

		itsCurrentPositionY += itsCurrentPositionOldY;

		if(theWrapStyleY == eWrapStyle.eClamp) {
			itsCurrentPositionY = Mathf.Clamp(itsCurrentPositionY, 0, 1);
		} else if(theWrapStyleY == eWrapStyle.eRepeat) {
			itsCurrentPositionY = itsCurrentPositionY % 1.0f;
			if(itsCurrentPositionY < 0.0f) {
				itsCurrentPositionY = 1 + itsCurrentPositionY;
			}
		}

		return new Vector2(itsCurrentPositionX, itsCurrentPositionY);
	}

	/// <summary>
	/// Must run at each press so that drags are measured from this press and not an earlier one.
	/// </summary>
	public void Reset(Vector2 thePosition)
	{
		itsCurrentPositionOldX = itsCurrentPositionX;
		itsCurrentPositionOldY = itsCurrentPositionY;

		itsStartPositionX = thePosition.x;
		itsStartPositionY = thePosition.y;
	}

	/// <summary>
	/// Enabling keeps a pressed or toggled background color. The base call comes last, after the
	/// colors are set.
	/// </summary>
	public override void SetInteractable(bool theInteractable)
	{
		if(theInteractable)
		{
            if(itsControlStyle != null)
            {
                if (itsImage != null)
                {
                    if (itsImage.color != itsControlStyle.itsColorButtonPressed && itsImage.color != itsControlStyle.itsColorButtonToggled)
                    {
                        SetColor(itsControlStyle.itsColorButtonNormal);
                    }
                }
                if (itsRectTransformSliderControl != null)
                {
                    itsRectTransformSliderControl.SetColorNormal();
                }
            }
		}
		else
		{
            if(itsControlStyle != null)
            {
                SetColor(itsControlStyle.itsColorButtonDisabled);
            }

			if(itsRectTransformSliderControl != null) {
				itsRectTransformSliderControl.SetColorDisabled();
			}
		}
				
		base.SetInteractable(theInteractable);
	}

    protected override void HandleEventSettingsChange(object arg1, TTSetting arg2) {
        base.HandleEventSettingsChange(arg1, arg2);

		// A canvas scale change alters the screen-space rect, which the click and drag math depend
		// on.
		if(arg2 == TTSetting.CanvasScale) {
			CalculateClientRect();
		}
	}

	protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2) {
		base.HandleEventSettingsChanged(arg1, arg2);

		// Showing labels raises the icon to make room for the label text.
		if(arg2 == TTSetting.ShowButtonLabels) {
			if(TTGlobals.GetSetting(TTSetting.ShowButtonLabels)) {
				_sliderLabel.gameObject.SetActive(true);
				itsIconImage.GetComponent<RectTransform>().anchoredPosition = itsIconPositionIncButtonLabel;
			} else {
				_sliderLabel.gameObject.SetActive(false);
				itsIconImage.GetComponent<RectTransform>().anchoredPosition = itsIconPosition;
			}
		}
	}
}
