/*
 * A touch color picker built on a saturation/brightness square: one finger picks saturation and
 * brightness, two fingers moving together change hue or alpha, and pinching changes brush size.
 * Pointer down and up keep a table of active pointers and re-base drags through Reset, and OnDrag
 * turns movement into normalized values. Slot 0 of the position arrays serves the one-finger
 * square and slot 1 the two-finger hue/alpha gesture. Colors are reported through
 * EventColorChanged as HSL in r, g, b with alpha in a. Left-handed mode mirrors x for input and
 * marker placement. A triple tap that leaves two fingers down creates a new layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FarrokhGames.Shaders;

public class TTGuiColorChooser : TTGuiButton
{
  /// <summary>
  /// Selects the sensitivity and curve in the speed-dependent subclass's drag mapping.
  /// </summary>
  protected enum eColorMode
  {
    eChangePuk,
    eChangeAlpha,
    eChangeColor
  }

  public TTGuiPanelInspectorPaint itsInspectorPaint;
  private TTGuiWorkspaceDraw itsGuiWorkspaceDraw;
  private TTGuiLayerArea itsLayerArea;
  private TTGUI itsGui;
  /// <summary>
  /// Set on every pointer up; suppresses the tap color pick and the one-finger re-base after a
  /// triple tap.
  /// </summary>
  private bool itsWasTrippleTap = false;
  /// <summary>
  /// Time.time of recent pointer downs, trimmed from the front on pointer up once more than three
  /// are held, and cleared when no pointer is down.
  /// </summary>
  private List<float> itsTrippleTapDownTimes = new List<float>();

  public float itsSensitivityBrush = 1.0f;
  public AnimationCurve itsCurveBrush;

  private TTData itsData;

  /// <summary>
  /// Last touch count reported by the draw workspace; only a change to zero triggers ResetColor.
  /// </summary>
  private int itsTouchCountInClientRectOld;

  public Action<Color> EventColorChanged;

  public Material itsMaterial;

  private Color itsColorRGBA;
  /// <summary>
  /// HSL in r, g, b with alpha in a, in the same layout EventColorChanged reports.
  /// </summary>
  private Color itsColorHSLA;

  private float itsHue;
  private float itsSaturation;
  private float itsBrightness;
  private float itsAlpha;

  private bool itsLockAlpha = false;

  public Action<float> EventBrushSizeChanged;

  public GameObject itsMarker;

  public float itsSensitivityPukX = 1.0f;
  public float itsSensitivityPukY = 1.0f;
  public float itsSensitivityColor = 1.0f;
  public float itsSensitivityAlpha = 1.0f;

  /// <summary>
  /// Screen bounds for the marker's center: the control's rect shrunk by half the marker width on
  /// every side.
  /// </summary>
  private float itsMarkerAreaLeft;
  private float itsMarkerAreaRight;
  private float itsMarkerAreaBottom;
  private float itsMarkerAreaTop;
  private float itsMarkerAreaWidth;
  private float itsMarkerAreaHeight;
  /// <summary>
  /// Slot 0 holds saturation (X) and brightness (Y), slot 1 holds hue (X) and alpha (Y), each in
  /// 0..1.
  /// </summary>
  protected float[] itsCurrentPositionX;
  protected float[] itsCurrentPositionY;
  /// <summary>
  /// Each slot's value at its last Reset; drags add their offset from the start position onto this
  /// base.
  /// </summary>
  private float[] itsCurrentPositionOldX;
  private float[] itsCurrentPositionOldY;
  private float[] itsStartPositionX;
  private float[] itsStartPositionY;

  /// <summary>
  /// Pointers currently down, keyed by pointerId; the count chooses between one-finger and
  /// two-finger handling.
  /// </summary>
  protected Dictionary<int, TTPointer> itsDownPointers = new Dictionary<int, TTPointer>();

  private float itsTimeTouchStart;
  private float itsDistanceCurrent;
  /// <summary>
  /// Finger distance at the previous two-finger drag event, so each event reports only the change
  /// since the last one.
  /// </summary>
  private float itsDistanceOld;

  private enum eTwoFingerMode
  {
    eNone,
    eChangeSize,
    eChangeColor
  }

  /// <summary>
  /// eChangeColor while both fingers move the same way; cleared by opposing or stalled movement and
  /// on every pointer up.
  /// </summary>
  private eTwoFingerMode itsTwoFingerMode;


  protected override void KGFAwake()
  {
    base.KGFAwake();
    itsCurrentPositionX = new float[2];
    itsCurrentPositionY = new float[2];
    itsCurrentPositionOldX = new float[2];
    itsCurrentPositionOldY = new float[2];
    itsStartPositionX = new float[2];
    itsStartPositionY = new float[2];

    // Working on an instance means _Hue and _Alpha change only this chooser's image, not the
    // material asset.
    itsMaterial = GameObject.Instantiate(itsMaterial);

    GetComponent<Image>().material = itsMaterial;
  }

  /// <summary>
  /// Depends on the corners computed in CalculateScreenRect, which is why that method calls it.
  /// </summary>
  private void CalculateMarkerArea()
  {
    float leftX = itsTopLeftScreen.x;
    // Left-handed mode swaps which corner supplies the left and right edges.
    if (TTGlobals.GetSettingLeftHanded() == true) leftX = itsTopRightScreen.x;

    float topY = itsTopLeftScreen.y;

    float rightX = itsTopRightScreen.x;
    if (TTGlobals.GetSettingLeftHanded() == true) rightX = itsTopLeftScreen.x;

    float bottomY = itsBottomRightScreen.y;

    itsMarker.GetComponent<TTGuiControl>().CalculateScreenRect();

    // Abs keeps the margin positive even when the screen width comes back negative.
    float markerSizeHalf = Mathf.Abs(itsMarker.GetComponent<TTGuiControl>().GetWidthScreen() / 2);

    // Example: left 100, right 400 and marker width 20 give a marker range of 110 to 390, a width
    // of 280.
    itsMarkerAreaLeft = leftX + markerSizeHalf;
    itsMarkerAreaRight = rightX - markerSizeHalf;
    itsMarkerAreaTop = topY - markerSizeHalf;
    itsMarkerAreaBottom = bottomY + markerSizeHalf;
    itsMarkerAreaWidth = Mathf.Abs(itsMarkerAreaRight - itsMarkerAreaLeft);
    itsMarkerAreaHeight = Mathf.Abs(itsMarkerAreaTop - itsMarkerAreaBottom);
  }

  public override void StartInternal()
  {
    base.StartInternal();
    // Lifting all fingers in the draw workspace reaches HandleEventTouchCountChanged, which
    // re-applies the stored color.
    KGFAccessor.GetObject<TTGuiWorkspaceDraw>().EventTouchCountChanged += HandleEventTouchCountChanged;
    itsInspectorPaint = KGFAccessor.GetObject<TTGuiPanelInspectorPaint>();
    itsGuiWorkspaceDraw = KGFAccessor.GetObject<TTGuiWorkspaceDraw>();
    itsLayerArea = KGFAccessor.GetObject<TTGuiLayerArea>();
    itsGui = KGFAccessor.GetObject<TTGUI>();
  }

  private void HandleEventTouchCountChanged(int theTouchCount)
  {
    if (gameObject.activeInHierarchy == false) return;

    // Only a transition to zero counts, so repeated zero reports do nothing.
    if (theTouchCount == 0 && theTouchCount != itsTouchCountInClientRectOld)
    {
      ResetColor();
    }

    itsTouchCountInClientRectOld = theTouchCount;
  }

  public void ResetColor()
  {
    // Re-applies the stored HSL color, which moves the marker, updates the material and fires
    // EventColorChanged.
    SetColorHSL(new Color(itsHue, itsSaturation, itsBrightness, itsAlpha), true);
  }

  /// <summary>
  /// Compares the second and third stored down times with the first, and both gaps must be under
  /// itsTapDuration. Example: downs at 1.00, 1.10 and 1.20 with a duration of 0.3 give gaps of 0.10
  /// and 0.20, so it is a triple tap.
  /// </summary>
  private bool GetIsTrippleTap()
  {
    if (itsTrippleTapDownTimes.Count < 3) return false;

    float dif1 = Mathf.Abs(itsTrippleTapDownTimes[1] - itsTrippleTapDownTimes[0]);
    float dif2 = Mathf.Abs(itsTrippleTapDownTimes[2] - itsTrippleTapDownTimes[0]);
    if (dif1 < itsTapDuration && dif2 < itsTapDuration)
    {
      return true;
    }

    return false;
  }


  public override void OnPointerDown(PointerEventData theData)
  {
    // A locked chooser ignores the press completely, so the base class is not told either.
    if (itsLockControl != null) return;

    base.OnPointerDown(theData);
    itsWasTrippleTap = false;
    itsTrippleTapDownTimes.Add(Time.time);

    Vector2 mousePosition = GetMousePosition(theData.position);

    // A repeated down for a known pointerId keeps its existing entry.
    if (itsDownPointers.ContainsKey(theData.pointerId) == false)
    {
      TTPointer aPointer = new TTPointer();
      aPointer.itsPositionCurrent = mousePosition;
      aPointer.itsPositionOld = aPointer.itsPositionCurrent;
      itsDownPointers.Add(theData.pointerId, aPointer);
    }

    // The first finger starts a square drag from its position. A second finger re-bases slot 0 at
    // the midpoint and records the starting distance for pinching.
    if (itsDownPointers.Count == 1)
    {
      itsTimeTouchStart = Time.time;
      Vector2 thePosition = mousePosition;
      Reset(0, thePosition);
    }
    else if (itsDownPointers.Count == 2)
    {
      List<TTPointer> pointers = itsDownPointers.Values.ToDynList();

      Vector2 mousePositionCenter = (pointers[0].itsPositionCurrent + pointers[1].itsPositionCurrent) / 2.0f;
      Reset(0, mousePositionCenter);
      itsDistanceOld = Vector2.Distance(pointers[0].itsPositionCurrent, pointers[1].itsPositionCurrent);
    }
  }

  public override void OnPointerUp(PointerEventData theData)
  {
    if (itsLockControl != null) return;

    // The check has to run before the down-time list is trimmed or cleared below.
    itsWasTrippleTap = GetIsTrippleTap();

    if (itsTrippleTapDownTimes.Count > 3)
    {
      itsTrippleTapDownTimes.RemoveAt(0);
    }

    itsDownPointers.Remove(theData.pointerId);
    // Because of this clear, the three downs GetIsTrippleTap counts must overlap within one
    // continuous touch, for example three fingers.
    if (itsDownPointers.Count == 0)
    {
      itsTrippleTapDownTimes.Clear();
    }

    // Dropping back to one finger re-bases slot 0 at the remaining finger, so the square drag
    // continues without a jump.
    if (itsDownPointers.Count == 1 && itsWasTrippleTap == false)
    {
      List<TTPointer> pointers = itsDownPointers.Values.ToDynList();
      Reset(0, pointers[0].itsPositionCurrent);
    }
    else if (itsDownPointers.Count == 2 && itsWasTrippleTap == true)
    {
      // The draw workspace's pointers are lifted before the new layer is created and pressed again
      // afterwards.
      TTGuiFlash.GenerateFlash(null);
      itsGuiWorkspaceDraw.AllPointersUp();
      itsLayerArea.CreateNewLayer();
      itsGuiWorkspaceDraw.AllPointersDown();
    }

    // Any lift ends color mode; it resumes only after both fingers again move the same way.
    itsTwoFingerMode = eTwoFingerMode.eNone;

    base.OnPointerUp(theData);
  }

  public override void OnTap(PointerEventData theData)
  {
    base.OnTap(theData);
    if (itsWasTrippleTap == true) return;
    Vector2 mousePosition = GetMousePosition(theData.position);

    // A tap sets saturation and brightness at the touch point, but only when no pointer is down,
    // the time since the first down is under the tap duration, and this pointer's total movement
    // is under 3.
    if (itsDownPointers.Count == 0 && Time.time - itsTimeTouchStart < TTGlobals.GetTapDuration())
    {
      if (itsPointerTotalAbsoluteDeltas.ContainsKey(theData.pointerId) == true)
      {
        if (itsPointerTotalAbsoluteDeltas[theData.pointerId].magnitude < 3.0f)
        {
          Vector2 thePosition = CalculateNormalizedValueClick(mousePosition);
          ChangeColor(thePosition);
        }
      }
    }
  }

  public override void OnDrag(PointerEventData theData)
  {
    base.OnDrag(theData);
    // Unlike the press handlers, the base drag runs even while locked.
    if (itsLockControl != null) return;

    Vector2 mousePosition = GetMousePosition(theData.position);

    if (itsDownPointers.ContainsKey(theData.pointerId) == true)
    {
      // TTPointer smooths the position, and the two-finger math below reads the smoothed value.
      itsDownPointers[theData.pointerId].SetPosition(mousePosition);
    }

    // One finger maps its offset from the drag start onto the square in slot 0.
    if (itsDownPointers.Count == 1)
    {
      Vector2 thePosition = mousePosition;
      Vector2 normalizedColor = CalculateNormalizedValueDrag(0, thePosition, eColorMode.eChangePuk);
      ChangeColor(normalizedColor);
    }
    else if (itsDownPointers.Count == 2 || (Input.GetMouseButtonDown(0) && Input.GetMouseButtonDown(1)))
    {
      List<TTPointer> pointers = itsDownPointers.Values.ToDynList();

      Vector2 mousePositionCenter = (pointers[0].itsPositionCurrent + pointers[1].itsPositionCurrent) / 2.0f;

      // Same direction enters color mode and re-bases slot 1 once; opposing directions re-base and
      // leave the mode. A null result (exactly perpendicular) keeps the current mode.
      bool? isSameDirection = CheckForSameDirection(pointers[0].GetDirection(), pointers[1].GetDirection());

      if (isSameDirection == true && itsTwoFingerMode != eTwoFingerMode.eChangeColor)
      {
        Reset(1, mousePositionCenter);
        SetTwofingerMode(eTwoFingerMode.eChangeColor);
      }
      else if (isSameDirection == false)
      {
        Reset(1, mousePositionCenter);
        SetTwofingerMode(eTwoFingerMode.eNone);
      }

      // A nearly still finger (movement of at most 0.1 per event) ends color mode, so a later
      // same-direction move starts from a fresh base.
      if (Mathf.Abs(pointers[0].GetSpeed().magnitude) <= 0.1f || Mathf.Abs(pointers[1].GetSpeed().magnitude) <= 0.1f)
      {
        Reset(1, mousePositionCenter);
        SetTwofingerMode(eTwoFingerMode.eNone);
      }

      if (itsTwoFingerMode == eTwoFingerMode.eChangeColor)
      {
        // The dominant axis of this pointer's total movement picks hue (horizontal, wrapped) or
        // alpha (vertical).
        if (Mathf.Abs(itsPointerTotalAbsoluteDeltas[theData.pointerId].x) > Mathf.Abs(itsPointerTotalAbsoluteDeltas[theData.pointerId].y))
        {
          Vector2 theNormalizedValue = CalculateNormalizedValueDrag(1, mousePositionCenter, eColorMode.eChangeColor, false);
          SetColorHSL(theNormalizedValue.x, itsSaturation, itsBrightness, true);
        }
        else
        {
          Vector2 theNormalizedValue = CalculateNormalizedValueDrag(1, mousePositionCenter, eColorMode.eChangeAlpha, false);
          SetAlpha(theNormalizedValue.y, true);
        }
      }

      // The pinch runs in every two-finger mode: the change in finger distance, as a fraction of
      // the control's width, goes to ChangeBrushSize. Example: width 400 and a distance change
      // from 120 to 140 give +0.05.
      Vector2 position1 = pointers[0].itsPositionCurrent;
      Vector2 position2 = pointers[1].itsPositionCurrent;
      itsDistanceCurrent = Vector2.Distance(position1, position2);
      float theDifference = itsDistanceCurrent - itsDistanceOld;
      float theDistance = itsWidthScreen;
      theDifference /= theDistance;
      float theValueUnsensored = itsCurveBrush.Evaluate(Mathf.Abs(theDifference));
      theValueUnsensored *= itsSensitivityBrush;

      if (theDifference < 0.0f) theValueUnsensored *= -1.0f;

      ChangeBrushSize(theDifference, true);
      itsDistanceOld = itsDistanceCurrent;
    }
  }

  private void SetTwofingerMode(eTwoFingerMode theTwoFingerMode)
  {
    itsTwoFingerMode = theTwoFingerMode;
  }

  /// <summary>
  /// Returns false when either direction is zero (a finger that did not move), true for a positive
  /// dot product, false for a negative one, and null only when the directions are exactly
  /// perpendicular.
  /// </summary>
  public bool? CheckForSameDirection(Vector2 aDirection1, Vector2 aDirection2)
  {
    if (aDirection1 == Vector2.zero || aDirection2 == Vector2.zero)
    {
      return false;
    }

    float dot = Vector2.Dot(aDirection1, aDirection2);

    if (dot > 0.0f)
    {
      return true;
    }
    else if (dot < 0.0f)
    {
      return false;
    }

    return null;
  }

  /// <summary>
  /// Makes the slot's current value the drag base and thePosition the origin, so later drags
  /// continue from the value the slot already had.
  /// </summary>
  public virtual void Reset(int theIndex, Vector2 thePosition)
  {
    itsCurrentPositionOldX[theIndex] = itsCurrentPositionX[theIndex];
    itsCurrentPositionOldY[theIndex] = itsCurrentPositionY[theIndex];
    itsStartPositionX[theIndex] = thePosition.x;
    itsStartPositionY[theIndex] = thePosition.y;
  }

  /// <summary>
  /// Absolute mapping into slot 0, clamped to 0..1. In left-handed mode the left edge is mirrored
  /// to match GetMousePosition. Example: left 100, bottom 50, size 200x200 and point (150, 150)
  /// give (0.25, 0.5).
  /// </summary>
  private Vector2 CalculateNormalizedValueClick(Vector2 thePosition)
  {
    float leftX = itsTopLeftScreen.x;
    float bottomY = itsBottomLeftScreen.y;

    float width = itsWidthScreen;
    float height = itsHeightScreen;

    float newLeftX = leftX;

    if (TTGlobals.GetSettingLeftHanded() == true)
    {
      newLeftX = Screen.width - leftX;
    }

    itsCurrentPositionX[0] = (thePosition.x - newLeftX) / width;
    itsCurrentPositionY[0] = (thePosition.y - bottomY) / height;

    itsCurrentPositionX[0] = Mathf.Clamp(itsCurrentPositionX[0], 0.0f, 1.0f);
    itsCurrentPositionY[0] = Mathf.Clamp(itsCurrentPositionY[0], 0.0f, 1.0f);

    return new Vector2(itsCurrentPositionX[0], itsCurrentPositionY[0]);
  }

  protected virtual Vector2 CalculateNormalizedValueDrag(int theIndex, Vector2 thePosition, eColorMode theMode, bool theClampX = true, bool theClampY = true)
  {
    float width = itsWidthScreen;
    float height = itsHeightScreen;

    // Example: start x 100, width 200, sensitivity 1 and base 0.3; a drag to x 150 gives 0.3 +
    // 0.25 = 0.55.
    itsCurrentPositionX[theIndex] = (thePosition.x - itsStartPositionX[theIndex]) / (width * itsSensitivityColor);
    itsCurrentPositionX[theIndex] += itsCurrentPositionOldX[theIndex];

    if (theClampX == true)
    {
      itsCurrentPositionX[theIndex] = Mathf.Clamp(itsCurrentPositionX[theIndex], 0.0f, 1.0f);
    }
    else
    {
      // Unclamped X wraps by one, so a hue of 1.2 continues as 0.2.
      if (itsCurrentPositionX[theIndex] < 0.0f) itsCurrentPositionX[theIndex] = itsCurrentPositionX[theIndex] + 1.0f;
      else if (itsCurrentPositionX[theIndex] > 1.0f) itsCurrentPositionX[theIndex] = itsCurrentPositionX[theIndex] - 1.0f;
    }

    itsCurrentPositionY[theIndex] = (thePosition.y - itsStartPositionY[theIndex]) / (height * itsSensitivityAlpha);
    itsCurrentPositionY[theIndex] += itsCurrentPositionOldY[theIndex];

    if (theClampY == true)
    {
      itsCurrentPositionY[theIndex] = Mathf.Clamp(itsCurrentPositionY[theIndex], 0.0f, 1.0f);
    }
    else
    {
      // Unclamped Y wraps by modulo, and negative remainders are shifted up, for example -0.3
      // becomes 0.7.
      itsCurrentPositionY[theIndex] = itsCurrentPositionY[theIndex] % 1.0f;
      if (itsCurrentPositionY[theIndex] < 0.0f) itsCurrentPositionY[theIndex] = 1.0f + itsCurrentPositionY[theIndex];
    }

    // The result is bounded to 0..1 in every mode.
    itsCurrentPositionX[theIndex] = Mathf.Clamp(itsCurrentPositionX[theIndex], 0.0f, 1.0f);
    itsCurrentPositionY[theIndex] = Mathf.Clamp(itsCurrentPositionY[theIndex], 0.0f, 1.0f);

    return new Vector2(itsCurrentPositionX[theIndex], itsCurrentPositionY[theIndex]);
  }

  /// <summary>
  /// Reports saturation and brightness only; the marker and the material are left unchanged here.
  /// </summary>
  private void ChangeColor(Vector2 theNormalizedPosition)
  {
    itsSaturation = theNormalizedPosition.x;
    itsBrightness = theNormalizedPosition.y;

    Color theColor = new Color(itsHue, itsSaturation, itsBrightness, itsAlpha);
    if (EventColorChanged != null) EventColorChanged(theColor);
  }

  /// <summary>
  /// SetColorInternal stores the color and places the marker, then the component overload updates
  /// the material and optionally fires the event.
  /// </summary>
  public void SetColorHSL(Color theColor, bool theChangeData)
  {
    SetColorInternal(theColor);
    SetColorHSL(itsColorHSLA.r, itsColorHSLA.g, itsColorHSLA.b, theChangeData);
  }

  private void SetColorInternal(Color theColorHSLA)
  {
    itsColorRGBA = KGFUtility.HSL_to_RGB(theColorHSLA);
    // Hue is reduced modulo 1 before it is stored.
    itsHue = theColorHSLA.r % 1.0f;
    itsSaturation = theColorHSLA.g;
    itsBrightness = theColorHSLA.b;

    // Seeds the slots so that the next Reset uses the applied color as its drag base.
    itsCurrentPositionX[1] = itsHue;
    itsCurrentPositionX[0] = itsSaturation;
    itsCurrentPositionY[0] = itsBrightness;
    itsAlpha = theColorHSLA.a;

    itsColorHSLA = new Color(itsHue, itsSaturation, itsBrightness, itsAlpha);

    // Marker x follows saturation from left to right, reversed in left-handed mode, and y follows
    // brightness from bottom to top. Example: area left 110, width 280 and saturation 0.5 give x
    // 250.
    float aMarkerX = itsMarkerAreaLeft + (itsMarkerAreaWidth * itsSaturation);
    if (TTGlobals.GetSettingLeftHanded() == true)
    {
      aMarkerX = itsMarkerAreaRight - (itsMarkerAreaWidth * itsSaturation);
    }

    float aMarkerY = itsMarkerAreaBottom + (itsMarkerAreaHeight * itsBrightness);
    itsMarker.transform.position = new Vector3(aMarkerX, aMarkerY, itsMarker.transform.position.z);
    itsMaterial.SetFloat("_Hue", itsHue);
  }

  /// <summary>
  /// Unlike SetColorInternal, this overload neither moves the marker nor seeds the drag slots.
  /// </summary>
  private void SetColorHSL(float theHue, float theSaturation, float theBrightness, bool theChangeData)
  {
    itsHue = theHue;
    itsSaturation = theSaturation;
    itsBrightness = theBrightness;
    itsColorHSLA = new Color(itsHue, itsSaturation, itsBrightness, itsAlpha);

    // The material gets hue modulo 1, while itsHue keeps the value as passed.
    float aHueShadedTmp = itsHue % 1.0f;
    itsMaterial.SetFloat("_Hue", aHueShadedTmp);

    if (theChangeData == true && EventColorChanged != null) EventColorChanged(itsColorHSLA);
  }

  public void SetAlpha(float theAlpha, bool theChangeData)
  {
    if (itsLockAlpha == true) return;

    // The clamp to 0.1..1 keeps the color from becoming fully transparent. The clamped value also
    // becomes slot 1's Y, so alpha drags continue from it.
    float aValue = Mathf.Clamp(theAlpha, 0.1f, 1.0f);
    itsCurrentPositionY[1] = aValue;

    itsColorRGBA.a = aValue;
    itsAlpha = aValue;
    itsMaterial.SetFloat("_Alpha", itsAlpha);
    if (theChangeData == true)
    {
      Color aColor = itsColorHSLA;
      aColor.a = itsAlpha;
      if (EventColorChanged != null) EventColorChanged(aColor);
    }
  }

  public void LockAlpha(bool theLock)
  {
    itsLockAlpha = theLock;
  }

    public virtual void ChangeBrushSize(float theDifference, bool theFireEvent)
    {
    // Passes the difference on unchanged; the subclass shapes it with a curve first.
    if (EventBrushSizeChanged != null && theFireEvent) EventBrushSizeChanged(theDifference);
    }

  public override void CalculateScreenRect()
  {
    base.CalculateScreenRect();
    // The marker bounds depend on the screen rect, so they are recomputed together with it.
    CalculateMarkerArea();
  }

  protected override void FlipHorizontal(bool theFlip)
  {
    base.FlipHorizontal(theFlip);
  }

  /// <summary>
  /// Mirrors x across the screen width in left-handed mode so gesture math works in unmirrored
  /// coordinates. Example: screen width 1000 turns x 200 into 800.
  /// </summary>
  protected Vector2 GetMousePosition(Vector2 thePosition)
  {
    Vector2 aMousePosition = thePosition;

    if (TTGlobals.GetSettingLeftHanded() == true)
    {
      aMousePosition.x = Screen.width - aMousePosition.x;
    }

    return aMousePosition;
  }

  protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2)
  {
    base.HandleEventSettingsChanged(arg1, arg2);

    if(arg2 == TTSetting.LeftHanded)
    {
      // The screen rect and marker area are recomputed on the next frame rather than immediately.
      itsGui.DelayGuiActionToNextFrame(CalculateScreenRect);
    }
  }
}

/// <summary>
/// Each drag event adds a curve-shaped increment from the movement since the previous event,
/// instead of mapping the total offset from the drag start.
/// </summary>
public class TTGuiColorChooserSpeedDependent : TTGuiColorChooser
{
  public AnimationCurve itsCurvePuk;
  public AnimationCurve itsCurveColor;
  public AnimationCurve itsCurveAlpha;

  private float itsPositionXLast;
  private float itsPositionYLast;

  public float itsBrushSizeSensitivity = 1.0f;
  public AnimationCurve itsBrushSizeCurve;

  public override void OnPointerDown(PointerEventData theData)
  {
    if (itsLockControl != null) return;

    base.OnPointerDown(theData);
    // The base handler has already added an entry for this pointerId, so the lookup finds it.
    TTPointer aPointer = itsDownPointers[theData.pointerId];
    itsPositionXLast = aPointer.itsPositionCurrent.x;
    itsPositionYLast = aPointer.itsPositionCurrent.y;
  }

  public override void Reset(int theIndex, Vector2 thePosition)
  {
    base.Reset(theIndex, thePosition);

    // Also moves the last-position reference, which is shared by both slots, so the first
    // increment is measured from the reset point.
    itsPositionXLast = thePosition.x;
    itsPositionYLast = thePosition.y;
  }

  protected override Vector2 CalculateNormalizedValueDrag(int theIndex, Vector2 thePosition, eColorMode theMode, bool theClampX = true, bool theClampY = true)
  {
    float width = itsWidthScreen;
    float height = itsHeightScreen;

    // Puck settings are the default; alpha mode swaps in the alpha Y sensitivity and curve, and
    // color mode the color X sensitivity and curve.
    float aSensitivityX = itsSensitivityPukX;
    float aSensitivityY = itsSensitivityPukY;
    AnimationCurve aCurve = itsCurvePuk;

    if (theMode == eColorMode.eChangeAlpha)
    {
      aSensitivityY = itsSensitivityAlpha;
      aCurve = itsCurveAlpha;
    }
    else if (theMode == eColorMode.eChangeColor)
    {
      aSensitivityX = itsSensitivityColor;
      aCurve = itsCurveColor;
    }

    // Example: width 400 and a move of -20 give -0.05; the curve's value at 0.05, times the
    // sensitivity, is then subtracted from the slot.
    float theDifference = (thePosition.x - itsPositionXLast) / width;
    float theValueUnsensored = aCurve.Evaluate(Mathf.Abs(theDifference));
    theValueUnsensored *= aSensitivityX;

    float aSign = 1.0f;
    if (theDifference < 0.0f) aSign = -1.0f;
    theValueUnsensored *= aSign;

    itsPositionXLast = thePosition.x;

    itsCurrentPositionX[theIndex] += theValueUnsensored;

    if (theClampX == true)
    {
      itsCurrentPositionX[theIndex] = Mathf.Clamp(itsCurrentPositionX[theIndex], 0.0f, 1.0f);
    }
    else
    {
      if (itsCurrentPositionX[theIndex] < 0.0f) itsCurrentPositionX[theIndex] = itsCurrentPositionX[theIndex] + 1.0f;
      else if (itsCurrentPositionX[theIndex] > 1.0f) itsCurrentPositionX[theIndex] = itsCurrentPositionX[theIndex] - 1.0f;
    }

    // The Y axis is handled the same way, using its own last position and sensitivity.
    theDifference = (thePosition.y - itsPositionYLast) / height;
    theValueUnsensored = aCurve.Evaluate(Mathf.Abs(theDifference));
    theValueUnsensored *= aSensitivityY;

    aSign = 1.0f;
    if (theDifference < 0.0f) aSign = -1.0f;
    theValueUnsensored *= aSign;

    itsPositionYLast = thePosition.y;

    itsCurrentPositionY[theIndex] += theValueUnsensored;

    if (theClampY == true)
    {
      itsCurrentPositionY[theIndex] = Mathf.Clamp(itsCurrentPositionY[theIndex], 0.0f, 1.0f);
    }
    else
    {
      itsCurrentPositionY[theIndex] = itsCurrentPositionY[theIndex] % 1.0f;
      if (itsCurrentPositionY[theIndex] < 0.0f) itsCurrentPositionY[theIndex] = 1.0f + itsCurrentPositionY[theIndex];
    }

    return new Vector2(itsCurrentPositionX[theIndex], itsCurrentPositionY[theIndex]);
  }

    public override void ChangeBrushSize(float theDifference, bool theFireEvent)
    {
        // Example: difference -0.05 and sensitivity 2 give -0.1; a curve value of 0.2 at 0.1 sends
        // -0.2 once the sign is restored.
        float theValueUnsensored = theDifference * itsBrushSizeSensitivity;

        float sign = 1.0f;

        float theValueSensored = itsBrushSizeCurve.Evaluate(Mathf.Abs(theValueUnsensored));

        if (theValueUnsensored < 0.0f) sign = -1.0f;
        theValueSensored *= sign;

        base.ChangeBrushSize(theValueSensored, theFireEvent);
    }
}
