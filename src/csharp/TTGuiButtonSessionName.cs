/*
 * Sets the button text to the translated "My name is " plus the network name, wrapped in the user
 * colour. It listens for name changes from TTNetwork after StartInternal and refreshes on enable
 * once the network is known.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

public class TTGuiButtonSessionName : TTGuiButton {

    private TTNetwork itsNetwork;

    public override void StartInternal() {
        base.StartInternal();

        itsNetwork = KGFAccessor.GetObject<TTNetwork>();
        itsNetwork.EventNetworkNameChanged += HandleNetworkIDChanged;
    }

    private void HandleNetworkIDChanged() {
        if (itsNetwork != null) {
            var aMyNameIs = KGF.GetText.GetTranslation("My name is ");
            var aX = aMyNameIs + "<color=#" + TTSceneGraphColorManager.itsColorUser + "> " + itsNetwork.GetNetworkName() + " </color>";
            SetText(aX);
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        // Skipped until StartInternal has fetched the network, such as on the first enable.
        if (itsNetwork != null) {
            HandleNetworkIDChanged();
        }
    }
}
