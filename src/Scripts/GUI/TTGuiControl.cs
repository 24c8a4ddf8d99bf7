/*
 * Base UI control that takes its colors from a skin style, tracks hover, press and lock state from
 * pointer events, and caches its screen-space rectangle. StartInternal runs once per control: it
 * registers with the skin manager, fetches the style for itsControlType and starts nested
 * controls. The SetColor and SetColorContent helpers and UpdateAppearance do nothing until a style
 * is set. Pressing an interactable control locks the other controls through the static
 * LockAllOtherControlsOnPress, and lifting the last pointer releases those locks. The control also
 * listens to global settings changes to flip itself for the left-handed setting, and raises
 * EventDestroy when it is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class TTGuiControl : TTGuiGestureHandler, IKGFGetText
{
    public Text itsLegendeText;
    public string itsLegende;
    public Font itsFont;
    public Action<TTGuiControl> EventDestroy;

    public bool itsIgnoreFlip;

    /// <summary>
    /// Screen-space corners and size, refreshed only by CalculateScreenRect.
    /// </summary>
    protected Vector3 itsBottomLeftScreen;
    protected Vector3 itsTopLeftScreen;
    protected Vector3 itsTopRightScreen;
    protected Vector3 itsBottomRightScreen;

    protected float itsWidthScreen;
    protected float itsHeightScreen;

    public TTGuiSkin.eControlType itsControlType = TTGuiSkin.eControlType.eButton;
    public TTGuiSkin.TTGuiControlStyle itsControlStyle;

    public bool itsIsActiveOnStart = true;
    public bool itsIgnoreSkin;

    [HideInInspector]
    protected bool itsIsPressed = false;
    [HideInInspector]
    public bool itsIsHovered = false;

    private bool itsIsInteractable = true;
    private bool itsIsStarted = false;

    protected Image itsImage;

    public Image[] itsBackgrounds;
    public Image[] itsImages;
    public Text[] itsTexts;
    public TMP_Text[] _tmpTexts;

    /// <summary>
    /// When true, pressing this control locks the other controls, except pairs listed in either
    /// control's itsButtonToNotLock.
    /// </summary>
    public bool itsLockOtherButtonsOnPress = true;

    public List<TTGuiControl> itsButtonToNotLock = new List<TTGuiControl>();

    public TTGuiControl[] itsChildControls;
    protected CanvasScaler itsCanvasScaler;

    /// <summary>
    /// Shared by every instance; it records children started by a parent so that StartInternal
    /// calls each of them only once through that path.
    /// </summary>
    private static List<TTGuiControl> itsStartedControls = new List<TTGuiControl>();
    /// <summary>
    /// Set to true whenever a press locks any control.
    /// </summary>
    public static bool itsSomeControlsAreLocked = false;

    protected override void KGFAwake()
    {
        base.KGFAwake();
        
        // Uses the CanvasScaler above this object and falls back to one below it.
        itsCanvasScaler = GetComponentInParent<CanvasScaler>();
        if(itsCanvasScaler == null)
        {
            itsCanvasScaler = GetComponentInChildren<CanvasScaler>();
        }

        // These static subscriptions are removed in OnDestroy.
        TTGlobals.EventSettingsChange += HandleEventSettingsChange;
        TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public virtual List<string> GetTexts()
    {
        List<string> theTexts = new List<string>();
        theTexts.Add(itsLegende);
        return theTexts;
    }

    /// <summary>
    /// With theLock true, this locks every control not already locked by another. It skips
    /// theControl itself and any pair named in either control's not-to-lock list, so the first
    /// pressed control keeps its locks. With theLock false, a given control releases only the
    /// controls it locked, while null releases all of them.
    /// </summary>
    public static void LockAllOtherControlsOnPress(bool theLock, TTGuiControl theControl)
    {
        List<TTGuiControl> theButtons = KGFAccessor.GetObjects<TTGuiControl>();

        foreach (TTGuiControl theButton in theButtons)
        {
            if (theButton != theControl)
            {
                if (theLock)
                {
                    if (theControl == null)
                    {
                        Debug.LogError("Cannot lock with null control!");
                    }
                    else if (theControl.GetControlsNotToLock().Contains(theButton) || theButton.GetControlsNotToLock().Contains(theControl))
                    {
                        //No lock
                    }
                    else if (theButton.GetLockControl() != null)
                    {
                        //No lock
                    }
                    else
                    {
                        itsSomeControlsAreLocked = true;
                        theButton.SetLocked(theControl);
                    }
                }
                else if (theControl != null)
                {
                    if (theButton.GetLockControl() == theControl)
                    {
                        theButton.SetLocked(null);
                    }
                }
                else
                {
                    theButton.SetLocked(null);
                }
                
            }
        }
    }

    public List<TTGuiControl> GetControlsNotToLock()
    {
        return itsButtonToNotLock;
    }

    public void AddControlNotToLock(TTGuiControl theControl)
    {
        itsButtonToNotLock.Add(theControl);
    }

    public void RemoveButtonNotToLock(TTGuiButton theButton)
    {
        itsButtonToNotLock.Remove(theButton);
    }

    /// <summary>
    /// Refreshes the colors after the base class records the locking control.
    /// </summary>
    public override void SetLocked(TTGuiControl theControl)
    {
        base.SetLocked(theControl);
        UpdateAppearance();
    }

    public Rect GetScreenRect()
    {
        // The rect starts at the top-left corner in screen pixels, so its y is the top edge rather
        // than the bottom.
        Rect theRect = new Rect(itsTopLeftScreen.x, itsTopLeftScreen.y, itsWidthScreen, itsHeightScreen);
        return theRect;
    }

    public float GetWidthScreen()
    {
        return itsWidthScreen;
    }

    public float GetHeightScreen()
    {
        return itsHeightScreen;
    }

    /// <summary>
    /// Unity returns world corners in the order bottom-left, top-left, top-right, bottom-right; a
    /// null camera maps world points straight to screen points, as for an overlay canvas.
    /// </summary>
    public virtual void CalculateScreenRect()
    {
        if (itsRectTransform == null)
        {
            return;
        }
        Vector3[] aCorners = new Vector3[4];
        itsRectTransform.GetWorldCorners(aCorners);

        Vector3 theBottomLeft = aCorners[0];
        Vector3 theTopLeft = aCorners[1];
        Vector3 theTopRight = aCorners[2];
        Vector3 theBottomRight = aCorners[3];

        itsBottomLeftScreen = RectTransformUtility.WorldToScreenPoint(null, theBottomLeft);
        itsTopLeftScreen = RectTransformUtility.WorldToScreenPoint(null, theTopLeft);
        itsTopRightScreen = RectTransformUtility.WorldToScreenPoint(null, theTopRight);
        itsBottomRightScreen = RectTransformUtility.WorldToScreenPoint(null, theBottomRight);

        // Width uses the absolute value because a scale of -1 puts the right corner left of the
        // left one; for example, 100 - 300 gives a width of 200. Height is not made absolute.
        itsWidthScreen = Mathf.Abs(itsTopRightScreen.x - itsTopLeftScreen.x);
        itsHeightScreen = itsTopRightScreen.y - itsBottomRightScreen.y;
    }

    public bool GetIsStarted()
    {
        return itsIsStarted;
    }

    /// <summary>
    /// Runs only once per control: it registers with the skin manager, fetches and applies the
    /// style for itsControlType, then starts nested controls, including inactive ones.
    /// </summary>
    public virtual void StartInternal()
    {
        if (!itsIsStarted)
        {
            itsIsStarted = true;
            TTGuiSkinManager theManager = KGFAccessor.GetObject<TTGuiSkinManager>();
            theManager.RegisterControl(this);

           itsControlStyle = theManager.GetControlStyle(itsControlType);
            itsImage = GetComponent<Image>();

            if (itsControlStyle != null)
            {
                UpdateAppearance();
            }

            // The static list skips children that any parent has already started.
            foreach (TTGuiControl theControl in GetComponentsInChildren<TTGuiControl>(true))
            {
                if (theControl != this && !itsStartedControls.Contains(theControl))
                {
                    theControl.StartInternal();
                    itsStartedControls.Add(theControl);
                }
            }

            // Deactivating comes last, so the control and its children are fully set up before it
            // is hidden.
            if (!itsIsActiveOnStart)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public virtual void SetInteractable(bool theInteractable)
    {
        itsIsInteractable = theInteractable;
        UpdateAppearance();
    }

    public bool GetInteractable()
    {
        return itsIsInteractable;
    }

    public void SetImageTexture(Sprite theSprite)
    {
        itsImage.sprite = theSprite;
    }

    /// <summary>
    /// Tints the main image and the backgrounds unless there is no image or the skin is ignored. It
    /// then maps the color back to a style state for each child: a color equal to the normal,
    /// disabled, pressed, toggled or hover button color calls the matching setter, checked in that
    /// order, and any other color leaves the children unchanged.
    /// </summary>
    public virtual void SetColor(Color theColor)
    {
        if (itsImage != null && !itsIgnoreSkin)
        {
            itsImage.color = theColor;
            foreach (Image itsBackground in itsBackgrounds)
            {
                if (itsBackground == null) Debug.LogError("null: " + gameObject.name);
                itsBackground.color = theColor;
            }
        }

        foreach (TTGuiControl theControl in itsChildControls)
        {
            if (itsControlStyle != null && !itsIgnoreSkin )
            {
                if (theColor == itsControlStyle.itsColorButtonNormal)
                {
                    if (theControl == null) Debug.Log("null: " + gameObject.name);
                    theControl.SetColorNormal();
                }
                else if (theColor == itsControlStyle.itsColorButtonDisabled)
                {
                    theControl.SetColorDisabled();
                }
                else if (theColor == itsControlStyle.itsColorButtonPressed)
                {
                    theControl.SetColorPressed();
                }
                else if (theColor == itsControlStyle.itsColorButtonToggled)
                {
                    theControl.SetColorToggled();
                }
                else if (theColor == itsControlStyle.itsColorButtonHover)
                {
                    theControl.SetColorHover();
                }
            }
        }
    }

    void OnDisable()
    {
        itsIsHovered = false;
        UpdateAppearance();
    }

    /// <summary>
    /// Hover state is reset, and appearance refreshed, whenever the control is enabled or disabled.
    /// </summary>
    protected virtual void OnEnable()
    {
        itsIsHovered = false;
        UpdateAppearance();
    }

    public override void OnPointerEnter(PointerEventData theData)
    {
        base.OnPointerEnter(theData);
        itsIsHovered = true;
        UpdateAppearance();
    }

    public override void OnPointerExit(PointerEventData theData)
    {
        base.OnPointerExit(theData);
        itsIsHovered = false;
        UpdateAppearance();
    }

    /// <summary>
    /// A control locked by another press ignores the press after base handling; a control that
    /// isn't interactable is not marked pressed but still refreshes its appearance.
    /// </summary>
    public override void OnPointerDown(PointerEventData theData)
    {
        base.OnPointerDown(theData);
        if (itsLockControl)
        {
            return;
        }
        if (GetInteractable())
        {
            itsIsPressed = true;
            if (itsLockOtherButtonsOnPress)
            {
                LockAllOtherControlsOnPress(true, this);
            }
        }
        UpdateAppearance();
    }

    /// <summary>
    /// Locks and the pressed state are released only when the base class has no tracked pointers
    /// left, so with two fingers down the first lift keeps them; hover is cleared on every lift.
    /// </summary>
    public override void OnPointerUp(PointerEventData theData)
    {
        base.OnPointerUp(theData);
        if (itsPointerIDs.Count == 0)
        {
            LockAllOtherControlsOnPress(false, this);
            itsIsPressed = false;
        }
        itsIsHovered = false;
        UpdateAppearance();
    }

    /// <summary>
    /// Each content setter passes the matching style icon color to SetContentColor, or does nothing
    /// when there is no style.
    /// </summary>
    public virtual void SetColorContentNormal()
    {
        if (itsControlStyle != null)
        {
            SetContentColor(itsControlStyle.itsColorIconNormal);
        }
    }

    public void SetColorContentDisabled()
    {
        if (itsControlStyle != null)
        {
            SetContentColor(itsControlStyle.itsColorIconDisabled);
        }
    }

    public virtual void SetColorContentPressed()
    {
        if (itsControlStyle != null)
        {
            SetContentColor(itsControlStyle.itsColorIconPressed);
        }
    }

    public void SetColorContentToggled()
    {
        if (itsControlStyle != null)
        {
            SetContentColor(itsControlStyle.itsColorIconToggled);
        }
    }

    public void SetColorContentHover()
    {
        if (itsControlStyle != null)
        {
            SetContentColor(itsControlStyle.itsColorIconHover);
        }
    }

    /// <summary>
    /// Each of these setters passes a style button color to SetColor, which also carries the state
    /// on to child controls.
    /// </summary>
    public void SetColorNormal()
    {
        if (itsControlStyle != null)
        {
            SetColor(itsControlStyle.itsColorButtonNormal);
        }
    }

    public void SetColorDisabled()
    {
        if (itsControlStyle != null)
        {
            SetColor(itsControlStyle.itsColorButtonDisabled);
        }
    }

    public void SetColorPressed()
    {
        if (itsControlStyle != null)
        {
            SetColor(itsControlStyle.itsColorButtonPressed);
        }
    }

    public void SetColorToggled()
    {
        if (itsControlStyle != null)
        {
            SetColor(itsControlStyle.itsColorButtonToggled);
        }
    }

    public void SetColorHover()
    {
        if (itsControlStyle != null)
        {
            SetColor(itsControlStyle.itsColorButtonHover);
        }
    }

    /// <summary>
    /// Falls back to white when there is no Image component.
    /// </summary>
    public Color GetColor()
    {
        if (itsImage != null)
        {
            return itsImage.color;
        }
        return Color.white;
    }

    /// <summary>
    /// Reads the first content image, so itsImages needs at least one element.
    /// </summary>
    public Color GetContentColor()
    {
        if (itsImages[0] != null)
        {
            return itsImages[0].color;
        }
        return Color.white;
    }

    /// <summary>
    /// Applies the icon color to images, legacy texts and TextMeshPro texts, and recursively to the
    /// content of every child control.
    /// </summary>
    protected virtual void SetContentColor(Color theColor)
    {
        foreach (Image itsImage in itsImages)
        {
            if(itsImage == null){Debug.Log("Image is null: " + gameObject.name);}
            itsImage.color = theColor;
        }

        foreach (Text itsText in itsTexts)
        {
            if (itsText == null) { Debug.LogError("nulltext!" + gameObject.name); }
            itsText.color = theColor; 
        }

        foreach (TTGuiControl theControl in itsChildControls)
        {
            theControl.SetContentColor(theColor);
        }

        foreach(TMP_Text theText in _tmpTexts)
        {
            theText.color = theColor;
        }
    }

    public void UpdateStyle(TTGuiSkin.TTGuiControlStyle theStyle)
    {
        itsControlStyle = theStyle;
        UpdateAppearance();
    }

    /// <summary>
    /// Skipped while the control is inactive in the hierarchy; the base version applies the normal
    /// button and icon colors regardless of hover, press or interactable state.
    /// </summary>
    protected virtual void UpdateAppearance()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (itsControlStyle != null)
        {
                SetColor(itsControlStyle.itsColorButtonNormal);
                SetContentColor(itsControlStyle.itsColorIconNormal);
        }
    }

    /// <summary>
    /// Empty handler for TTGlobals.EventSettingsChange; derived classes can override it.
    /// </summary>
    protected virtual void HandleEventSettingsChange(object arg1, TTSetting arg2)
    {

    }

    /// <summary>
    /// Only the LeftHanded setting triggers a flip update.
    /// </summary>
    protected virtual void HandleEventSettingsChanged(object arg1, TTSetting arg2)
    {
        if (arg2 == TTSetting.LeftHanded)
        {
            UpdateFlipState();
        }
    }

    /// <summary>
    /// Flips only when the left-handed setting is on and itsIgnoreFlip is true; every other
    /// combination restores the unflipped scale.
    /// </summary>
    public void UpdateFlipState()
    {
        if (TTGlobals.GetSettingLeftHanded() && itsIgnoreFlip == true)
        {
            FlipHorizontal(true);
        }
        else
        {
            FlipHorizontal(false);
        }
    }

    /// <summary>
    /// Unsubscribing from the static events stops TTGlobals from calling into a destroyed control;
    /// listeners then receive EventDestroy with this control.
    /// </summary>
    void OnDestroy()
    {
        TTGlobals.EventSettingsChange -= HandleEventSettingsChange;
        TTGlobals.EventSettingsChanged -= HandleEventSettingsChanged;

        if (EventDestroy != null)
        {
            EventDestroy(this);
        }
    }

    /// <summary>
    /// Overwrites the whole local scale with (-1,1,1) or (1,1,1), discarding any other scale, then
    /// recalculates the screen rect because the corners have moved.
    /// </summary>
    protected virtual void FlipHorizontal(bool theFlip)
    {
        if (theFlip)
        {
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            transform.localScale = new Vector3(1, 1, 1);
        }
        CalculateScreenRect();
    }
}
