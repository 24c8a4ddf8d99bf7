/*
 * Builds a vertical stack of favourite controls for the favourite nodes found beneath the selected
 * scene graph root nodes, and fills the rest of eight places with empty animation slots. Each
 * scene graph selection change destroys and recreates everything through UpdateButtons.
 * UpdateButtons walks each selected root's subtree, lays out controls and then slots from the
 * bottom edge with a running inset, and finally sizes this control to that inset. Other events
 * only update existing controls: favourite selection changes refresh their graphics, finished
 * snapshots replace a title image, and the eNone recording status hides blink indicators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class TTGuiFavouriteList : TTGuiControl
{
    public int itsSpacing = 10;
    /// <summary>
    /// Running bottom inset for the next control or slot; reset to 0 at each rebuild.
    /// </summary>
    private float itsInset = 0;
    /// <summary>
    /// Keyed by the favourite node's ID, which lets HandleEventSnapshotFinished find a control by
    /// ID.
    /// </summary>
    private Dictionary<Guid, TTGuiFavouriteControl> itsFavouriteControls = new Dictionary<Guid, TTGuiFavouriteControl>();
    private TTSnapshotManager itsSnapshotManager = null;
    public TTGuiFavouriteControl itsFavouriteControlTemplate = null;
    public GameObject itsSlotTemplate = null;
    private TTDataStore itsDataStore = null;
    private TTSceneGraph itsSceneGraph = null;
    private List<GameObject> itsSlots = new List<GameObject>();
    private TTData itsData = null;
    public TTGuiButton itsButtonSelect = null;

    // Use this for initialization
    public void Start ()
    {
        // Start must have run before the first selection change, since UpdateButtons relies on the
        // references set here.
        itsSnapshotManager = KGFAccessor.GetObject<TTSnapshotManager>();
        itsSnapshotManager.EventSnapshotFinished += HandleEventSnapshotFinished;

        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
        itsSceneGraph.EventSelectionChanged += HandleEventSelectionChanged;
        itsSceneGraph.EventFavouriteSelectionChanged += HandleEventFavouriteSelectionChanged;
        itsData = KGFAccessor.GetObject<TTData>();
        itsData.EventRecordingAnimationStatusChanged += HandleEventRecordingAnimationStatusChanged;
    }


    public Dictionary<Guid,TTGuiFavouriteControl> GetControls()
    {
        return itsFavouriteControls;
    }


    /// <summary>
    /// Destroys all controls and slots and empties both collections; the inset is left for the
    /// caller to reset.
    /// </summary>
    private void ClearFavouriteControls()
    {
        foreach(TTGuiFavouriteControl theFavouriteControl in itsFavouriteControls.Values)
        {
            Destroy(theFavouriteControl.gameObject);
        }
        itsFavouriteControls.Clear();

        foreach(GameObject theSlot in itsSlots)
        {
            Destroy(theSlot);
        }
        itsSlots.Clear();
    }

    
    /// <summary>
    /// Rebuilds the whole list from the current scene graph selection.
    /// </summary>
    private void UpdateButtons()
    {
        //Happens at App starts when loading favourites.
        if(itsDataStore == null)
        {
            return;
        }

        // Old controls are unregistered from the select button before they are destroyed, and the
        // new ones are registered after creation below.
        foreach (TTGuiFavouriteControl theControl in itsFavouriteControls.Values)
        {
            itsButtonSelect.RemoveButtonNotToLock(theControl.GetButton());
        }
        ClearFavouriteControls();

        List<TTSceneGraphNode> theRootNodes = itsSceneGraph.GetSceneGraphRootNodesSelected();

        itsInset = 0;

        foreach(TTSceneGraphNode theNode in theRootNodes)
        {
            List<TTSceneGraphNode> theFavouriteNodes = new List<TTSceneGraphNode>();
            GetFavouritesInTree(theNode, theFavouriteNodes);

            // The root itself is never listed, even when it is a favourite; only favourites deeper
            // in its tree are shown.
            if(theFavouriteNodes.Contains(theNode))
            {
                theFavouriteNodes.Remove(theNode);
            }

            foreach (TTSceneGraphNode theFavouriteNode in theFavouriteNodes)
            {
                CreateFavouriteNode(theFavouriteNode);
            }
        }

        foreach (TTGuiFavouriteControl theControl in itsFavouriteControls.Values)
        {
            itsButtonSelect.AddControlNotToLock(theControl.GetButton());
        }

        // Fills up to eight places: for example, 3 favourites give 5 slots, while 8 or more give
        // none because the loop does not run for zero or negative counts.
        int theAmountOfSlots = 8 - itsFavouriteControls.Count;
        for (int i = 0; i < theAmountOfSlots; i++)
        {
            CreateAnimationSlot();
        }
        // Applies the current recording status to the new slots and controls.
        HandleEventRecordingAnimationStatusChanged();

        // Sizes this control to the total stacked height, including the spacing after the last
        // element.
        itsRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, itsInset);
    }


    /// <summary>
    /// Collects favourites depth first, each node before its children; a null node adds nothing.
    /// </summary>
    private void GetFavouritesInTree(TTSceneGraphNode theNode, List<TTSceneGraphNode> theFavouriteNodeList)
    {
        TTSceneGraphNode theNodeToHandle = theNode;

        if(theNodeToHandle != null)
        {
            if(theNodeToHandle.GetIsFavourite())
            {
                theFavouriteNodeList.Add(theNodeToHandle);
            }

            if(theNodeToHandle.GetChildNodes().Count != 0)
            {
                foreach(TTSceneGraphNode theChildNode in theNodeToHandle.GetChildNodes())
                {
                    GetFavouritesInTree(theChildNode, theFavouriteNodeList);
                }
                    
            }
        }
    }


    /// <summary>
    /// Creates one control, stacks it at the current inset against the left edge, and advances the
    /// inset by its height plus itsSpacing.
    /// </summary>
    private void CreateFavouriteNode(TTSceneGraphNode theFavouriteNode)
    {
        int theNumber = 0;
        TTGuiFavouriteControl theFavouriteControl = GameObject.Instantiate(itsFavouriteControlTemplate);
        theFavouriteControl.StartInternal();
        theFavouriteControl.gameObject.SetActive(true);
        theFavouriteControl.transform.SetParent(this.transform);
        theFavouriteControl.transform.localPosition = Vector2.zero;

        RectTransform theRectTransform = theFavouriteControl.GetRectTransform();
        theRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, itsInset, theRectTransform.rect.height);
        theRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, theRectTransform.rect.width);

        itsInset += theRectTransform.rect.height + itsSpacing;

        // Left-handed mode mirrors the control horizontally.
        if (TTGlobals.GetSettingLeftHanded())
        {
            theFavouriteControl.transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            theFavouriteControl.transform.localScale = new Vector3(1, 1, 1);
        }
        KGFUtility.SetLPZ(theFavouriteControl.transform, 0);

        // Uses the colour snapshot here; a later finished snapshot replaces it with the grayscale
        // one.
        Texture2D theSmallSnapshot = itsSnapshotManager.GetSnapshotColorsReal(theFavouriteNode.GetID());

        theNumber++;
        theFavouriteControl.Init(theSmallSnapshot, theFavouriteNode, "favourite" + theNumber);
        itsFavouriteControls.Add(theFavouriteNode.GetID(), theFavouriteControl);
    }


    /// <summary>
    /// Uses the same bottom-up stacking as favourite controls, with the slot template's own height.
    /// </summary>
    private void CreateAnimationSlot()
    {
        GameObject theSlot = GameObject.Instantiate(itsSlotTemplate);
        theSlot.SetActive(true);
        theSlot.transform.SetParent(this.transform);
        theSlot.transform.localPosition = Vector2.zero;


        RectTransform theRectTransform = theSlot.GetComponent<RectTransform>();

        theRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, itsInset, theRectTransform.rect.height);
        itsInset += theRectTransform.rect.height + itsSpacing;

        theSlot.transform.localScale = Vector3.one;


        KGFUtility.SetLPZ(theSlot.transform, 0);

        itsSlots.Add(theSlot);
    }


    private void HandleEventSelectionChanged(int theCount)
    {
        UpdateButtons();
    }


    private void HandleEventFavouriteSelectionChanged()
    {
        foreach (TTGuiFavouriteControl theControl in itsFavouriteControls.Values)
        {
            theControl.UpdateGraphicsRepresentation();
        }
    }
    
    
    private void HandleEventSnapshotFinished(Texture2D theSnapshotColorsReal, Texture2D theSnapshotColorsGrayscale, Guid theNodeID)
    {
        // The snapshot's node is mapped to its animations node, and that ID is looked up among the
        // controls; snapshots with no matching control are ignored.
        Guid theAnimationNodeId = itsSceneGraph.GetSceneGraphNode(theNodeID).GetNodeAnimations().GetID();
        if(itsFavouriteControls.ContainsKey(theAnimationNodeId))
        {
            itsFavouriteControls[theAnimationNodeId].SetTitleImage(theSnapshotColorsGrayscale);
        }
    }


    private int CalculateNumberOfSlots()
    {
        int theMaxAmountofNodes = itsSceneGraph.GetSceneGraphRootNodesSelected().Count;
        foreach(var theNode in itsSceneGraph.GetSceneGraphRootNodesSelected())
        {
            if(theNode is TTSceneGraphEmpty)
            {
                theMaxAmountofNodes -= 1;
            }
            if(theNode.GetNodeAnimations().GetAnimations().Count != 0)
            {
                theMaxAmountofNodes -= 1;
            }
        }

        return theMaxAmountofNodes;
    }


    /// <summary>
    /// Only the eNone status acts, hiding the blink indicator in every slot and control; the true
    /// argument lets GetComponentInChildren find inactive indicators.
    /// </summary>
    private void HandleEventRecordingAnimationStatusChanged()
    {
        if (itsData.GetRecordingAnimationStatus() == TTData.eRecordingAnimationStatus.eNone)
        {
            for (int i = 0; i < itsSlots.Count; i++)
            {
                itsSlots[i].GetComponentInChildren<TTGuiBlink>(true).gameObject.SetActive(false);
            }

            foreach (TTGuiFavouriteControl theFavouriteControl in itsFavouriteControls.Values)
            {
                theFavouriteControl.GetComponentInChildren<TTGuiBlink>(true).gameObject.SetActive(false);
            }
        }
    }
}
