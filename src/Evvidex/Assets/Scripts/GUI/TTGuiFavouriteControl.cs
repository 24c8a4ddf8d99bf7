/*
 * Shows one favourite node as a button with a title image and one dot per animation of the node.
 * Dots, the selection image and the toggle state are coloured by whether the scene graph has that
 * favourite selected. StartInternal must run before Init, which reaches the scene graph through
 * UpdateGraphicsRepresentation. Taps write the selection to the scene graph and call its
 * FavouriteSelectionChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TTGuiFavouriteControl : TTGuiControl
{
    public VerticalLayoutGroup itsSubAnimationsLayoutGroup = null;
    public Image itsSubAnimationDot = null;
    public Image itsBackgroundImage = null;
    public RawImage itsIconImage = null;
    public Image itsImageSelection = null;
    public Sprite itsSpriteLonely = null;

    /// <summary>
    /// Dots cloned from itsSubAnimationDot, one per animation, recoloured on every graphics update.
    /// </summary>
    private List<Image> itsSubAnimations = new List<Image>();
    private TTSceneGraphNode itsFavouriteNode = null;
    private TTSceneGraph itsSceneGraph = null;
    public TTGuiButtonLongEvent itsButton = null;
    private TTData itsData = null;

    public TTGuiButton GetButton() { return itsButton; }


    public override void StartInternal()
    {
        base.StartInternal();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsData = KGFAccessor.GetObject<TTData>();
        itsButton.SetImageTexture(itsSpriteLonely);
    }


    public void Init(Texture2D theTitleImage, TTSceneGraphNode theFavoriteNode, string theName)
    {
        itsFavouriteNode = theFavoriteNode;

        SetTitleImage(theTitleImage);

        TTSceneGraphAnimations theAnimationsNode = theFavoriteNode.GetNodeAnimations();
        
        //Getting Parent of SubAnimations.
        Transform theParent = itsSubAnimationDot.transform.parent;

        foreach (TTSceneGraphAnimation theAnimation in theAnimationsNode.GetAnimations())
        {
            Image theImage = GameObject.Instantiate(itsSubAnimationDot);

            theImage.gameObject.SetActive(true);

            theImage.transform.SetParent(theParent);
            theImage.transform.localPosition = Vector2.zero;
            theImage.transform.localScale = Vector2.one;
            // Each dot moves to first sibling, so the dots come before the template and in reverse
            // animation order.
            theImage.transform.SetAsFirstSibling();

            itsSubAnimations.Add(theImage);
        }

        UpdateGraphicsRepresentation();
    }


    public void SetTitleImage(Texture2D theTitleImage)
    {
        itsIconImage.texture = theTitleImage;
    }


    public void HandleEventButtonTap(object theObject, PointerEventData theData)
    {
        // Read before clearing, so a tap toggles relative to the previous state; outside select
        // mode all other favourites are cleared first, leaving at most this one selected.
        bool theSelected = itsSceneGraph.GetIsFavouriteSelected(itsFavouriteNode);


        if (!itsData.GetSelectActive())
        {
            itsSceneGraph.ClearFavouritesSelected();
        }
        Select(!theSelected);
    }


    /// <summary>
    /// Calls FavouriteSelectionChanged after writing, so listeners see the new state.
    /// </summary>
    public void Select(bool theSelect)
    {
        itsSceneGraph.SetFavouriteSelected(itsFavouriteNode, theSelect);
        itsSceneGraph.FavouriteSelectionChanged();
    }


    /// <summary>
    /// Selected favourites use the selected colour and others the available colour, for the dots
    /// and the selection image alike; the button's toggle follows the same state.
    /// </summary>
    public void UpdateGraphicsRepresentation()
    {
        bool theFavouriteSelected = itsSceneGraph.GetIsFavouriteSelected(itsFavouriteNode);
        foreach (var theImage in itsSubAnimations)
        {
            if(theFavouriteSelected == true)
            {
                theImage.color = TTSceneGraphColorManager.itsColorSelectedFavourite;
            }
            else
            {
                theImage.color = TTSceneGraphColorManager.itsColorAvailable;
            }
        }

        if (theFavouriteSelected == true)
        {
            itsImageSelection.color = TTSceneGraphColorManager.itsColorSelectedFavourite;
        }
        else
        {
            itsImageSelection.color = TTSceneGraphColorManager.itsColorAvailable;
        }
        itsButton.SetToggled(theFavouriteSelected);
    }
}
