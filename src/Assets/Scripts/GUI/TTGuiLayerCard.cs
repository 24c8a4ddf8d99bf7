/*
 * A UI card that stands for one layer: it shows the layer's texture, keeps its layer id, and sits
 * at a vertical depth in the layer area. SetTargetDepth only records a goal, and UpdateMethod
 * slides the card's anchored y toward it, so the owner must call UpdateMethod every frame for the
 * move to happen. A tap selects the whole scene-graph tree that the layer belongs to, unless a
 * pointer is still down on one of the layer area's buttons or on the workspace selection. KGFAwake
 * must run before any of the size or depth setters, because it caches the RectTransform they all
 * use.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using UnityEngine.EventSystems;

public class TTGuiLayerCard : TTGuiButton
{
    private RectTransform itsTransform;
    public RawImage itsLine;
    public RawImage itsLine2;
    public RawImage itsBackground;
    
    /// <summary>
    /// Depth is the card's anchored y. The difference is the absolute gap, measured when a target
    /// is set, and it sets the speed of the animation.
    /// </summary>
    private float itsCurrentDepth;
    private float itsTargetDepth;
    private float itsDifferenceDepth;

    public Texture2D itsTexture;
    public Guid itsLayerID;

    private TTGuiLayerArea itsLayerArea;

    private TTGuiButton itsButtonOK;
    private TTGuiButton itsButtonDone;
    private TTGuiButton itsButtonNewLayer;
    private TTGuiWorkspaceSelection itsGuiWorkspaceSelection;
    private TTSceneGraph itsSceneGraph;
    private TTData itsData;

    protected override void KGFAwake()
    {
        base.KGFAwake();
        itsTransform = GetComponent<RectTransform>();
        // Any alpha of at least 0.01 activates the object, so a new card starts visible.
        SetAlpha(1f);
        itsData = KGFAccessor.GetObject<TTData>();
        itsGuiWorkspaceSelection = KGFAccessor.GetObject<TTGuiWorkspaceSelection>();
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsLayerArea = KGFAccessor.GetObject<TTGuiLayerArea>();
        itsButtonOK = itsLayerArea.itsButtonOK;
        itsButtonDone = itsLayerArea.itsButtonDone;
        itsButtonNewLayer = itsLayerArea.itsButtonNewLayer;
        // The layer area and its swipe mode switcher go into the inherited
        // itsPropagateEventsToOthers list.
        itsPropagateEventsToOthers.Add(itsLayerArea);
        itsPropagateEventsToOthers.Add(itsLayerArea.GetComponent<TTGuiSwipeModeSwitcher>());
    }

    public void SetIsViewport()
    {

    }

    public void SetScale(float width)
    {
        // Height is scaled by the same factor as width, so the aspect ratio is kept. Example: size
        // (100,150) with width 200 gives height 300, and the shader gets 200/300. The current
        // width must not be zero.
        float height = itsTransform.sizeDelta.y * (width / itsTransform.sizeDelta.x);
        itsTransform.sizeDelta = new Vector2(width, height);
        itsBackground.material.SetFloat("_CardAspectRatio", width / height);
    }

    public void SetTexture(Texture2D 	theTexture)
    {
        itsTexture = theTexture;
        itsBackground.texture = theTexture;
    }

    public Texture2D GetTexture()
    {
        return itsTexture;
    }

    public void SetLayerID(Guid theLayerID)
    {
        itsLayerID = theLayerID;
    }

    public Guid GetLayerID()
    {
        return itsLayerID;
    }

    public void SetLineColor(Color theColor)
    {
        itsLine.color = theColor;
        itsLine2.color = theColor;
    }

    public void SetBackgroundMaterial(Material theMaterial)
    {
        itsBackground.material = theMaterial;
        // The texture is reassigned after the material swap so the stored texture stays on the
        // background, and the aspect ratio is sent again to the new material.
        itsBackground.texture = itsTexture;
        itsBackground.material.SetFloat("_CardAspectRatio", itsTransform.sizeDelta.x / itsTransform.sizeDelta.y);
    }

	public void SetIsGroup(bool theIsGroup)
    {
	    Vector3 aVector = itsLine.transform.localScale;
	    if (theIsGroup)
        {
		    // The second line is shown only for groups.
		    itsLine2.gameObject.SetActive(true);
	    }
        else
        {
		    itsLine2.gameObject.SetActive(false);
	    }
    }

    public void SetAlpha(float theAlpha)
    {
	    // This is a plain on/off threshold: values at or above 0.01 show the card fully and no
	    // fade is applied.
	    if (theAlpha < 0.01f)
        {
		    gameObject.SetActive(false);
            return;
	    } 
	    gameObject.SetActive(true);
    }

    public void SetTargetDepth(float theDepth)
    {
	    itsTargetDepth = theDepth;
	    // The gap is fixed here, so UpdateMethod's step is proportional to the whole distance and
	    // any move takes about a quarter second. Example: current 0 and target 100 give a gap of
	    // 100.
	    itsDifferenceDepth = Mathf.Abs(itsCurrentDepth - itsTargetDepth);
    }

    public void SetCurrentDepth(float theDepth)
    {
	    // This jumps straight to the depth, and the zero difference keeps UpdateMethod from moving
	    // the card.
	    itsTargetDepth = theDepth;
	    itsCurrentDepth = theDepth;
	    itsDifferenceDepth = 0.0f;
	    SetDepth(itsCurrentDepth);
    }

    private void SetDepth (float theDepth)
    {
	    Vector2 aPosition = itsTransform.anchoredPosition;
	    aPosition.y = theDepth;
	    itsTransform.anchoredPosition = aPosition;
    }

    public void SetPosition (Vector2 thePosition)
    {
        itsTransform.anchoredPosition = thePosition;
    }

    public void UpdateMethod()
    {
	    // Unity calls Update, not this method. Example step: a gap of 100 and deltaTime 0.02 give
	    // 8 units per frame, and MoveTowards clamps at the target so it never overshoots.
	    if (itsDifferenceDepth != 0.0) 
        {
		    float aDifference = itsDifferenceDepth * Time.deltaTime * 4.0f;
		    itsCurrentDepth = Mathf.MoveTowards (itsCurrentDepth, itsTargetDepth, aDifference);
		    SetDepth(itsCurrentDepth);
	    }
    }

    public void Bounce()
    {
        // iTween punches the scale by 15 on x and y over 0.8 seconds.
        Hashtable aParams = iTween.Hash("amount", new Vector3(15f, 15f, 1f), "time", .8f);
        iTween.PunchScale(gameObject, aParams);
    }

    public override void OnTap(PointerEventData theData)
    {
        base.OnTap(theData);
        
        // When a pointer is still on the OK, Done or New Layer button, or on the workspace
        // selection, the tap belongs to them and the selection stays unchanged.
        if (itsButtonOK.GetPointerCount() != 0f)
            return;
        if (itsButtonDone.GetPointerCount() != 0f)
            return;
        if (itsButtonNewLayer.GetPointerCount() != 0f)
            return;
        if (itsGuiWorkspaceSelection.GetPointerCount() != 0)
            return;

        // Selection always targets the root of the layer's tree, so tapping any member of a group
        // selects the whole group.
        TTSceneGraphNode aSceneGraphNode = itsSceneGraph.GetSceneGraphNode(itsLayerID);
        TTSceneGraphNode aRootNode = itsSceneGraph.GetRootNode(aSceneGraphNode);
        
        // Outside select mode the selection is replaced by this tree. In select mode this tree is
        // toggled within the existing selection.
        if (!itsData.GetSelectActive())
        {
            itsSceneGraph.DeselectNodesSelected();

            itsSceneGraph.SetTreeSelected(aRootNode, true);
        }
        else
        {
            bool aIsNodeSelected = itsSceneGraph.GetSceneGraphNodesSelected().Contains(aRootNode);
            itsSceneGraph.SetTreeSelected(aRootNode, !aIsNodeSelected);
        }

        itsLayerArea.itsLockTap = true;
    }
}
