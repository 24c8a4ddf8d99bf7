/*
 * Builds the region picker. StartInternal sizes the container at 125 units per entry of
 * PhotonManager.itsRegions and clones one region button per entry, giving each the converted
 * region value and the region key for text and localization. Tapping a region stores it with
 * TTGlobals.SetRegion and returns to the network menu. A change of the Region setting, and every
 * OnEnable, toggles on only the button whose text equals the current region's string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.Localization.Components;

public class TTGuiMenuNetworkRegion : TTGuiControl
{
    private TTGuiMenuManager itsPanelTop = null;

    public TTGuiButton itsButtonBack;
    public TTGuiRegionButton itsButtonRegionTemplate;
    public List<TTGuiButton> itsButtons;
    public RectTransform itsContainer;
    public TTGuiScrollViewRegions itsScrollviewRegions;
    public PhotonManager itsPhotonManager;

    public override void StartInternal()
    {
        base.StartInternal();

        itsPanelTop = (TTGuiMenuManager)KGFAccessor.GetObject<TTGuiMenuManager>();
        itsButtonBack.EventReleased += HandleButtonBackReleased;
        // For example, 8 regions give a container height of 1000.
        float height = itsPhotonManager.itsRegions.Count * 125;
        itsContainer.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0f, height);

        foreach (KeyValuePair<string, string> aRegion in itsPhotonManager.itsRegions)
        {
            TTGuiRegionButton newButton = GameObject.Instantiate(itsButtonRegionTemplate);
            newButton.StartInternal();
            newButton.GetRectTransform().SetParent(itsContainer, false);
            newButton.GetRectTransform().localPosition = Vector3.zero;
            newButton.GetRectTransform().localScale = Vector3.one;
            newButton.GetRectTransform().localRotation = Quaternion.identity;
            // Every clone moves to the front, and the back button is moved last so it ends up
            // before all of them; the template is hidden once cloning is done.
            newButton.GetRectTransform().SetAsFirstSibling();
            newButton.EventTap += HandleButtonRegionReleased;
            newButton.itsRegion = itsPhotonManager.ConvertRegionFromString(aRegion.Key);
            newButton.SetText(aRegion.Key);
            itsButtons.Add(newButton);
            itsScrollviewRegions.AddButton(newButton);
            newButton.SetLocalizationKey(aRegion.Key);
        }
        itsButtonBack.GetRectTransform().SetAsFirstSibling();
        itsButtonRegionTemplate.gameObject.SetActive(false);
    }

    private void HandleButtonBackReleased(TTGuiButton theButton, PointerEventData theData)
    {
        itsPanelTop.OpenMenuNetwork(true);
    }

    /// <summary>
    /// The sender is cast to TTGuiRegionButton because only the region clones subscribe this
    /// handler.
    /// </summary>
    private void HandleButtonRegionReleased(System.Object theButton, PointerEventData theData)
    {
        TTGlobals.SetRegion((theButton as TTGuiRegionButton).itsRegion);
        itsPanelTop.OpenMenuNetwork(true);
    }

    protected override void HandleEventSettingsChange(object arg1, TTSetting theSetting)
    {
        base.HandleEventSettingsChange(arg1, theSetting);

        if (theSetting == TTSetting.Region)
        {
            // The stored region is converted back to its string form so it can be compared with
            // each button's text.
            String theRegion = itsPhotonManager.ConvertRegionFromType(TTGlobals.GetRegion());
            foreach (TTGuiButton aButton in itsButtons)
            {
                if (aButton.GetText().Equals(theRegion))
                {
                    aButton.SetToggled(true);
                }
                else
                {
                    aButton.SetToggled(false);
                }
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Runs the Region branch directly, so the toggles match the stored region every time the
        // picker opens.
        HandleEventSettingsChange(null, TTSetting.Region);
    }
}
