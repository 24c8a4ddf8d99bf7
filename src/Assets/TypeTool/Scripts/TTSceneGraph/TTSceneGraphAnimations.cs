/*
 * Keeps an ordered stack of animation nodes for the scene node identified by itsNodeID and makes
 * them act as one unit. AddAnimation pushes a new animation onto the end and relinks the
 * hierarchy, through SetParent, between the new node and the previous tail (or this node when the
 * stack is empty). RemoveAnimation pops only the newest animation and folds its speed into the
 * animations below it. Most setters pass a value to every animation, while the getters for offset,
 * pause and manual control read the first one and the linear-strength calls use the last. Depth,
 * bounds and gizmos combine the stack for depth sorting and the editor view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TTSceneGraphAnimations : TTSceneGraphNode
{
    Guid itsNodeID;
    /// <summary>
    /// Ordered oldest first; the last entry is the newest animation and the only one that
    /// RemoveAnimation and the linear-strength calls touch.
    /// </summary>
    List<TTSceneGraphAnimation> itsAnimations = new List<TTSceneGraphAnimation>();
    /// <summary>
    /// Holds the last non-null result of CalculateBounds; GetBounds and GetBoundsCenter answer from
    /// it instead of recomputing.
    /// </summary>
    protected TTBoundingBox itsBoundingBox;
    Vector2 itsPositionOffset = Vector2.zero;
    Quaternion itsRotationOffset = Quaternion.identity;
    float itsScaleOffset = 1.0f;
    float itsAlphaOffset = 1.0f;

    public TTSceneGraphAnimations(Guid theID, Guid theNodeID, string theName, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : base(theID, false, theName, false, theSceneGraph, theUniverse)
    {
        itsBoundingBox = new TTBoundingBox(GetTransform());
        itsNodeID = theNodeID;
    }

    /// <summary>
    /// Builds the new animation, links it between the current tail and the recording node of
    /// theNode, and starts it. It then calls Animate on every animation so the whole chain is
    /// evaluated with the new member in place, and returns the new node.
    /// </summary>
    public TTSceneGraphAnimation AddAnimation(Guid theNodeID, TTSceneGraphNode theNode, TTAnimationKeyFrameBase[] theKeyFrames, List<TTAnimation.eAnimationType> theAnimationTypes, float theSpeed, float theLinearAnimationStrength, float theAnimationCreateTime, float theAnimationTimeOffset, bool theIsPaused)
    {
        //The animation node to be added.
        TTSceneGraphAnimation newAnimation = new TTSceneGraphAnimation(theNodeID, "animation", itsSceneGraph, itsUniverse, theNode, theKeyFrames, theAnimationTypes, theSpeed, theLinearAnimationStrength);

        //The animation's object.
        TTSceneGraphNode animationNode = theNode.GetNodeRecording();

        //Add the animation to be child of either the last animation in the animation list, or if there are no animations then as child of this group.
        TTSceneGraphNode lastObject = null;
        // The tail is the newest animation if any exist, otherwise this node itself.
        if (itsAnimations.Count != 0)
        {
            lastObject = itsAnimations[itsAnimations.Count - 1];
            lastObject.SetParent(newAnimation);
        }
        else
        {
            lastObject = this;
            lastObject.SetParent(newAnimation);
        }

        //Animation objects have the group transform as the parent, but an identity matrix.
        lastObject.SetTransformToIdentity();

        //Addd the animation to the animation parent.
        newAnimation.SetParent(animationNode);
        // Both the relinked tail and the new node get identity transforms, so linking adds no
        // offset of its own and only the animations move things.
        newAnimation.SetTransformToIdentity();

        //Add anmation to the list.
        itsAnimations.Add(newAnimation);

        //Animate the animation and all the other ones in the group.
        newAnimation.StartAnimation(theAnimationCreateTime, theAnimationTimeOffset, theIsPaused);
        // Every animation is re-evaluated, not just the new one, because the new node now sits
        // between existing nodes of the chain.
        foreach (TTSceneGraphAnimation animation in itsAnimations)
            animation.Animate();

        return newAnimation;
    }

    public Guid GetNodeID() { return itsNodeID; }

    public override TTSceneGraphAnimations GetNodeAnimations()
    {
        return this;
    }

    /// <summary>
    /// Pops the newest animation: its single child is reattached to its parent, its local speed is
    /// multiplied into the leaf animations below it, and the scene node takes over the removed
    /// node's values. With an empty list it only logs a warning.
    /// </summary>
    public void RemoveAnimation(bool isGroup)
    {
        if (itsAnimations.Count == 0)
            KGFDebug.LogWarning("No animations to remove on animations node with id: " + GetID());
        else
        {
            TTSceneGraphAnimation removeAnimation = itsAnimations[itsAnimations.Count - 1];

            //Update the leaf animations.
            List<TTSceneGraphAnimation> leafAnimations = new List<TTSceneGraphAnimation>();
            // Collected before any relinking, while the tree below the removed node is still
            // intact.
            removeAnimation.GetFirstAnimationsInTree(leafAnimations);
            float removeSpeed = removeAnimation.GetAnimationSpeedLocal();

            //Reattach the child node. It will always be single child.
            TTSceneGraphNode removeChild = removeAnimation.GetChildNodes()[0];
            TTSceneGraphNode removeParent = removeAnimation.GetParent();
            TTSceneGraphNode sceneNode = itsSceneGraph.GetSceneGraphNode(itsNodeID);
            // Depth and global position are captured before the reparent and CopyValuesFromNode,
            // which can change them, so they can be restored afterwards.
            float recordDepth = sceneNode.GetDepthModyfiedByAnimations();
            Vector3 startPositionGlobal = sceneNode.GetPositionGlobal();
            removeChild.SetParent(removeParent);
            removeChild.SetTransformToIdentity();

            //Remove the animation from the animations list.
            itsAnimations.RemoveAt(itsAnimations.Count - 1);

            foreach (TTSceneGraphAnimation animation in leafAnimations)
            {
                // The removed node's speed is pushed into each leaf so its effective speed stays
                // the same. For example, removed speed 2 and leaf speed 0.5 give a new local speed
                // of 1, and the parent total is reset to 1 because that parent is gone.
                float speed = removeSpeed * animation.GetAnimationSpeedLocal();
                animation.SetAnimationSpeedLocal(speed);
                animation.SetAnimationSpeedTotalParent(1.0f);
            }

            //Destroy animation.
            removeAnimation.Destroy();

            // Copies the removed animation's values into the scene node, then recomputes bounds
            // and restores the depth recorded before the change.
            sceneNode.CopyValuesFromNode(removeAnimation);
            sceneNode.CalculateBounds();
            sceneNode.SetDepth(recordDepth, false);

            UpdateAnimations();

            //For groups, retain the position the node had before the animation was removed.
            sceneNode.SetPositionGlobal(isGroup ? (Vector2)startPositionGlobal : sceneNode.GetPositionGlobal());
        }
    }
    public List<TTSceneGraphAnimation> GetAnimations() { return itsAnimations; }

    /// <summary>
    /// True when any animation includes the alpha type; false for an empty list.
    /// </summary>
    public bool GetAlphaAnimationsAttached()
    {
        foreach (TTSceneGraphAnimation animation in itsAnimations)
        {
            if (animation.GetAnimationTypes().Contains(TTAnimation.eAnimationType.eAlpha))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Same scan as the alpha check, for the depth type.
    /// </summary>
    public bool GetDepthAnimationsAttached()
    {
        foreach (TTSceneGraphAnimation animation in itsAnimations)
        {
            if (animation.GetAnimationTypes().Contains(TTAnimation.eAnimationType.eDepth))
                return true;
        }
        return false;
    }

    public override Color GetGizmoColor()
    {
        return Color.red;
    }

    public override void DrawGizmos()
    {
        base.DrawGizmos();

        // Each animation draws relative to the parent's position, so this node needs a parent
        // transform when gizmos are drawn.
        foreach (TTSceneGraphAnimation animation in itsAnimations)
            animation.DrawGizmos(GetTransform().parent.position);

        if (itsBoundingBox != null)
            itsBoundingBox.DrawGizmos();

        Gizmos.DrawSphere(GetTransform().position, 1.0f);
    }

    public void UpdateAnimations()
    {
        foreach (TTSceneGraphAnimation animation in itsAnimations)
            animation.UpdateAnimations();
    }

    public override void SetAnimationSpeedLocal(float theAnimationSpeed)
    {
        base.SetAnimationSpeedLocal(theAnimationSpeed);
    }

    /// <summary>
    /// Passes the offset and the longest animation time to every animation, and each animation does
    /// its own scaling.
    /// </summary>
    public void ModifyAnimationOffsetNormalized(float theOffset, float theLongestAnimationTime)
    {
        foreach (TTSceneGraphAnimation animation in itsAnimations)
            animation.ModifyAnimationOffsetNormalized(theOffset, theLongestAnimationTime);
    }

    public override void SetAnimationSpeedTotalParent(float theSpeed)
    {
        base.SetAnimationSpeedTotalParent(theSpeed);
    }

    public void SetAnimationOffsetNormalized(float theNormalizedOffset)
    {
        foreach (TTSceneGraphAnimation animation in itsAnimations)
            animation.SetAnimationOffsetNormalized(theNormalizedOffset);
    }

    /// <summary>
    /// Reads only the first animation and needs at least one; for example, an offset of 2 on an
    /// animation of length 8 gives 0.25.
    /// </summary>
    public float GetAnimationOffsetNormalized()
    {
        float absoluteOffsetTime = itsAnimations[0].GetAnimationTimeOffset();
        return absoluteOffsetTime / itsAnimations[0].GetAnimationLength();
    }

    public void SetAnimationOffset(float theOffset)
    {
        foreach (TTSceneGraphAnimation animation in itsAnimations)
            animation.SetAnimationTimeOffset(theOffset);
    }

    /// <summary>
    /// Also reads only the first animation and needs a non-empty list.
    /// </summary>
    public float GetAnimationOffset()
    {
        return itsAnimations[0].GetAnimationTimeOffset();
    }

    //This is done when the user returns to the app from background.
    public void OnApplicationPause(bool thePause)
    {
        // Only the resume call (thePause false) does work: each animation is resynced from its own
        // current animation time to Time.time.
        if(thePause == false)
        {
            foreach (TTSceneGraphAnimation animation in itsAnimations)
                animation.SyncAnimation(animation.GetAnimationTimeCurrent(), Time.time);
        }
    }

    public bool GetIsPaused()
    {
        // An empty stack counts as paused; otherwise the first animation decides.
        return itsAnimations.Count == 0 ? true : itsAnimations[0].GetIsPaused();
    }

    public void SetPaused(bool thePaused)
    {
        foreach (TTSceneGraphAnimation a in itsAnimations)
            a.SetPaused(thePaused);
    }

    public void SetManualControlEnabled(bool theManualControlEnabled)
    {
        foreach (TTSceneGraphAnimation a in itsAnimations)
        {
            if (theManualControlEnabled)
                a.SetManualControlEnabled();
            else
                a.SetManualControlDisabled();
        }
    }

    public bool GetManualControlEnabled()
    {
        // An empty stack reports manual control as off; otherwise the first animation decides.
        return itsAnimations.Count == 0 ? false : itsAnimations[0].GetManualControlEnabled();
    }

    public void SetLinearAnimationStrength(float theLinearAnimationStrength)
    {
        // Only the newest animation receives the strength, and nothing happens on an empty list.
        if (itsAnimations.Count != 0)
            itsAnimations[itsAnimations.Count - 1].SetLinearAnimationStrength(theLinearAnimationStrength);
    }

    public float GetLinearAnimationStrength()
    {
        if (itsAnimations.Count != 0)
            return itsAnimations[itsAnimations.Count - 1].GetLinearAnimationStrength();

        // Returns 0 when there are no animations.
        return 0.0f;
    }

    public override Bounds? CalculateBounds()
    {
        Bounds? bounds = base.CalculateBounds();
        // Only non-null bounds are stored, so a calculation that yields null leaves the previous
        // box in place.
        if(bounds != null)
            itsBoundingBox.SetBounds(bounds.Value);

        return bounds;
    }

    public override Bounds? GetBounds() { return itsBoundingBox.GetBounds(); }
    public override Vector3 GetBoundsCenter() { return itsBoundingBox.GetCenter(); }
    public override float GetDepth()
    {
        // Sums the depth of every animation and clamps the result to -1..1. For example, 0.7 and
        // 0.6 give 1.3, which is clamped to 1; an empty list gives 0. TTSceneGraphEmpty adds this
        // value to its recording depth.
        float depth = 0.0f;

        foreach (TTSceneGraphAnimation animation in itsAnimations)
            depth += animation.GetDepth();

        return Mathf.Clamp(depth, -1.0f, 1.0f);
    }

    /// <summary>
    /// Visits children in order of their depth as modified by animations, appends those that are
    /// important for depth, and recurses depth-first, so each node's descendants follow it in the
    /// list.
    /// </summary>
    public override void RecalculateWorldDepth(List<TTSceneGraphNode> theSceneGraphNodesSortedByDepth)
    {
        List<TTSceneGraphNode> childNodes = GetChildNodes();
        childNodes.Sort(CompareDepthModyfiedByAnimations);

        //Loop through all the nodes translated descendents.
        foreach (TTSceneGraphNode treeNode in childNodes)
        {
            //find all tree nodes that have depth
            if (treeNode.GetIsImportantForDepth())
                theSceneGraphNodesSortedByDepth.Add(treeNode);

            //depth first recursion
            treeNode.RecalculateWorldDepth(theSceneGraphNodesSortedByDepth);
        }
    }
}
