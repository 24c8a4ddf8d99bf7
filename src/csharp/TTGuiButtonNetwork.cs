using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A network status button that tints its icon by the current network role. It subscribes to
/// TTNetwork in StartInternal. On each network type change it stores white for none, the user
/// colour for host and the others colour for any other type, then repaints. UpdateAppearance uses
/// the base button's state order without a toggled case, and it multiplies only the icon colour by
/// the status while button and content colours stay as the style sets them.
/// </summary>
public class TTGuiButtonNetwork : TTGuiButton {

    private TTNetwork itsNetwork;

    private Color itsColorNetworkNone = Color.white;
    private Color itsColorNetworkHost = TTSceneGraphColorManager.HexToColorDecimal(TTSceneGraphColorManager.itsColorUser);
    private Color itsColorNetworkClient = TTSceneGraphColorManager.HexToColorDecimal(TTSceneGraphColorManager.itsColorOthers);
    private Color itsColorNetworkStatus;

    public override void StartInternal() {
        base.StartInternal();

        itsNetwork = KGFAccessor.GetObject<TTNetwork>();
        itsNetwork.EventChangedNetworkType += HandleEventChangedNetworkType;

        itsColorNetworkStatus = itsColorNetworkNone;
        UpdateAppearance();
    }

    private void HandleEventChangedNetworkType(TTNetwork.eNetworkType theNetworkType) {
        if (theNetworkType == TTNetwork.eNetworkType.eNone) {
            itsColorNetworkStatus = Color.white;
        }
        else if (theNetworkType == TTNetwork.eNetworkType.eHost) {
            itsColorNetworkStatus = itsColorNetworkHost;
        }
        else {
            // Any type other than none or host uses the others colour.
            itsColorNetworkStatus = itsColorNetworkClient;
        }
        UpdateAppearance();
    }

    protected override void UpdateAppearance() {

        if (!gameObject.activeInHierarchy) {
            return;
        }

        if (itsControlStyle != null) {
            if (!GetInteractable() || itsLockControl) {
                SetColor(itsControlStyle.itsColorButtonDisabled);
                // Colours multiply per channel, so a white status leaves the style colour
                // unchanged; a white icon colour times the host colour gives the host colour.
                SetIconColor(itsControlStyle.itsColorIconDisabled * itsColorNetworkStatus);
                SetContentColor(itsControlStyle.itsColorIconDisabled);
            } else if (itsIsPressed) {
                SetColor(itsControlStyle.itsColorButtonPressed);
                SetIconColor(itsControlStyle.itsColorIconPressed * itsColorNetworkStatus);
                SetContentColor(itsControlStyle.itsColorIconPressed);
            } else if (itsIsHovered) {
                SetColor(itsControlStyle.itsColorButtonHover);
                SetIconColor(itsControlStyle.itsColorIconHover * itsColorNetworkStatus);
                SetContentColor(itsControlStyle.itsColorIconHover);
            }
            else {
                SetColor(itsControlStyle.itsColorButtonNormal);
                SetIconColor(itsControlStyle.itsColorIconNormal * itsColorNetworkStatus);
                SetContentColor(itsControlStyle.itsColorIconNormal);
            }
        }
    }


}
