/*
 * Represents one node of a 2D scene hierarchy that owns a Unity GameObject, and keeps parent and
 * child links, depth order, alpha, animation speed and flip state in step across the tree.
 * Reparenting goes through SetParent or SetIsRootNode. Both move the node between child lists,
 * re-sort those lists by depth, reattach the Transform and push inherited alpha and animation
 * speed down to descendants. Position, rotation and scale setters write to the Transform directly,
 * and donut movement can wrap the bounds center across the universe edges. The AddTween methods
 * queue LeanTween moves that play one after another. Node IDs are tracked in a list shared by
 * every node, so duplicates can be reported, and the destroy methods remove the GameObject, the
 * stored commands and that ID entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphNode
{
    /// <summary>
    /// Values computed by GetInteractionState from the scene graph's selection, lock and active
    /// lists and the recording status.
    /// </summary>
    public enum InteractionState
    {
        Available,
        Selected,
        SelectedFavourite,
        SelectedRecording,
        Active,
        Locked,
        LockedActive
    }

    protected TTData itsData;
    protected TTDataStore itsDataStore;
    protected TTUniverse itsUniverse;
    private float itsUniverseHalfWidth;
    private float itsUniverseHalfHeight;

    protected bool itsUseDonutMovement;
    /// <summary>
    /// Shared by all instances: each constructed node adds its ID unless it is already present, and
    /// Destroy or DestroyTree removes it again.
    /// </summary>
    private static List<Guid> itsListOfAlreadyUsedGuids = new List<Guid>();
    /// <summary>
    /// Invoked with false after SetParent and with true after SetIsRootNode, so listeners can track
    /// whether the node is a root.
    /// </summary>
    public Action<TTSceneGraphNode, bool> EventChangeRootStatus;
    public Action<Guid> EventDestroy;
    private Guid itsID;
    private bool itsIsFavourite;
    private TTSceneGraphNode itsParentNode;
    private List<TTSceneGraphNode> itsChildNodes = new List<TTSceneGraphNode>();
    private TTSceneGraphAnimations itsNodeAnimations;
    private TTSceneGraphRecording itsNodeRecording;
    protected TTSceneGraph itsSceneGraph;

    private GameObject itsGameObject;
    private Transform itsTransform;

    private Transform itsTransformBoundingBoxCenter;

    protected bool itsForceAlphaToOne;

    /// <summary>
    /// Own speed factor; the effective speed is this times itsAnimationSpeedTotalParent, as
    /// GetAnimationSpeedTotal computes.
    /// </summary>
    private float itsAnimationSpeedLocal = 1.0f;
    private float itsAnimationSpeedTotalParent = 1.0f;
    protected float itsDepth;
    protected bool itsIsImportantForDepth = false;
    protected bool itsIsImportantForNodeSync = false;
    protected float itsAlphaLocal = 1.0f;
    /// <summary>
    /// Effective alpha of the parent chain. itsAlphaGlobal is kept equal to itsAlphaLocal times
    /// this value by both alpha setters.
    /// </summary>
    private float itsAlphaGlobalOfParent = 1.0f;
    private float itsAlphaGlobal = 1.0f;
    protected bool itsIsFlippedLocal = false;

    /// <summary>
    /// Length in seconds of each queued LeanTween step; a queue of n entries takes about n times
    /// 0.04 seconds to play out.
    /// </summary>
    private float itsTweenDuration = 0.04f;
    private List<Vector3> itsTweenPositions = new List<Vector3>();
    private List<Vector3> itsTweenScales = new List<Vector3>();
    private List<Vector3> itsTweenRotations = new List<Vector3>();
    private bool isTweeningPosition = false;
    private bool isTweeningScale = false;
    private bool isTweeningRotation = false;
    /// <summary>
    /// LeanTween id of the running position tween, kept so ClearTweeningPositions can cancel it;
    /// stays -1 until the first position tween starts.
    /// </summary>
    private int itsTweenPositionId = -1;

    private TTNetworkClient itsNetworkClient;

    private float itsDepthWorld;
    /// <summary>
    /// Scratch vectors reused by setters so that no new Vector3 is built on each call; their
    /// contents are overwritten every time.
    /// </summary>
    protected Vector3 itsPositionCache = Vector3.zero;
    private Vector3 itsScaleCache = Vector3.one;
    private Vector3 aVectorCache;

    public TTSceneGraphNode(Guid theNodeID, bool theIsFavourite, string theName, bool theUseDonutMovement, TTSceneGraph theSceneGraph, TTUniverse theUniverse)
    {
        itsID = theNodeID;
        // A duplicate ID is reported to the log and through a GUI message, but construction still
        // continues and the ID is not added to the list a second time.
        if (itsListOfAlreadyUsedGuids.Contains(theNodeID))
        {
            TTGuiMessage aMessage = new TTGuiMessage();
            KGFDebug.LogError("NODE with ID:" + theNodeID + " already exists!! This will create corrupt deckitems!!!.");
            aMessage.itsMessage = "MSG_NodeWithIDExists";
            aMessage.itsEventYes += HandleEventYes;

            TTGuiMessageSystem.AddDynamicMessageStatic(aMessage, theNodeID.ToString());
        }
        else
            itsListOfAlreadyUsedGuids.Add(theNodeID);
        itsIsFavourite = theIsFavourite;
        // The GameObject name is the given name plus an underscore and the first five characters
        // of the Guid string, e.g. "Star_" followed by those characters.
        string rName = theName + "_" + itsID.ToString().Substring(0, 5);
        itsTransform = new GameObject(rName).transform;
        itsGameObject = itsTransform.gameObject;
        TTSceneGraphNodeComponent aSceneGraphNodeComp = itsTransform.gameObject.AddComponent<TTSceneGraphNodeComponent>();
        aSceneGraphNodeComp.SetID(itsID);

        itsData = KGFAccessor.GetObject<TTData>();
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();

        itsUniverse = theUniverse;
        // Half the world size bounds the wrap-around range that RestrictObjectPosition uses on
        // each axis.
        itsUniverseHalfWidth = itsUniverse.WorldSize.x / 2;
        itsUniverseHalfHeight = itsUniverse.WorldSize.y / 2;
        itsUseDonutMovement = theUseDonutMovement;
        itsSceneGraph = theSceneGraph;
        itsNetworkClient = KGFAccessor.GetObject<TTNetworkClient>();
    }

    private void HandleEventYes()
    {
        Debug.Log("User read message");
    }

    /// <summary>
    /// Checks are applied in order of precedence: recording with this node active gives
    /// SelectedRecording; otherwise an unselected node is Available, LockedActive or Locked; a
    /// selected node starts at Selected, becomes SelectedFavourite when it is a favourite and
    /// either favourite-selected or a root, and is finally overridden to Active when it is in the
    /// active list.
    /// </summary>
    public InteractionState GetInteractionState()
    {
        InteractionState aInteractionState = InteractionState.Available;
        bool aIsSelected = itsSceneGraph.GetSceneGraphNodesSelected().Contains(this);
        bool anIsNotLocked = !itsSceneGraph.GetNodeIsLocked(this);
        bool anIsLockedActive = itsSceneGraph.GetNodeIsLockedActive(this);
        if (itsData.GetRecordingAnimationStatus() != TTData.eRecordingAnimationStatus.eNone &&
            itsSceneGraph.GetSceneGraphNodesActive().Contains(this))
        {
            aInteractionState = InteractionState.SelectedRecording;
        }
        else if (!aIsSelected)
        {
            if (anIsNotLocked)
            {
                aInteractionState = InteractionState.Available;
            }
            else if (anIsLockedActive)
            {
                aInteractionState = InteractionState.LockedActive;
            }
            else
            {
                aInteractionState = InteractionState.Locked;
            }
        }
        else //We are selected
        {
            aInteractionState = InteractionState.Selected;
            if (GetIsFavourite())
            {
                if (itsSceneGraph.GetIsFavouriteSelected(this) ||
                    GetIsRootNode())
                {
                    aInteractionState = InteractionState.SelectedFavourite;
                }
            }
            // If node is in the active list then it is active, regardless whether the node or its parent is selected (greyed out)
            if (itsSceneGraph.GetSceneGraphNodesActive().Contains(this))
            {
                aInteractionState = InteractionState.Active;
            }
        }
        return aInteractionState;
    }

    public virtual float GetThickness()
    {
        return TTDataStoreNodeDepthManager.itsLineThickness;
    }

    public bool GetIsImportantForDepth()
    {
        return itsIsImportantForDepth;
    }

    public bool GetIsImportantForNodeSync()
    {
        return itsIsImportantForNodeSync;
    }

    public bool GetIsFavourite()
    {
        return itsIsFavourite;
    }

    public void SetIsFavourite(bool theIsFavourite)
    {
        itsIsFavourite = theIsFavourite;
    }

    public void SetName(string theName)
    {
        itsTransform.gameObject.name = theName;
    }

    public string GetName()
    {
        return itsTransform.gameObject.name;
    }

    /// <summary>
    /// Base implementation only passes the layer down the tree; node types with renderers override
    /// this.
    /// </summary>
    public virtual void SetRenderLayer(int theRenderLayerOriginal)
    {
        foreach (TTSceneGraphNode aChild in GetChildNodes())
        {
            aChild.SetRenderLayer(theRenderLayerOriginal);
        }
    }

    public virtual Color GetGizmoColor()
    {
        return Color.gray;
    }

    public virtual void DrawGizmos()
    {
        Gizmos.color = GetGizmoColor();
    }

    /// <summary>
    /// Existing children are kept: each listed node is reparented through SetParent, which appends
    /// it and sorts by depth when needed. A null list does nothing.
    /// </summary>
    public void SetChildNodes(List<TTSceneGraphNode> theChildNodes)
    {
        if (theChildNodes != null)
            foreach (TTSceneGraphNode aChildNode in theChildNodes)
            {
                aChildNode.SetParent(this);
            }
    }

    public List<TTSceneGraphNode> GetChildNodes()
    {
        return itsChildNodes;
    }

    /// <summary>
    /// Collects only the topmost animation nodes: the search does not descend below a
    /// TTSceneGraphAnimation, so animations nested inside another animation are not added.
    /// </summary>
    public void GetFirstAnimationsInTree(List<TTSceneGraphAnimation> theAnimations)
    {
        foreach (TTSceneGraphNode aChild in GetChildNodes())
        {
            if (aChild is TTSceneGraphAnimation)
            {
                theAnimations.Add(aChild as TTSceneGraphAnimation);
            }
            else
            {
                aChild.GetFirstAnimationsInTree(theAnimations);
            }
        }
    }

    /// <summary>
    /// Recurses through every descendant without reordering any list itself.
    /// </summary>
    public static void SortChildrenByDepth(TTSceneGraphNode theParent)
    {
        foreach (TTSceneGraphNode child in theParent.GetChildNodes())
        {
            SortChildrenByDepth(child);
        }
    }

    /// <summary>
    /// Detaches from the old parent first, re-sorting that list only for depth-relevant nodes, then
    /// appends to the new parent, sorted ascending by GetDepth. The Transform is reparented and the
    /// parent's current alpha and total animation speed are pulled in, which in turn propagates to
    /// this node's own descendants.
    /// </summary>
    public virtual void SetParent(TTSceneGraphNode theParentNode)
    {
        if (itsParentNode != null)
        {
            itsParentNode.GetChildNodes().Remove(this);
            if (itsIsImportantForDepth)
            {
                itsParentNode.GetChildNodes().Sort(CompareDepth);
            }
        }
        itsParentNode = theParentNode;
        if (itsParentNode == null)
        {
            Debug.LogError("Parent is null: " + GetID());
        }
        List<TTSceneGraphNode> aChildNodes = itsParentNode.GetChildNodes();
        aChildNodes.Add(this);
        if (itsIsImportantForDepth)
        {
            aChildNodes.Sort(CompareDepth);
        }
        itsTransform.parent = itsParentNode.GetTransform();
        SetAlphaGlobalOfParent(itsParentNode.GetAlphaGlobal());
        SetAnimationSpeedTotalParent(itsParentNode.GetAnimationSpeedTotal());
        if (EventChangeRootStatus != null)
        {
            EventChangeRootStatus(this, false);
        }
    }

    /// <summary>
    /// Turns the node into a root under an arbitrary Transform. The speed of the first
    /// TTSceneGraphEmpty found for theOriginalParent is folded into this node's local speed. For
    /// example, an empty at speed 2 and a local speed of 1.5 give a new local speed of 3.
    /// </summary>
    public virtual void SetIsRootNode(Transform theParentTransform, TTSceneGraphNode theOriginalParent)
    {
        float aAnimationSpeedParent = 1.0f;
        if (theOriginalParent != null)
        {
            TTSceneGraphEmpty aSceneGraphEmpty = (TTSceneGraphEmpty)itsSceneGraph.GetFirstParentOfType<TTSceneGraphEmpty>(theOriginalParent.GetID());
            if (aSceneGraphEmpty != null)
            {
                aAnimationSpeedParent = aSceneGraphEmpty.GetAnimationSpeedLocal();
            }
            theOriginalParent.GetChildNodes().Remove(this);
            theOriginalParent.GetChildNodes().Sort(CompareDepth);
        }
        itsParentNode = null;
        itsTransform.parent = theParentTransform;
        // InheritAlpha must run before the parent alpha is reset to 1, so the visible alpha
        // survives. For example, local 0.5 under parent 0.4 gives global 0.2; local becomes 0.2,
        // and with parent 1 the global value stays 0.2.
        InheritAlpha();
        SetAlphaGlobalOfParent(1.0f);
        SetAnimationSpeedTotalParent(1.0f);
        float aAnimationSpeedLocal = GetAnimationSpeedLocal();
        float aNewAnimationSpeed = aAnimationSpeedParent * aAnimationSpeedLocal;
        SetAnimationSpeedLocal(aNewAnimationSpeed);
        if (EventChangeRootStatus != null)
        {
            EventChangeRootStatus(this, true);
        }
    }

    public bool GetIsRootNode()
    {
        return itsParentNode == null;
    }

    /// <summary>
    /// Walks parent links recursively until a node without a parent is found; a root returns
    /// itself.
    /// </summary>
    public TTSceneGraphNode GetRootNode()
    {
        if (itsParentNode == null)
            return this;
        return itsParentNode.GetRootNode();
    }

    public TTSceneGraphNode GetParent()
    {
        return itsParentNode;
    }

    public virtual TTSceneGraphAnimations GetNodeAnimations()
    {
        return itsNodeAnimations;
    }

    public void SetNodeAnimations(TTSceneGraphAnimations theAnimations)
    {
        itsNodeAnimations = theAnimations;
    }

    public TTSceneGraphRecording GetNodeRecording()
    {
        return itsNodeRecording;
    }

    public void SetNodeRecording(TTSceneGraphRecording theNodeRecording)
    {
        itsNodeRecording = theNodeRecording;
    }

    public Guid GetID()
    {
        return itsID;
    }

    public Transform GetTransform()
    {
        return itsTransform;
    }

    public GameObject GetGameObject()
    {
        return itsGameObject;
    }

    public float GetDepthWorld()
    {
        return itsDepthWorld;
    }

    /// <summary>
    /// Writes the world z only, then restores the earlier local x and y, so just the local z
    /// produced by the world-space assignment is kept.
    /// </summary>
    public virtual void SetDepthWorld(float theDepth)
    {
        Vector3 aLocalPosition = itsTransform.localPosition;
        itsTransform.position = new Vector3(itsTransform.position.x, itsTransform.position.y, theDepth);
        itsTransform.localPosition = new Vector3(aLocalPosition.x, aLocalPosition.y, itsTransform.localPosition.z);
        itsDepthWorld = theDepth;
    }

    public virtual float GetDepth()
    {
        return itsDepth;
    }

    public virtual float GetDepthModyfiedByAnimations()
    {
        return itsDepth;
    }

    public virtual void SetDepth(float theDepth, bool theModifyRecordingNode = false)
    {
        itsDepth = theDepth;
    }

    public virtual void RecalculateWorldDepth(List<TTSceneGraphNode> theSceneGraphNodesSortedByDepth)
    {
        foreach (TTSceneGraphNode aChildNode in GetChildNodes())
        {
            aChildNode.RecalculateWorldDepth(theSceneGraphNodesSortedByDepth);
        }
    }

    public float GetDepthLocal()
    {
        return itsTransform.localPosition.z;
    }

    /// <summary>
    /// Sorts descending by world depth: a node at 5 comes before one at 2. CompareDepth sorts
    /// ascending and CompareDepthModyfiedByAnimations sorts descending.
    /// </summary>
    public static int CompareDeptWorld(TTSceneGraphNode theNode1, TTSceneGraphNode theNode2)
    {
        return theNode2.GetDepthWorld().CompareTo(theNode1.GetDepthWorld());
    }

    public static int CompareDepth(TTSceneGraphNode theNode1, TTSceneGraphNode theNode2)
    {
        return theNode1.GetDepth().CompareTo(theNode2.GetDepth());
    }

    public static int CompareDepthModyfiedByAnimations(TTSceneGraphNode theNode1, TTSceneGraphNode theNode2)
    {
        return theNode2.GetDepthModyfiedByAnimations().CompareTo(theNode1.GetDepthModyfiedByAnimations());
    }

    /// <summary>
    /// When theModifyRecordingNode is true, all three values go to the recording node rather than
    /// this one. The scale argument is written as local scale in both cases.
    /// </summary>
    public virtual void SetTransformGlobal(Vector2 thePosition, Quaternion theRotation, float theScale, bool theModifyRecordingNode = false)
    {
        if (theModifyRecordingNode)
        {
            var aRecording = GetNodeRecording();
            aRecording.SetPositionGlobal(thePosition);
            aRecording.SetScaleLocal(theScale);
            aRecording.SetRotationGlobal(theRotation);
        }
        else
        {
            SetPositionGlobal(thePosition);
            SetScaleLocal(theScale);
            SetRotationGlobal(theRotation);
        }
    }

    /// <summary>
    /// Keeps the current world z and replaces only x and y.
    /// </summary>
    public virtual void SetPositionGlobal(Vector2 thePosition)
    {
        float aNodeDepth = itsTransform.position.z;
        itsPositionCache.x = thePosition.x;
        itsPositionCache.y = thePosition.y;
        itsPositionCache.z = aNodeDepth;
        itsTransform.position = itsPositionCache;

        // With donut movement and no lock, the bounds center is wrapped into the universe. A
        // nonzero offset calls ForbidSmoothing on the network client before the jump is applied,
        // and bounds are recalculated only when the offset is larger than Epsilon.
        if (itsUseDonutMovement)
        {
            if (!itsSceneGraph.GetNodeIsLocked(this))
            {
                Vector3 anAdjustPosition = RestrictObjectPosition(GetBoundsCenter());
                if (anAdjustPosition != Vector3.zero)
                {
                    itsNetworkClient.ForbidSmoothing();
                }
                itsTransform.position += anAdjustPosition;
                if (anAdjustPosition.sqrMagnitude > Mathf.Epsilon)
                {
                    CalculateBounds();
                }
            }
        }
    }

    /// <summary>
    /// Copies position, rotation, global scale (applied as local scale) and global alpha (applied
    /// as local alpha) from another node.
    /// </summary>
    public void CopyValuesFromNode(TTSceneGraphNode theNode)
    {
        Vector3 aPositionGlobal = (Vector3)theNode.GetPositionGlobal();
        Quaternion aRotationGlobal = theNode.GetRotationGlobal();
        float aScaleGlobal = theNode.GetScaleGlobal();
        float aAlpha = theNode.GetAlphaGlobal();

        SetPositionGlobal(aPositionGlobal);
        SetRotationGlobal(aRotationGlobal);
        SetScaleLocal(aScaleGlobal);
        SetAlphaLocal(aAlpha);
    }
    public virtual Vector2 GetPositionGlobal()
    {

        return itsTransform.position;
    }

    /// <summary>
    /// Keeps the current local z. theUseRestriction false skips the wrap, and unlike
    /// SetPositionGlobal this path never calls ForbidSmoothing.
    /// </summary>
    public virtual void SetPositionLocal(Vector2 thePosition, bool theUseRestriction = true)
    {
        Vector3 aNodeDepth = itsTransform.localPosition;
        aVectorCache.x = thePosition.x;
        aVectorCache.y = thePosition.y;
        aVectorCache.z = aNodeDepth.z;
        itsTransform.localPosition = aVectorCache;
        if (itsUseDonutMovement)
        {
            if (theUseRestriction && !itsSceneGraph.GetNodeIsLocked(this))
            {
                Vector3 anAdjustPosition = RestrictObjectPosition(GetBoundsCenter());
                itsTransform.position += anAdjustPosition;
            }
        }
    }

    /// <summary>
    /// Appends a local target, which keeps the current local z, and starts playback only if no
    /// position tween is running; later targets wait in the queue.
    /// </summary>
    public void AddTweenPosition(Vector2 thePosition)
    {
        Vector3 aNodeDepth = itsTransform.localPosition;
        aVectorCache.x = thePosition.x;
        aVectorCache.y = thePosition.y;
        aVectorCache.z = aNodeDepth.z;
        itsTweenPositions.Add(aVectorCache);
        if (!isTweeningPosition) TweenToNextPosition();
    }

    public void ClearTweeningPositions()
    {
        itsTweenPositions.Clear();
        isTweeningPosition = false;
        LeanTween.cancel(itsGameObject, itsTweenPositionId);
    }

    /// <summary>
    /// Plays the head of the queue. The head entry stays in the list until the completion callback
    /// removes it and starts the next entry.
    /// </summary>
    private void TweenToNextPosition()
    {
        if (isTweeningPosition) return;
        isTweeningPosition = true;
        Vector3 aPosition = itsTweenPositions[0];
        itsTweenPositionId = LeanTween.moveLocal(itsGameObject, aPosition, itsTweenDuration).setEase(LeanTweenType.notUsed).setOnComplete(OnTweenToPositionComplete).id;
    }

    private void OnTweenToPositionComplete()
    {
        isTweeningPosition = false;
        itsTweenPositions.RemoveAt(0);
        if (itsTweenPositions.Count > 0) TweenToNextPosition();
    }

    public Vector2 GetPositionLocal()
    {
        return itsTransform.localPosition;
    }

    /// <summary>
    /// Returns the offset that wraps the bounds center back inside plus or minus half the world
    /// size on each axis, and zero on any axis already inside. Example with half width 10: x = 13
    /// gives 13 % 10 = 3, then -10 + 3 = -7, so the offset is -20; x = -12 gives 2, then 10 - 2 =
    /// 8, so the offset is +20.
    /// </summary>
    protected virtual Vector3 RestrictObjectPosition(Vector3 theBoundingBoxCenter)
    {
        Vector3 aPositionWithinBounds = theBoundingBoxCenter;

        float aPosAbsolutX = Mathf.Abs(theBoundingBoxCenter.x);
        aPosAbsolutX %= itsUniverseHalfWidth;
        if (theBoundingBoxCenter.x < -itsUniverseHalfWidth)
        {
            aPosAbsolutX = itsUniverseHalfWidth - aPosAbsolutX;
            aPositionWithinBounds.x = aPosAbsolutX;
        }
        else if (theBoundingBoxCenter.x > itsUniverseHalfWidth)
        {
            aPosAbsolutX = -itsUniverseHalfWidth + aPosAbsolutX;
            aPositionWithinBounds.x = aPosAbsolutX;
        }

        float aPosAbsolutY = Mathf.Abs(theBoundingBoxCenter.y);
        aPosAbsolutY %= itsUniverseHalfHeight;
        if (theBoundingBoxCenter.y < -itsUniverseHalfHeight)
        {
            aPosAbsolutY = itsUniverseHalfHeight - aPosAbsolutY;
            aPositionWithinBounds.y = aPosAbsolutY;
        }
        else if (theBoundingBoxCenter.y > itsUniverseHalfHeight)
        {
            aPosAbsolutY = -itsUniverseHalfHeight + aPosAbsolutY;
            aPositionWithinBounds.y = aPosAbsolutY;
        }

        return aPositionWithinBounds - theBoundingBoxCenter;
    }

    /// <summary>
    /// The sign is dropped and z is fixed at 1, so -2 gives a local scale of (2, 2, 1).
    /// </summary>
    public virtual void SetScaleLocal(float theScale)
    {
        float aScale = Mathf.Abs(theScale);
        itsScaleCache.x = aScale;
        itsScaleCache.y = aScale;
        itsScaleCache.z = 1.0f;
        itsTransform.localScale = itsScaleCache;

    }

    /// <summary>
    /// Queued like positions; the scale vector is built the same way as in SetScaleLocal.
    /// </summary>
    public void AddTweenScale(float value)
    {
        float aScale = Mathf.Abs(value);
        itsScaleCache.x = aScale;
        itsScaleCache.y = aScale;
        itsScaleCache.z = 1.0f;
        itsTweenScales.Add(itsScaleCache);
        if (!isTweeningScale) TweenToNextScale();
    }

    private void TweenToNextScale()
    {
        if (isTweeningScale) return;
        isTweeningScale = true;
        Vector3 aScaleVector = itsTweenScales[0];
        LeanTween.scale(itsGameObject, aScaleVector, itsTweenDuration).setEase(LeanTweenType.notUsed).setOnComplete(OnTweenToScaleComplete);
    }

    private void OnTweenToScaleComplete()
    {
        isTweeningScale = false;
        itsTweenScales.RemoveAt(0);
        if (itsTweenScales.Count > 0) TweenToNextScale();
    }

    public virtual float GetScaleLocal()
    {
        return Mathf.Abs(itsTransform.localScale.x);
    }

    public float GetScaleGlobal()
    {
        return itsTransform.lossyScale.x;
    }

    public virtual void SetRotationLocal(Quaternion theRotation)
    {
        itsTransform.localRotation = theRotation;
        EnsureCorrectEulerAngles();
    }

    /// <summary>
    /// Snaps the rotation before queueing it, the same way as EnsureCorrectEulerAngles: x becomes
    /// 0, y becomes 180 when it is above 90 degrees and 0 otherwise, and z is kept.
    /// </summary>
    public void AddTweenRotation(Quaternion theRotation)
    {
        Vector3 anEuler = theRotation.eulerAngles;
        float anEulerX = 0;
        float anEulerY = Mathf.Abs(anEuler.y);
        if (180 - anEulerY < 90)
        {
            anEulerY = 180;
        }
        else
        {
            anEulerY = 0;
        }
        float anEulerZ = anEuler.z;
        aVectorCache.x = anEulerX;
        aVectorCache.y = anEulerY;
        aVectorCache.z = anEulerZ;
        itsTweenRotations.Add(aVectorCache);
        if (!isTweeningRotation) TweenToNextRotation();
    }

    private void TweenToNextRotation()
    {
        if (isTweeningRotation) return;
        isTweeningRotation = true;
        Vector3 aRotation = itsTweenRotations[0];
        LeanTween.rotateLocal(itsGameObject, aRotation, itsTweenDuration).setEase(LeanTweenType.notUsed).setOnComplete(OnTweenToRotationComplete);
    }

    private void OnTweenToRotationComplete()
    {
        isTweeningRotation = false;
        itsTweenRotations.RemoveAt(0);
        if (itsTweenRotations.Count > 0) TweenToNextRotation();
    }

    /// <summary>
    /// Limits the local rotation to a z spin plus an optional y flip. For example, y = 170 or 270
    /// becomes 180 and y = 45 becomes 0, while x is always zeroed.
    /// </summary>
    private void EnsureCorrectEulerAngles()
    {
        Vector3 anEuler = itsTransform.localEulerAngles;
        float anEulerX = 0;
        float anEulerY = Mathf.Abs(anEuler.y);
        if (180 - anEulerY < 90)
        {
            anEulerY = 180;
        }
        else
        {
            anEulerY = 0;
        }
        float anEulerZ = anEuler.z;
        aVectorCache.x = anEulerX;
        aVectorCache.y = anEulerY;
        aVectorCache.z = anEulerZ;
        itsTransform.localEulerAngles = aVectorCache;
    }

    public Quaternion GetRotationLocal()
    {
        return itsTransform.localRotation;
    }

    /// <summary>
    /// Toggles this node's flip flag even when the recording node is the one moved. The node is
    /// rotated 180 degrees about the axis, and its offset from the pivot is negated and reflected.
    /// For example, pivot at the origin, axis (1,0,0) and position (3,2,0) give the offset
    /// (-3,-2,0), which reflects to (3,-2,0), and that becomes the new position.
    /// </summary>
    public virtual void Flip(Vector3 theFlipPivot, Vector3 theFlipAxis, bool theModifyRecordingNode)
    {
        itsIsFlippedLocal = !itsIsFlippedLocal;
        TTSceneGraphNode aFlipNode = this;
        if (theModifyRecordingNode)
        {
            aFlipNode = GetNodeRecording();
        }
        aFlipNode.GetTransform().Rotate(theFlipAxis, 180, Space.Self);
        Vector3 aPositionRelativeToPivot = -((Vector3)aFlipNode.GetPositionGlobal() - theFlipPivot);
        Vector3 aNewPositionRelativeToPivot = Vector3.Reflect(aPositionRelativeToPivot, theFlipAxis);
        Vector3 aNewPositionGlobal = theFlipPivot + aNewPositionRelativeToPivot;
        aFlipNode.SetPositionGlobal(aNewPositionGlobal);
    }

    public virtual void SetRotationGlobal(Quaternion theRotation)
    {
        itsTransform.rotation = theRotation;
        EnsureCorrectEulerAngles();
    }

    public Quaternion GetRotationGlobal()
    {
        return itsTransform.rotation;
    }

    public bool IsFlippedLocal()
    {
        return itsIsFlippedLocal;
    }

    public void SetIsFlippedLocal(bool aFlipped)
    {
        itsIsFlippedLocal = aFlipped;
    }

    /// <summary>
    /// XOR along the parent chain, so a flipped node under a flipped parent counts as not flipped
    /// globally.
    /// </summary>
    public bool IsFlippedGlobal()
    {
        if (itsParentNode == null)
            return itsIsFlippedLocal;
        return itsIsFlippedLocal ^ itsParentNode.IsFlippedGlobal();
    }

    /// <summary>
    /// Rebuilds the flag from the Transform, true only when the local y euler angle is
    /// approximately 180.
    /// </summary>
    public void CheckIfFlipped()
    {
        Transform aTransform = GetTransform();
        itsIsFlippedLocal = Mathf.Approximately(aTransform.localRotation.eulerAngles.y, 180f);
    }

    /// <summary>
    /// Resets local position, depth, rotation and scale. Rotation and scale go through the virtual
    /// setters, so subclass overrides run.
    /// </summary>
    public void SetTransformToIdentity()
    {
        if (itsTransform == null)
        {
            Debug.Log("transform null for node: " + GetID() + "/" + GetType());
        }
        itsTransform.localPosition = Vector3.zero;
        SetDepth(0.0f);
        SetRotationLocal(Quaternion.identity);
        SetScaleLocal(1.0f);
    }

    /// <summary>
    /// Global alpha is local alpha times parent alpha, e.g. 0.5 times 0.5 gives 0.25, and it is
    /// pushed to the whole subtree.
    /// </summary>
    public virtual void SetAlphaLocal(float theAlpha)
    {
        itsAlphaLocal = theAlpha;
        itsAlphaGlobal = itsAlphaLocal * itsAlphaGlobalOfParent;
        AdaptAlphaChildren();
    }

    public float GetAlphaLocal()
    {
        return itsAlphaLocal;
    }

    /// <summary>
    /// Updates only this node's global value; AdaptAlphaChildren is what carries it further down.
    /// </summary>
    public virtual void SetAlphaGlobalOfParent(float theAlpha)
    {
        itsAlphaGlobalOfParent = theAlpha;
        itsAlphaGlobal = itsAlphaLocal * itsAlphaGlobalOfParent;
    }

    public float GetAlphaTotalParent()
    {
        return itsAlphaGlobalOfParent;
    }

    private void InheritAlpha()
    {
        SetAlphaLocal(GetAlphaGlobal());
    }

    public void AdaptAlphaChildren()
    {
        foreach (TTSceneGraphNode aChildNode in itsChildNodes)
        {
            aChildNode.SetAlphaGlobalOfParent(GetAlphaGlobal());
            aChildNode.AdaptAlphaChildren();
        }
    }

    /// <summary>
    /// The alpha is clamped to 0.2 through 1 unless forced to 1, so a node at 0.1 is drawn at 0.2
    /// and never fully disappears.
    /// </summary>
    public Color GetAlphaDependentColor(Color theOriginalColor)
    {
        Color aColor = theOriginalColor;
        if (itsForceAlphaToOne)
        {
            aColor.a = 1.0f;
        }
        else
        {
            aColor.a = Mathf.Clamp(itsAlphaGlobal, 0.2f, 1.0f);
        }
        return aColor;
    }

    public float GetDesaturatedAlpha()
    {
        if (itsForceAlphaToOne)
        {
            return 1.0f;
        }
        else
        {
            return Mathf.Clamp(itsAlphaGlobal, 0.2f, 1.0f);
        }
    }

    public float GetAlphaGlobal()
    {
        if (itsForceAlphaToOne)
        {
            return 1.0f;
        }
        else
        {
            return itsAlphaGlobal;
        }
    }

    /// <summary>
    /// Both speed setters re-propagate the product down the subtree through
    /// AdaptAnimationSpeedChildren, recursively via the children's setters.
    /// </summary>
    public virtual void SetAnimationSpeedLocal(float theAnimationSpeed)
    {
        itsAnimationSpeedLocal = theAnimationSpeed;
        AdaptAnimationSpeedChildren();
    }

    public float GetAnimationSpeedLocal()
    {
        return itsAnimationSpeedLocal;
    }

    public virtual void SetAnimationSpeedTotalParent(float theAnimationSpeed)
    {
        itsAnimationSpeedTotalParent = theAnimationSpeed;
        AdaptAnimationSpeedChildren();
    }

    public float GetAnimationSpeedTotalParent()
    {
        return itsAnimationSpeedTotalParent;
    }

    private void AdaptAnimationSpeedChildren()
    {
        float aTotalAnimationSpeed = GetAnimationSpeedTotal();
        foreach (TTSceneGraphNode aChildNode in GetChildNodes())
        {
            aChildNode.SetAnimationSpeedTotalParent(aTotalAnimationSpeed);
        }
    }

    public float GetAnimationSpeedTotal()
    {
        return itsAnimationSpeedTotalParent * itsAnimationSpeedLocal;
    }

    /// <summary>
    /// Union of the non-null child bounds: it starts as a zero-size box at the first such child's
    /// center and encapsulates each child. The result is null when no child yields bounds,
    /// including on a leaf in this base class.
    /// </summary>
    public virtual Bounds? CalculateBounds()
    {
        Bounds? aRes = new Bounds?();
        List<TTSceneGraphNode> aChildren = GetChildNodes();
        if (aChildren.Count != 0)
        {
            for (int i = 0; i < aChildren.Count; ++i)
            {
                Bounds? aChildBounds = aChildren[i].CalculateBounds();
                if (aChildBounds != null)
                {
                    if (aRes == null)
                    {
                        aRes = new Bounds(aChildBounds.Value.center, Vector3.zero);
                    }
                    Bounds aBounds = aRes.Value;
                    aBounds.Encapsulate(aChildBounds.Value);
                    aRes = aBounds;
                }
            }
        }

        return aRes;
    }

    /// <summary>
    /// Same union as CalculateBounds, but it asks children for GetBounds, which subclasses may
    /// serve without recalculating.
    /// </summary>
    public virtual Bounds? GetBounds()
    {
        Bounds? aRes = new Bounds?();

        List<TTSceneGraphNode> aChildren = GetChildNodes();
        if (aChildren.Count != 0)
        {
            for (int i = 0; i < aChildren.Count; ++i)
            {
                Bounds? aChildBounds = aChildren[i].GetBounds();
                if (aChildBounds != null)
                {
                    if (aRes == null)
                    {
                        aRes = new Bounds(aChildBounds.Value.center, Vector3.zero);
                    }
                    Bounds aBounds = aRes.Value;
                    aBounds.Encapsulate(aChildBounds.Value);
                    aRes = aBounds;
                }
            }
        }

        return aRes;
    }

    /// <summary>
    /// Builds a world-space axis-aligned box from local bounds. The world extent on each axis is
    /// the sum of the absolute components of the transformed local extent axes, so a rotated box is
    /// fully enclosed.
    /// </summary>
    protected Bounds TransformBounds(Transform transform, Bounds localBounds)
    {
        Vector3 center = transform.TransformPoint(localBounds.center);

        // transform the local extents' axes
        Vector3 extents = localBounds.extents;
        Vector3 axisX = transform.TransformVector(extents.x, 0, 0);
        Vector3 axisY = transform.TransformVector(0, extents.y, 0);
        Vector3 axisZ = transform.TransformVector(0, 0, extents.z);

        // sum their absolute value to get the world extents
        extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
        extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
        extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

        return new Bounds { center = center, extents = extents };
    }

    public virtual Vector3 GetBoundsCenter()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Detaches from the parent, then destroys a copy of the child list, because each child's
    /// Destroy removes it from this node's list during iteration. It ends by clearing stored
    /// commands, releasing the ID and raising EventDestroy.
    /// </summary>
    public virtual void Destroy()
    {
        DestroyStuff();
        //Parent
        TTSceneGraphNode aParent = GetParent();
        if (aParent != null)
        {
            aParent.GetChildNodes().Remove(this);
            aParent.GetChildNodes().Sort(CompareDepth);
        }
        //Children
        foreach (TTSceneGraphNode aChild in new List<TTSceneGraphNode>(GetChildNodes()))
        {
            aChild.Destroy();
        }
        //This
        if (itsTransform != null)
            UnityEngine.GameObject.Destroy(itsTransform.gameObject);

        itsDataStore.RemoveCommands(GetID());
        itsListOfAlreadyUsedGuids.Remove(GetID());

        if (EventDestroy != null)
            EventDestroy(GetID());
    }

    /// <summary>
    /// Unlike Destroy, children are not removed one by one and this node is not removed from its
    /// parent's list; the child list is cleared after all children are torn down.
    /// </summary>
    public virtual void DestroyTree()
    {
        DestroyStuff();

        //Children
        List<TTSceneGraphNode> aChildren = GetChildNodes();
        foreach (TTSceneGraphNode aChild in aChildren)
        {
            aChild.DestroyTree();
        }
        aChildren.Clear();
        //This
        if (itsTransform != null)
        {

            UnityEngine.GameObject.Destroy(itsTransform.gameObject);
        }

        itsDataStore.RemoveCommands(GetID());
        itsListOfAlreadyUsedGuids.Remove(GetID());

        if (EventDestroy != null)
            EventDestroy(GetID());
    }

    /// <summary>
    /// Hook run first by both destroy paths; empty here, for subclasses to release their own
    /// resources.
    /// </summary>
    protected virtual void DestroyStuff()
    {

    }
}
