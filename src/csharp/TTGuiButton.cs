/*
 * Turns a TTGuiControl into a clickable button that can also toggle, with an icon, a legacy Text
 * label and an optional TextMeshPro label. KGFAwake finds the Icon child and a label, and it
 * records where the icon rests and a raised position used while button labels are shown.
 * StartInternal then applies the style colour, the toggle state and interactability, and it builds
 * the legend text. Pointer input goes from OnPointerDown and OnPointerUp into the EventPressed and
 * EventReleased callbacks, and OnTap flips the toggle before passing the tap to the base class.
 * UpdateAppearance picks colours in a fixed priority order, and the settings handler moves the
 * icon and shows or hides labels when the label or language setting changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;



public class TTGuiButton : TTGuiControl {

    /// <summary>
    /// Raised from DoOnPointerDown, and only when the button is interactable and no scroll rect has
    /// been set.
    /// </summary>
    public Action<TTGuiButton, PointerEventData> EventPressed;
    /// <summary>
    /// Raised on every pointer up, whatever the interactable or lock state.
    /// </summary>
    public Action<TTGuiButton, PointerEventData> EventReleased;
	public bool itsIsToggle;
	/// <summary>
	/// Icon sprite shown while toggled; the sprite captured in KGFAwake is restored when the button
	/// is untoggled.
	/// </summary>
	public Sprite itsSpriteToggled;
    private Sprite itsSpriteDefault;
    
    public bool itsIsToggled;
    /// <summary>
    /// When false, a tap on a toggled button leaves it toggled, although base.OnTap still runs.
    /// </summary>
    public bool itsCanBeUntoggled = true;
    private Button itsButton;

    protected Image itsIconImage;
    private Vector3 itsIconPosition;
    /// <summary>
    /// Icon position raised by 15 units, used while button labels are visible; an icon anchored at
    /// y = -5 gets y = 10.
    /// </summary>
    private Vector3 itsIconPositionIncButtonLabel;
	protected Text itsLabel;
	[SerializeField] private TMP_Text _buttonLabel;
    [SerializeField] private LocalizeStringEvent _localizedString;
    /// <summary>
    /// While set, OnPointerDown raises no EventPressed.
    /// </summary>
    private TTGuiScrollRect itsGuiScrollRect;

    /// <summary>
    /// Gates whether the ShowButtonLabels setting shows or hides _buttonLabel and moves the icon.
    /// </summary>
    [SerializeField] private bool isMenuLabel = true;

    protected override void KGFAwake () {
        base.KGFAwake();
        itsButton = GetComponent<Button>();
        Transform aTransform = transform.Find("Icon");
        if (aTransform != null) {
            itsIconImage = aTransform.GetComponent<Image>();
            itsSpriteDefault = itsIconImage.sprite;
            itsIconPosition = itsIconImage.GetComponent<RectTransform>().anchoredPosition;
            itsIconPositionIncButtonLabel = itsIconPosition;
            itsIconPositionIncButtonLabel.y = itsIconPositionIncButtonLabel.y + 15;
        }
        // A child named Label takes precedence over any other Text found below the button.
        Transform aLabelTransform = transform.Find("Label");
        if (aLabelTransform != null) {
            itsLabel = aLabelTransform.GetComponent<Text>();
        }
        else { //try to get the label in the childs, as the label isnt necessarly called "label"
            Text aText = transform.GetComponentInChildren<Text>();
            if (aText) {
                itsLabel = aText;
            }
        }
    }

	public override void StartInternal() {
        base.StartInternal();

        if (itsControlStyle != null)
            SetIconColor (itsControlStyle.itsColorIconNormal);

		// SetToggled also repaints, so the serialized itsIsToggled shows its colours and sprite
		// from the start.
		if (itsIsToggle) {
			SetToggled(itsIsToggled);
        }
        // Reapplies the current value so that the Unity Button component's interactable flag
        // matches GetInteractable.
        SetInteractable(GetInteractable());
        // The legend text exists only after this call, so until then the legend branches of
        // HandleEventSettingsChanged do nothing.
        CreateText();
        
    }

    protected override void HandleEventSettingsChanged(System.Object theSender, TTSetting theSetting) {
        base.HandleEventSettingsChanged(theSender, theSetting);

        // Both this branch and the _buttonLabel branch below can run for the same setting change;
        // each moves the icon between its stored rest and raised positions.
        if (theSetting == TTSetting.ShowButtonLabels && itsLegendeText != null) {
            if (TTGlobals.GetSetting(TTSetting.ShowButtonLabels)) {
                itsLegendeText.gameObject.SetActive(true);
                itsIconImage.GetComponent<RectTransform>().anchoredPosition = itsIconPositionIncButtonLabel;
            }
            else {
                itsLegendeText.gameObject.SetActive(false);
                itsIconImage.GetComponent<RectTransform>().anchoredPosition = itsIconPosition;
            }
        }
        else if (theSetting == TTSetting.Language && itsLegendeText != null && itsLegende != string.Empty) {
            itsLegendeText.text = KGF.GetText.GetTranslation(itsLegende);
        }
        
        //Subbuttons Labels
        if (_buttonLabel && isMenuLabel) {
            if (theSetting == TTSetting.ShowButtonLabels) {
                if (TTGlobals.GetSetting(TTSetting.ShowButtonLabels)) {
                    _buttonLabel.gameObject.SetActive(true);
                    itsIconImage.GetComponent<RectTransform>().anchoredPosition = itsIconPositionIncButtonLabel;
                }
                else {
                    _buttonLabel.gameObject.SetActive(false);
                    itsIconImage.GetComponent<RectTransform>().anchoredPosition = itsIconPosition;
                }
            }
        }
    }

    private void CreateText() {
        // The legend child is built only when both a legend key and a font are set.
        if (itsLegende != string.Empty && itsFont != null) {
            GameObject aGameObject_ = new GameObject("Text");
            aGameObject_.transform.SetParent(transform);
            aGameObject_.transform.localPosition = Vector3.zero;
            aGameObject_.transform.localRotation = Quaternion.identity;
            aGameObject_.transform.localScale = Vector3.one;

            itsLegendeText = aGameObject_.AddComponent<Text>();
            // The text spans the full button width and sits on the bottom edge; for a button 100
            // units high its height is 100 / 2 - 10 = 40.
            itsLegendeText.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, GetRectTransform().rect.width);
            itsLegendeText.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, GetRectTransform().rect.height / 2 - 10);
            itsLegendeText.text = KGF.GetText.GetTranslation(itsLegende);
            itsLegendeText.font = itsFont;
            itsLegendeText.fontSize = 18;
            itsLegendeText.alignment = TextAnchor.MiddleCenter;
            // Not a raycast target, so pointer hits on the text still reach the button.
            itsLegendeText.raycastTarget = false;
            itsLegendeText.color = Color.white;
            //add to list of texts:
            List<Text> aTexts = new List<Text>(itsTexts);
            aTexts.Add(itsLegendeText);
            itsTexts = aTexts.ToArray();
        }

        // Syncs _buttonLabel with the current setting, because the settings handler reacts only to
        // later changes.
        if (_buttonLabel) {
            bool showButtonLabels = TTGlobals.GetSetting(TTSetting.ShowButtonLabels);
            _buttonLabel.gameObject.SetActive(showButtonLabels);
        }
    }

    public void SetLocalizationKey(string key) {
        // Entry keys get an M_ prefix: key Save resolves to M_Save in the General Localization
        // Table. _localizedString must be assigned.
        string aKey = "M_" + key;
        var aLocalizedString = new LocalizedString();
        aLocalizedString.TableReference = "General Localization Table";
        aLocalizedString.TableEntryReference = aKey;
        _localizedString.StringReference = aLocalizedString;
    }

    public void SetScrollRect(TTGuiScrollRect theScrollRect) {
        itsGuiScrollRect = theScrollRect;
    }

	public override void SetInteractable(bool theInteractable) {
        // Fetches the Button again when KGFAwake has not cached it yet; if none is found, only an
        // error is logged, and the base state is still updated.
        if (itsButton == null) {
            itsButton = GetComponent<Button>();
        }

        if (itsButton == null)
            Debug.LogError ("No button component found on: " + gameObject.name);
        else 
            itsButton.interactable = theInteractable;

        base.SetInteractable(theInteractable);		
	}

	public void ShowIconRight(bool show){
		itsIconImage.enabled = show;
	}

	public override void OnPointerDown (PointerEventData theData) {
		base.OnPointerDown (theData);

        // A locked control still runs the base handler but raises no press event.
        if (itsLockControl) {
            return;
        }

        // Inside a scroll rect, the press is not reported here at all.
        if (itsGuiScrollRect == null)
            DoOnPointerDown(true, theData);
    }

	protected void DoOnPointerDown (bool theSendEvent, PointerEventData theData) {
		// All three conditions must hold: interactable, a listener is attached and theSendEvent is
		// true.
		if (GetInteractable () && EventPressed != null && theSendEvent)
			EventPressed.Invoke (this, theData);
	}

	public override void OnPointerUp (PointerEventData theData) {
		base.OnPointerUp (theData);

        if (EventReleased != null)
			EventReleased.Invoke (this, theData);
    }

    public override void OnTap(PointerEventData theData) {
        if (itsLockControl) {
            return;
        }

        // The toggle changes before base.OnTap runs, so tap handling sees the new state. A toggled
        // button with itsCanBeUntoggled false stays toggled.
        if (itsButton.interactable) {
            if (itsIsToggle) {
                bool aToggle = GetToggled();
                if (aToggle && itsCanBeUntoggled) {
                    SetToggled(false);
                }
                else if (!aToggle) {
                    SetToggled(true);
                }
            }
            base.OnTap(theData);
        }
    }

	public virtual void SetToggled (bool theToggled) {
		// Non-toggle buttons ignore the call, so their itsIsToggled never changes here.
		if (itsIsToggle) {
			itsIsToggled = theToggled;
			UpdateAppearance();
		}
	}

	public bool GetToggled () {
		return itsIsToggled;
	}

   	protected override void UpdateAppearance () {

        // Nothing is painted while inactive in the hierarchy.
        if (!gameObject.activeInHierarchy) {
            return;
        }

        if (itsControlStyle != null) {
            // Priority runs disabled or locked, then pressed, then hovered, then toggled, then
            // normal; so a toggled button shows hover colours while hovered.
            if (!GetInteractable() || itsLockControl)  {
                SetColor(itsControlStyle.itsColorButtonDisabled);
                SetIconColor(itsControlStyle.itsColorIconDisabled);
                SetContentColor(itsControlStyle.itsColorIconDisabled);
            }
            else if (itsIsPressed) {
                SetColor(itsControlStyle.itsColorButtonPressed);
                SetIconColor(itsControlStyle.itsColorIconPressed);
                SetContentColor(itsControlStyle.itsColorIconPressed);
            }
            else if (itsIsHovered) {
                SetColor(itsControlStyle.itsColorButtonHover);
                SetIconColor(itsControlStyle.itsColorIconHover);
                SetContentColor(itsControlStyle.itsColorIconHover);
            }
            else if (itsIsToggle) {
				if (itsIsToggled) {
                    SetColor(itsControlStyle.itsColorButtonToggled);
                    SetIconColor(itsControlStyle.itsColorIconToggled);
                    SetContentColor(itsControlStyle.itsColorIconToggled);
                    // The sprite is swapped only when a toggled sprite is assigned; the normal
                    // branch restores the sprite captured in KGFAwake.
                    if (itsSpriteToggled != null) {
                        if (itsIconImage == null) {
                            Debug.LogError("itsIconImage == null: " + gameObject.name);
                        }
                        itsIconImage.sprite = itsSpriteToggled;
                    }
                    
                }
				else {
                    SetColor(itsControlStyle.itsColorButtonNormal);
                    SetIconColor(itsControlStyle.itsColorIconNormal);
                    SetContentColor(itsControlStyle.itsColorIconNormal);
                    if (itsSpriteDefault != null)
                        itsIconImage.sprite = itsSpriteDefault;
                }
            }
            else {
                SetColor(itsControlStyle.itsColorButtonNormal);
                SetIconColor(itsControlStyle.itsColorIconNormal);
                SetContentColor(itsControlStyle.itsColorIconNormal);
            }
        }
    }

    /// <summary>
    /// Colours both the icon and the legacy label, so label text follows the icon colour in every
    /// state.
    /// </summary>
    protected void SetIconColor (Color theColor) {
		if (itsIconImage != null)
            itsIconImage.color = theColor;
        if (itsLabel != null)
            itsLabel.color = theColor;

    }

	public void SetIcon (Sprite theSprite) {
		itsIconImage.sprite = theSprite;
	}

	public string GetText() {
        // Prefers the legacy label and returns an empty string when neither label exists.
        if (itsLabel) {
		    return itsLabel.text;
        } else if (_buttonLabel) {
            return _buttonLabel.text;
        }
        return "";
	}

	public void SetText(string theText) {
        // Writes to both labels when both exist.
        if (itsLabel) {
            itsLabel.text = theText;
        }
        if (_buttonLabel) {
            _buttonLabel.text = theText;
        }
    }

    public override void SetColor(Color theColor) {
        base.SetColor(theColor);
    }

    public Sprite GetIconImage() {
        if (itsIconImage != null)
            return itsIconImage.sprite;
        return null;
    }

    private void OnDisable()
    {
        // Clears pressed, hovered and toggled state, so a re-enabled button starts untoggled even
        // when itsIsToggled was set in the inspector.
        itsIsPressed = false;
        itsIsToggled = false;
        itsIsHovered = false;
        UpdateAppearance();
    }
}
