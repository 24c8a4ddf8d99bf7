/*
 * Acts as a grouping node that counts for depth sorting and keeps a child BoundsCenter transform
 * at the centre of its last computed bounds. Its depth is its own value plus its recording node's
 * depth, plus the summed animation depth when animations exist, with each result clamped to 0..1.
 */
using System;
using UnityEngine;

public class TTSceneGraphEmpty : TTSceneGraphNode
{
    Transform itsBoundsCenter;

    public TTSceneGraphEmpty(Guid theID, bool theIsFavourite, string theName, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : base(theID, theIsFavourite, theName, true, theSceneGraph, theUniverse)
    {
        itsIsImportantForDepth = true;
        InitializeBoundsCenter();
    }

    public override float GetThickness()
    {
        return TTDataStoreNodeDepthManager.itsLineThickness;
    }

    /// <summary>
    /// The helper object sits under this node with an identity local transform, so it follows the
    /// node until CalculateBounds moves it.
    /// </summary>
    void InitializeBoundsCenter()
    {
        itsBoundsCenter = (new GameObject("BoundsCenter")).transform;
        itsBoundsCenter.SetParent(GetTransform());
        itsBoundsCenter.localPosition = Vector3.zero;
        itsBoundsCenter.localRotation = Quaternion.identity;
        itsBoundsCenter.localScale = Vector3.one;
    }

    public override Color GetGizmoColor()
    {
        return Color.blue;
    }

    public override void DrawGizmos()
    {
        base.DrawGizmos();
        Gizmos.DrawWireCube(itsBoundsCenter.position, Vector3.one * 1.5f);
        Gizmos.DrawSphere(GetTransform().position, 1.0f);
    }

    public override Bounds? CalculateBounds()
    {
        Bounds? bounds = base.CalculateBounds();
        if (bounds != null)
            itsBoundsCenter.position = bounds.Value.center;

        return bounds;
    }

    public override Vector3 GetBoundsCenter() { return itsBoundsCenter.position; }

    public override float GetDepth()
    {
        return Mathf.Clamp(GetRecordingDepth(), 0.0f, 1.0f);
    }

    /// <summary>
    /// Needs GetNodeAnimations to return an object. For example, a recording depth of 0.4 plus an
    /// animation depth of 0.8 gives 1.2, which is clamped to 1.
    /// </summary>
    public override float GetDepthModyfiedByAnimations()
    {
        float depth = 0.0f;

        TTSceneGraphAnimations animations = GetNodeAnimations();
        if (animations.GetAnimations().Count != 0)
        {
            depth = GetRecordingDepth() + animations.GetDepth();
        }
        else
        {
            depth = GetRecordingDepth();
        }

        depth = Mathf.Clamp(depth, 0.0f, 1.0f);
        return depth;
    }

    float GetRecordingDepth()
    {
        TTSceneGraphNode recordingNode = GetNodeRecording();
        return recordingNode == null ? itsDepth : Mathf.Clamp(itsDepth + recordingNode.GetDepth(), 0.0f, 1.0f);
    }

    /// <summary>
    /// With theModifyRecordingNode set, the difference goes to the recording node, so own depth
    /// plus recording depth equals theDepth; for example, own 0.2 and target 0.5 set the recording
    /// node to 0.3. That branch needs a recording node.
    /// </summary>
    public override void SetDepth(float theDepth, bool theModifyRecordingNode = false)
    {
        if(theModifyRecordingNode)
        {
            GetNodeRecording().SetDepth(theDepth - itsDepth, false);
        }
        else
        {
            itsDepth = theDepth;
        }
    }
}
