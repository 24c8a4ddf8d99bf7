/*
 * Shows queued notifications one at a time in a bottom panel that slides in and out with iTween.
 * Callers enqueue through the static AddMessage helpers, which localize the text key, optionally
 * wrap it in a color tag and append it to itsMessageQueue. UpdateMethod, invoked from elsewhere
 * each frame, lays out the panel and calls ShowMessage for the head of the queue whenever nothing
 * is current. A plain message runs slide-in, a hold timed by itsDurationStay, and slide-out,
 * chained through the iTween callbacks OnComplete1, OnComplete2 and OnComplete3; the last removes
 * the head and clears itsMessageCurrent so the next one can start. Messages with Yes/No actions, a
 * progress bar or a pin stay up until a tap, the transfer passing 95 percent, or a hide call
 * starts the slide-out, while LAN and Photon transfer events feed progress into queued messages
 * matched by GUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.EventSystems;

using TMPro;

public class TTGuiMessageSystem : TTGuiControl {
    //Unity Inspector
    public Single                   itsDurationMessage                  = 1.0f;
    public iTween.EaseType          itsEaseType                         = iTween.EaseType.easeInOutElastic;
    //Public links
    private GameObject              itsGameObject                       = null;
    /// <summary>
    /// Raised when ShowMessage puts a message up and again each time OnComplete3 runs.
    /// </summary>
    public Action                   EventMessageStatusChanged;
    /// <summary>
    /// Raised from OnComplete3 only when a shown message was actually finished, so the empty call
    /// from StartInternal does not fire it.
    /// </summary>
    public Action                   EventMessageComplete;
    /// <summary>
    /// Host panel for the message in normal mode; RefreshVisibility moves it between bottom inset 0
    /// (visible) and -85 (just below the bottom edge, since it is 85 high).
    /// </summary>
    public RectTransform            itsPanel                            = null;
    /// <summary>
    /// Alternate host used while the lock-controls panel is active; UpdateMethod reparents this
    /// control there in that state.
    /// </summary>
    public RectTransform            itsPanel2                           = null;
    //Private links
    private TTGuiMenuManager                    itsMenuManager                      = null;
    private TTGuiPanelInputResolution           itsPanelCustomInputResolution       = null;
    private TTGuiSpriteManager                  itsSpriteManager                    = null;
    //Buttons
    [Space(10)]
    public TTGuiButton              itsButtonYes                        = null;
    public TTGuiButton              itsButtonNo                         = null;
    //Visual
    [Space(10)]
    public TTGuiControl             itsLine1                            = null;
    public TTGuiControl             itsLine2                            = null;
    public RectTransform            itsProgressBar                      = null;
    public GameObject               itsProgressBarContainer             = null;

    /// <summary>
    /// Index 0 is the message being shown or about to be shown; every completion path removes index
    /// 0, so the shown message must stay at the front.
    /// </summary>
    private List<TTGuiMessage>      itsMessageQueue                     = new List<TTGuiMessage>();
    /// <summary>
    /// Width available to the progress bar, written by RefreshVisibility and scaled by the
    /// message's progress in UpdateMethod.
    /// </summary>
    private Single                  itsProgressControlWidth             = 0.0f;

    /// <summary>
    /// Bottom inset the message slides up to from itsAnimationStartPosition; it matches the 85-unit
    /// panel height used throughout.
    /// </summary>
    private Single                  itsAnimationDistance                = 85;
    private TTData                  itsData                             = null;
    private TTTCPClient             itsTCPClient                        = null;
    public  PhotonManager           itsPhotonManager                    = null;
    private TTGUI                   itsTTGui                            = null;
    private GameObject              itsPanelLockControls                = null;

    public RawImage                 itsPicture                          = null;

    private Boolean                 itsIsDisplayingAMessage             = false;

    private Single                  itsAnimationStartPosition           = 0;
    /// <summary>
    /// Non-null from ShowMessage until OnComplete3; UpdateMethod only shows a new message while
    /// this is null.
    /// </summary>
    private TTGuiMessage            itsMessageCurrent                   = null;

    /// <summary>
    /// Set when a plain message preempts a Yes/No message, so further additions during the same
    /// slide-out don't start another one; OnComplete3 clears it.
    /// </summary>
    private bool                    itsCompleteing                      = false;

    /// <summary>
    /// Subscribes to data, network and button events; itsButtonYes, itsButtonNo and
    /// itsPhotonManager come from the Inspector and must be assigned, and the KGFAccessor lookups
    /// must find their objects before this runs.
    /// </summary>
    public override void StartInternal ( ) {
        base.StartInternal();
        itsGameObject = gameObject;
        itsButtonYes.EventTap += HandleEventButtonYesTap;
        itsButtonNo.EventTap += HandleEventButtonNoTap;

        itsSpriteManager = KGFAccessor.GetObject<TTGuiSpriteManager>();
        itsMenuManager = KGFAccessor.GetObject<TTGuiMenuManager>();
        itsPanelCustomInputResolution = KGFAccessor.GetObject<TTGuiPanelInputResolution>();

        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventFullScreenStart   += HandleEventFullscreenStart;
        itsData.EventFullScreenEnd     += HandleEventFullscreenEnd;
        itsData.EventGuiModeChanged    += HandleEventGuiModeChanged;
        itsData.EventSelectEnd         += HandleEventSelectEnd;

        itsTCPClient = KGFAccessor.GetObject<TTTCPClient>();
        itsTCPClient.EventStartReceivingData += HandleEventStartReceivingDataUsingLAN;
        itsTCPClient.EventReceivingDataProgress += HandleEventDataProgress;
        itsTCPClient.EventSendingDataProgress += HandleEventDataProgress;

        itsPhotonManager.EventStartReceivingData += HandleEventStartReceivingDataUsingPhoton;
        itsPhotonManager.EventReceivingDataProgress += HandleEventDataProgress;
        itsPhotonManager.EventSendingDataProgress += HandleEventDataProgress;
        itsTTGui = KGFAccessor.GetObject<TTGUI>();
        itsPanelLockControls = itsTTGui.itsPanelLockControls;

        // Parks the alternate panel below the bottom edge so it starts hidden.
        itsPanel2.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, -85, 85);
        // Runs the teardown once with an empty queue to disable the picture and text and raise
        // EventMessageStatusChanged; with no current message it skips the dequeue and the
        // completion event.
        OnComplete3();
    }

    private void HandleEventStartReceivingDataUsingPhoton(int theDataSize, System.Guid theMessageGuid) {
        HandleEventStartReceivingData(theDataSize, theMessageGuid, true);
    }

    private void HandleEventStartReceivingDataUsingLAN(int theDataSize, System.Guid theMessageGuid) {
        HandleEventStartReceivingData(theDataSize, theMessageGuid, false);
    }

    /// <summary>
    /// Only transfers larger than the per-transport byte threshold get a message, so small payloads
    /// arrive silently. The transfer GUID is stored on the message so later progress events can
    /// find it; the message is added unforced, so AddMessage drops it in fullscreen.
    /// </summary>
    private void HandleEventStartReceivingData(int theDataSize, System.Guid theMessageGuid, bool theUsingPhoton) {
        if (theDataSize > TTGlobals.GetByteCountToShowTransferMessage(theUsingPhoton)) {
            TTGuiMessage aMessage = new TTGuiMessage() {
                itsTexture          = itsSpriteManager.GetSpriteWlan().texture,
                itsMessageGuid      = theMessageGuid,
                itsMessage          = "MSG_ReceivingContent"
            };
            aMessage.SetShowProgressBar(true);
            AddMessageStatic(aMessage, false, "");
        }
    }

    /// <summary>
    /// Progress reports with an empty GUID belong to no message and are ignored; otherwise every
    /// queued message with that GUID gets the value, including ones not yet shown.
    /// </summary>
    private void HandleEventDataProgress(string theIP, Single theProgress, System.Guid theMessageGuid) {
        if(theMessageGuid == System.Guid.Empty) {
            return;
        }

        foreach (TTGuiMessage message in itsMessageQueue) {
            if (message.itsMessageGuid == theMessageGuid) {
                message.SetProgress(theProgress);
            }
        }
    }

    /// <summary>
    /// True from ShowMessage until OnComplete3, which differs from the queue being non-empty: a
    /// newly queued message waits for the next UpdateMethod.
    /// </summary>
    public Boolean GetIsShowingMessage ( ) {
        return itsMessageCurrent != null;
    }

    private void HandleEventFullscreenStart ( Boolean theBool ) {
        // A later RefreshVisibility call, which UpdateMethod makes every frame while messages are
        // queued, recomputes this position.
        itsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, -85, 85);
    }

    private void HandleEventFullscreenEnd ( ) {
        RefreshVisibility();
    }

    private void HandleEventGuiModeChanged ( Boolean theVacuumLayers ) {
        RefreshVisibility();
    }

    private void HandleEventSelectEnd ( ) {
        RefreshVisibility();
    }

    /// <summary>
    /// Vertically the panel is shown (inset 0) only in animation mode without an active selection,
    /// and for Pro users only when ShowMeta is also on; otherwise it sits at -85, below the edge.
    /// </summary>
    private void RefreshVisibility ( ) {
        if (TTGlobals.GetSetting(TTSetting.IsPro)){
            if (TTGlobals.GetSetting(TTSetting.ShowMeta) && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsData.GetSelectActive()) {
                itsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 85);
            } else {
                itsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, -85, 85);
            }
        } else {
            if (itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsData.GetSelectActive()) {
                itsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 85);
            } else {
                itsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, -85, 85);
            }
        }

        // Canvas width in reference units is the scaler's reference height times the screen aspect
        // ratio. Example: reference height 1080 on a 1920x1080 screen gives 1.777… * 1080 = 1920.
        Single aSide            = (Single)Screen.width / Screen.height;
        Single aWidth           = itsCanvasScaler.referenceResolution.y*aSide;

        // The left 510 units stay clear unless the GUI is inactive or controls are locked; the
        // right 170 stay clear only when the deck is shown in animation mode and controls are
        // unlocked. Example: 1920 - 510 - 170 = 1240 units of panel and progress width.
        Single aOffsetLeft      = 510;
        Single aOffsetRight     = 0;

        if (TTGlobals.GetSetting(TTSetting.ShowDeck) && itsData.GetGuiMode() == TTData.eGuiMode.eAnimation && !itsPanelLockControls.activeInHierarchy) {
            aOffsetRight = 170;
        }

        if (!itsTTGui.GetIsGuiActive() || itsPanelLockControls.activeInHierarchy) {
            aOffsetLeft = 0;
        }

        Single aProgressWidth   = aWidth - aOffsetLeft - aOffsetRight;

        // Stored so UpdateMethod can scale the progress bar to the same width as the panel.
        itsProgressControlWidth = aProgressWidth;

        itsPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, aOffsetLeft, aProgressWidth);
    }

    protected override void HandleEventSettingsChanged(object arg1, TTSetting arg2) {
        base.HandleEventSettingsChanged(arg1, arg2);

        // Only ShowMeta affects this layout; other settings go to the base handler alone.
        if (arg2 == TTSetting.ShowMeta) {
            RefreshVisibility();
        }
    }

    private void HandleEventButtonYesTap ( System.Object theObject, PointerEventData theData ) {
        // Assumes the shown message is at index 0; the button is only active when itsEventYes is
        // set. OnComplete3 removes the message after the slide-out.
        itsMessageQueue[0].itsEventYes();

        OnComplete2();
    }

    private void HandleEventButtonNoTap ( System.Object theObject, PointerEventData theData ) {
        // ShowMessage activates this button only when itsEventNo is set, so the delegate invoked
        // here is non-null.
        itsMessageQueue[0].itsEventNo();

        OnComplete2();
    }

    /// <summary>
    /// Creates a plain message from a localization key and routes it to the instance found through
    /// KGFAccessor. A duration of -1, the default, keeps the message's own itsDurationStay; any
    /// larger value replaces it.
    /// </summary>
    public static void AddMessageStatic(string theMessage, bool theForceShowMessage = false, string color = "", float duration = -1) {
        TTGuiMessage aMessage = new TTGuiMessage();
        aMessage.itsMessage = theMessage;
        if (duration > -1) {
            aMessage.itsDurationStay = duration;
        }
        KGFAccessor.GetObject<TTGuiMessageSystem>().AddMessage(aMessage, theForceShowMessage, color);
    }

    /// <summary>
    /// Delays the message sequence by [delay] amount of seconds
    /// </summary>
    /// <param name="theMessage">The message.</param>
    /// <param name="theDelay">The delay.</param>
    /// <param name="theForceShowMessage">if set to <c>true</c> [the force show message].</param>
    /// <param name="color">The color.</param>
    /// <param name="duration">The duration.</param>
    public void AddMessageDelayed(string theMessage, float theDelay, bool theForceShowMessage = false, string color = "", float duration = -1) {
        StartCoroutine(DelayedMessageSequence(theMessage,theDelay,theForceShowMessage,color,duration));
    }

    /// <summary>
    /// Runs as a coroutine on this component, so it stops if this object is disabled or destroyed
    /// before the delay ends, and the message is then never added.
    /// </summary>
    IEnumerator DelayedMessageSequence(string text, float delay, bool theForceShowMessage = false, string color = "", float duration = -1) {
        yield return new WaitForSeconds(delay);
            AddMessageStatic(text, theForceShowMessage, color, duration);
    }

    public static void AddMessageStatic(TTGuiMessage theMessage, bool theForceShowMessage = false, string color = "") {
        KGFAccessor.GetObject<TTGuiMessageSystem>().AddMessage(theMessage, theForceShowMessage, color);
    }

    /// <summary>
    /// The localized text is used as a format string whose {0} placeholder is filled with dynamic.
    /// </summary>
    public static void AddDynamicMessageStatic ( TTGuiMessage theMessage, string dynamic, bool theForceShowMessage = false, string color = "") {
        KGFAccessor.GetObject<TTGuiMessageSystem>().AddMessageDynamic(theMessage, dynamic, theForceShowMessage, color);
    }
    
    /// <summary>
    /// With addToEnd true, partToCombine is placed in front of the localized text; otherwise it
    /// follows it.
    /// </summary>
    public static void AddMessageStaticCombined ( TTGuiMessage theMessage, string partToCombine, bool theForceShowMessage = false, bool addToEnd = false, string color = "" , float duration = -1) {
        KGFAccessor.GetObject<TTGuiMessageSystem>().AddMessageCombined(theMessage, partToCombine, theForceShowMessage, addToEnd, color, duration);
    }

    public static void HideProgressBarMessageStatic ( ) {
        KGFAccessor.GetObject<TTGuiMessageSystem>().HideProgressBarMessage();
    }

    public void AddMessage(TTGuiMessage theMessage, bool theForceShowMessage = false, string color = "") {
        // Looks up itsMessage as a key in the general table. If the lookup already finished, the
        // text is replaced at once; otherwise the key stays in place and the Completed callback
        // replaces it later and applies the color tag itself, even if the message is already on
        // screen.
        var localizedString = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", theMessage.itsMessage);
        if (localizedString.IsDone) {
            theMessage.itsMessage = localizedString.Result;
        } else {
            localizedString.Completed += (op) => {
                theMessage.itsMessage = op.Result;
                if(color != "") {
                    theMessage.itsMessage = "<color=#" + color + ">" + theMessage.itsMessage + "</color>";
                }
            };
        }

        // In fullscreen a message is discarded unless forced; the localization callback may still
        // run on the discarded object.
        if (itsData.GetFullScreen() && !theForceShowMessage) {
            return;
        }
        // color is a hex string without '#': "FF0000" turns "Saved" into
        // "<color=#FF0000>Saved</color>" for the TextMeshPro label.
        if(color != "") {
            string combined = "<color=#" + color + ">" + theMessage.itsMessage + "</color>";
            theMessage.itsMessage = combined;
        }
        // Messages without their own picture get the generic message sprite.
        if(theMessage.itsTexture == null) {
            theMessage.itsTexture = itsSpriteManager.GetSpriteMessage().texture;
        }
        itsMessageQueue.Add (theMessage);
        // Skip the "close old message animation" when the currently running message is a custom one
        // because there are so many cases that we don't want to convert to custom seperately (e.g. no deck)
        if (itsMessageCurrent != null) {
            // Only a current message with Yes/No actions can be pushed out early; plain ones
            // finish their own timer. The check reads index 1, the next in line, which need not be
            // the message just added. Example: a confirmation shows at index 0 and a plain message
            // waits at index 1, so the confirmation slides out without its action running and the
            // plain one shows next.
            if (itsMessageCurrent.itsEventNo != null || itsMessageCurrent.itsEventYes != null) {
                if (itsMessageQueue.Count > 1 && !itsCompleteing) {
                    Debug.Log("close old message");
                    TTGuiMessage aMessage = itsMessageQueue[1];
                    // Only trigger transition out if the preempting message is not custom
                    if (aMessage.itsEventNo == null && aMessage.itsEventYes == null) {
                        itsCompleteing = true;
                        OnComplete2();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows AddMessage, but joins partToCombine to the localized text. Example: text "Saved"
    /// with part " 3" gives "Saved 3", or " 3Saved" when addToEnd is true.
    /// </summary>
    public void AddMessageCombined(TTGuiMessage theMessage, string partToCombine, bool theForceShowMessage = false, bool addToEnd = false, string color = "", float duration = -1) {
        var localizedString = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", theMessage.itsMessage);
        if (localizedString.IsDone) {
            theMessage.itsMessage = localizedString.Result;
        } else {
            localizedString.Completed += (op) => {
                theMessage.itsMessage = addToEnd ? partToCombine + op.Result : op.Result + partToCombine;
                if (color != "") {
                    theMessage.itsMessage = "<color=#" + color + ">" + theMessage.itsMessage + "</color>";
                }
            };
        }
        // Joins to the text as it stands now, which is still the key while localization is
        // pending; the Completed callback then rebuilds the text from the result.
        if (addToEnd) {
            String original = theMessage.itsMessage;
            theMessage.itsMessage = partToCombine + original;
        } else {
            theMessage.itsMessage += partToCombine;
        }
        if (color != "") {
            string combined = "<color=#" + color + ">" + theMessage.itsMessage + "</color>";
            theMessage.itsMessage = combined;
        }
        if (theMessage.itsTexture == null) {
            theMessage.itsTexture = itsSpriteManager.GetSpriteMessage().texture;
        }
        // As in AddMessageStatic, -1 keeps the message's own hold time.
        if (duration > -1) {
            theMessage.itsDurationStay = duration;
        }
        // No fullscreen check happens in this method, so the message is queued even in fullscreen.
        itsMessageQueue.Add(theMessage);
        // Skip the "close old message animation" when the currently running message is a custom one
        // because there are so many cases that we don't want to convert to custom seperately (e.g. no deck)
        if (itsMessageCurrent != null) {
            if (itsMessageCurrent.itsEventNo != null || itsMessageCurrent.itsEventYes != null) {
                if (itsMessageQueue.Count > 1 && !itsCompleteing) {
                    Debug.Log("close old message");
                    TTGuiMessage aMessage = itsMessageQueue[1];
                    // Only trigger transition out if the preempting message is not custom
                    if (aMessage.itsEventNo == null && aMessage.itsEventYes == null) {
                        itsCompleteing = true;
                        OnComplete2();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The color tag is added before formatting, so the filled-in value lands inside the tag.
    /// Example: "Saved {0} files" with "3" gives "Saved 3 files".
    /// </summary>
    public void AddMessageDynamic ( TTGuiMessage theMessage, string dynamic, bool theForceShowMessage = false, string color = "") {
        var localizedString = LocalizationSettings.StringDatabase.GetLocalizedStringAsync("General Localization Table", theMessage.itsMessage);
        if (localizedString.IsDone) {
            theMessage.itsMessage = localizedString.Result;
        } else {
            localizedString.Completed += (op) => {
                theMessage.itsMessage = op.Result;
                if(color != "") {
                    theMessage.itsMessage = "<color=#" + color + ">" + theMessage.itsMessage + "</color>";
                }
                theMessage.itsMessage = String.Format(theMessage.itsMessage,dynamic);
            };
        }
        if(color != "") {
            string combined = "<color=#" + color + ">" + theMessage.itsMessage + "</color>";
            theMessage.itsMessage = combined;
        }
        // While localization is pending this formats the key; the Completed callback later formats
        // the localized result.
        theMessage.itsMessage = String.Format(theMessage.itsMessage,dynamic);
        if (itsData.GetFullScreen() && !theForceShowMessage) {
            return;
        }
        if (theMessage.itsTexture == null) {
            theMessage.itsTexture = itsSpriteManager.GetSpriteMessage().texture;
        }
        itsMessageQueue.Add(theMessage);
                // Skip the "close old message animation" when the currently running message is a custom one
        // because there are so many cases that we don't want to convert to custom seperately (e.g. no deck)
        if (itsMessageCurrent != null) {
            if (itsMessageCurrent.itsEventNo != null || itsMessageCurrent.itsEventYes != null) {
                if (itsMessageQueue.Count > 1 && !itsCompleteing) {
                    Debug.Log("close old message");
                    TTGuiMessage aMessage = itsMessageQueue[1];
                    // Only trigger transition out if the preempting message is not custom
                    if (aMessage.itsEventNo == null && aMessage.itsEventYes == null) {
                        itsCompleteing = true;
                        OnComplete2();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the delayed slide-out only when the finished message is the one at the front.
    /// </summary>
    private void HandleEventProgressFinished ( TTGuiMessage theMessage ) {
        if(itsMessageQueue[0] == theMessage) {
            StartCoroutine(OnComplete2WithWait());
        }
    }

    /// <summary>
    /// Binds the message to the UI and starts the slide-in. Buttons and their divider lines are
    /// hidden first and re-enabled per delegate, so a previous message's buttons never carry over.
    /// </summary>
    private void ShowMessage ( TTGuiMessage theMessage ) {
        itsPanel.gameObject.SetActive(true);

        itsMessageCurrent = theMessage;

        if(theMessage.GetShowProgressBar()) {
            itsProgressBarContainer.SetActive(true);
        } else {
            itsProgressBarContainer.SetActive(false);
        }

        itsButtonYes.gameObject.SetActive(false);
        itsLine2.gameObject.SetActive(false);
        if (theMessage.itsEventYes != null) {

            itsButtonYes.gameObject.SetActive(true);
            itsLine2.gameObject.SetActive(true);
        }

        itsButtonNo.gameObject.SetActive(false);
        itsLine1.gameObject.SetActive(false);
        if (theMessage.itsEventNo != null) {

            itsButtonNo.gameObject.SetActive(true);
            itsLine1.gameObject.SetActive(true);

            // With both actions, Yes moves 170 units in from the right edge and its divider sits
            // at 339; with Yes alone it takes the rightmost 170 units with the divider at 170.
            itsButtonYes.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 170, 170);
            itsLine2    .GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 339, 2);
        } else {

            itsButtonYes.GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, 170);
            itsLine2    .GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 170, 2);
        }

        // Tells listeners that a message is now showing.
        if (EventMessageStatusChanged != null) {
            EventMessageStatusChanged();
        }

        itsPicture.enabled  = true;
        _tmpTexts[0].enabled        = true;
        itsPicture.texture          = theMessage.itsTexture;

        // Big textures are fitted into an 80-unit box keeping their aspect ratio. Example: a
        // 200x100 texture becomes 80 wide and 80*100/200 = 40 high, raised by (80-40)/2 = 20 to
        // centre it vertically.
        if (theMessage.itsShowBigTexture) {
            itsPicture.color = Color.white;
            if (itsPicture.texture.width > itsPicture.texture.height) {
                itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 80);
                Single aScaledHeight = (80f * itsPicture.texture.height) / itsPicture.texture.width;
                Single aYOffset = (80 - aScaledHeight)/2;
                itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, aYOffset, aScaledHeight);
                itsPicture.GetComponent<LayoutElement>().preferredWidth = 80;
                itsPicture.GetComponent<LayoutElement>().preferredHeight= aScaledHeight;
            }
            else {
                // Portrait or square textures get a height of 80 and a width scaled by aspect
                // ratio; a 100x200 texture gets width 40.
                itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 80);
                Single aScaledWidth = (80f * itsPicture.texture.width) / itsPicture.texture.height;
                Single aXOffset = (80 - aScaledWidth)/2;
                itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, aXOffset, aScaledWidth);
                itsPicture.GetComponent<LayoutElement>().preferredWidth     = aScaledWidth;
                itsPicture.GetComponent<LayoutElement>().preferredHeight    = 80;
            }
        } else {
            // Small icons are tinted gray and drawn 40x40 at 22.5 from the left and bottom, which
            // centres them in the 85-unit panel height since 22.5 + 40 + 22.5 = 85.
            itsPicture.color = Color.gray;
            itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 22.5f, 40);
            itsPicture.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 22.5f, 40);
            itsPicture.GetComponent<LayoutElement>().preferredWidth = 40;
            itsPicture.GetComponent<LayoutElement>().preferredHeight = 40;
        }

        _tmpTexts[0].text           = theMessage.itsMessage;
        

        Hashtable aArg1;
        // Only plain messages chain OnComplete1 after sliding in; messages with actions, a
        // progress bar or a pin stay up until something calls OnComplete2 or OnComplete2WithWait.
        if(theMessage.itsEventYes == null && theMessage.itsEventNo == null && !theMessage.GetShowProgressBar() && !theMessage.itsPinMessage) {
            aArg1 = iTween.Hash(
                "from",                 itsAnimationStartPosition,
                "to",                   itsAnimationDistance,
                "time",                 itsDurationMessage,
                "onupdatetarget",       itsGameObject,"onupdate",                 "SetPositionY",
                "oncompletetarget",     itsGameObject,"oncomplete",               "OnComplete1",
                "easeType",             itsEaseType
            );
         
        } else {
            aArg1 = iTween.Hash(
                "from",                 itsAnimationStartPosition,
                "to",                   itsAnimationDistance,
                "time",                 itsDurationMessage,
                "onupdatetarget",       itsGameObject,"onupdate",                 "SetPositionY",
                "oncompletetarget",     itsGameObject,
                "easeType",             itsEaseType
            );
        }
        // Each eased value is passed to SetPositionY through the onupdate callback on this object.
        iTween.ValueTo(itsGameObject, aArg1);
    }

    /// <summary>
    /// Sets this control's bottom inset to theY while keeping its current height, so the tween
    /// moves it up and down.
    /// </summary>
    private void SetPositionY ( Single theY ) {
        GetRectTransform().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, theY, GetRectTransform().rect.size.y);
        
    }

    /// <summary>
    /// No-op update target, so the hold tween in OnComplete1 serves only as a timer.
    /// </summary>
    private void Wait ( Single theParameter ) {
        //This is meant to wait
    }

    /// <summary>
    /// Hold phase: a tween whose values are ignored runs for the current message's itsDurationStay
    /// seconds and then calls OnComplete2. It reads itsMessageCurrent, so it needs a shown message.
    /// </summary>
    private void OnComplete1 ( ) {
        Hashtable aArg1 = iTween.Hash(
            "from",                 itsAnimationDistance,
            "to",                   itsAnimationStartPosition,
            "time",                 itsMessageCurrent.itsDurationStay,
            "onupdatetarget",       itsGameObject,"onupdate",                 "Wait",
            "oncompletetarget",     itsGameObject,"oncomplete",               "OnComplete2",
            "easeType",             itsEaseType
        );
        iTween.ValueTo(itsGameObject, aArg1);
    }

    /// <summary>
    /// Slides from itsAnimationDistance back to itsAnimationStartPosition over itsDurationMessage,
    /// then OnComplete3 dequeues. The tween always starts from 85, whatever the current position.
    /// </summary>
    private void OnComplete2 ( ) {
        Hashtable aArg1 = iTween.Hash(
            "from",                 itsAnimationDistance,
            "to",                   itsAnimationStartPosition,
            "time",                 itsDurationMessage,
            "onupdatetarget",       itsGameObject,"onupdate",                 "SetPositionY",
            "oncompletetarget",     itsGameObject,"oncomplete",               "OnComplete3",
            "easeType",             itsEaseType
        );
        iTween.ValueTo(itsGameObject, aArg1);
    }

    /// <summary>
    /// The same slide-out after a 0.5-second pause; hide requests and finished progress bars use
    /// this path.
    /// </summary>
    private IEnumerator OnComplete2WithWait() {
        yield return new WaitForSeconds(0.5f);
            Hashtable aArg1 = iTween.Hash(
                "from",                 itsAnimationDistance,
                "to",                   itsAnimationStartPosition,
                "time",                 itsDurationMessage,
                "onupdatetarget",       itsGameObject,"onupdate",                 "SetPositionY",
                "oncompletetarget",     itsGameObject,"oncomplete",               "OnComplete3",
                "easeType",             itsEaseType
            );
            iTween.ValueTo(itsGameObject, aArg1);
        yield return null;
    }

    /// <summary>
    /// The head is removed even if it was never shown, so each call must correspond to exactly one
    /// shown message or a waiting one is lost. Its itsEventHideMessage runs before removal; the
    /// preemption flag and current message are only reset when a message was showing.
    /// </summary>
    private void OnComplete3 ( ) {
        itsPicture.enabled      = false;
        _tmpTexts[0].enabled            = false;

        if (EventMessageStatusChanged != null) {
            EventMessageStatusChanged();
        }

        if (itsMessageQueue.Count != 0) {
            TTGuiMessage aMessage = itsMessageQueue[0];

            if (aMessage.itsEventHideMessage != null) {
               aMessage.itsEventHideMessage(aMessage);
            }

            itsMessageQueue.RemoveAt(0);
        }

        if (itsMessageCurrent != null) {
            itsCompleteing = false;
            itsMessageCurrent = null;

            itsPanel.gameObject.SetActive(false);
            itsPanel2.gameObject.SetActive(false);

            if (EventMessageComplete != null) {
                EventMessageComplete();
            }
        }
    }

    /// <summary>
    /// Ends a pinned message with the delayed slide-out. The check reads the queue head, which may
    /// be a message that UpdateMethod has not shown yet.
    /// </summary>
    public void HideMessage() {
        // Don't hide the next message when there's no current one (why not?)
        if (itsMessageQueue.Count != 0) {
            TTGuiMessage aMessage = itsMessageQueue[0];
            // Prevent meaningless manual hides while a message isn't pinned (e.g. chapter compiling ends before a message is shown)
            if (aMessage != null && aMessage.itsPinMessage) {
                StartCoroutine(OnComplete2WithWait());
            }
        }
    }

    public void HideProgressBarMessage ( ) {
        // Don't hide the next message when there's no current one (why not?)
        if (itsMessageQueue.Count != 0) {
            TTGuiMessage aMessage = itsMessageQueue[0];
            if (aMessage != null && aMessage.GetShowProgressBar()) {
                // The flag is cleared before the slide-out starts so the 95 percent check in
                // UpdateMethod cannot start a second one for the same message.
                aMessage.SetShowProgressBar(false);
                // Hack: this forces a progress bar to run its full hide motion, but that's the only place that adjust the container size
                StartCoroutine(OnComplete2WithWait());
            }
        }
    }

    /// <summary>
    /// Acts only when theMessage is at the front; a message further back stays queued.
    /// </summary>
    public void HideParticularMessage(TTGuiMessage theMessage) {
        if (itsMessageQueue.Count > 0 && itsMessageQueue[0] == theMessage) {
            StartCoroutine(OnComplete2WithWait());
        }
    }

    /// <summary>
    /// Per-frame driver called from outside this class. It advances each message's smoothed
    /// progress, then, if anything is queued, reparents this control, recomputes the layout and
    /// shows the head when nothing is current; with an empty queue it only advances progress.
    /// </summary>
    public void UpdateMethod() {
        foreach (TTGuiMessage aMessage in itsMessageQueue) {
            aMessage.LerpProgress();
        }

        if (itsMessageQueue.Count != 0) {

            // Reparented to itsPanel every frame and then moved to itsPanel2 while controls are
            // locked, so the message follows whichever panel is visible; passing false keeps its
            // local layout values.
            itsGameObject.transform.SetParent(itsPanel.transform, false);

            RefreshVisibility();

            if (itsPanelLockControls.activeInHierarchy) {
                itsGameObject.transform.SetParent(itsPanel2.transform, false);
                itsPanel2.gameObject.SetActive(true);
            }

            TTGuiMessage aMessage = itsMessageQueue[0];

            if (itsMessageCurrent == null) {
                ShowMessage (aMessage);
            }

            if (aMessage.GetShowProgressBar()) {
                // Bar width is the panel width times progress: 1240 * 0.5 = 620 units.
                Single aProgressWidthLerped = itsProgressControlWidth * aMessage.GetProgress();
                itsProgressBar.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, aProgressWidthLerped);
                // Above 0.95 the transfer counts as done; clearing the flag first makes this
                // branch run once per message.
                if (aMessage.GetProgress() > .95f) {
                    aMessage.SetShowProgressBar(false);
                    // Hack: this forces a progress bar to run its full hide motion, but that's the only place that adjust the container size
                    StartCoroutine(OnComplete2WithWait());
                }
            }
         }
    }

    /// <summary>
    /// Because both delegates are set, the message shows both buttons and stays until one is
    /// tapped; Yes opens the buy menu.
    /// </summary>
    public void ShowTagtoolProMessage( String theMessage = "MSG_TagtoolProFeature" ) {
        TTGuiMessage aMessage       = new TTGuiMessage();
        aMessage.itsMessage         = theMessage;
        aMessage.itsEventYes        += HandleEventYes;
        aMessage.itsEventNo         += HandleEventNo;
        aMessage.itsTexture         = itsSpriteManager.GetSpriteMessage().texture;
        AddMessageStatic(aMessage);
    }

    private void HandleEventYes ( ) {
        itsMenuManager.OpenMenuBuy(true);
    }

    /// <summary>
    /// Empty, but assigning it is what makes the No button appear so the message can be dismissed.
    /// </summary>
    private void HandleEventNo ( ) {
    }

    public void Update() {
    }
}
