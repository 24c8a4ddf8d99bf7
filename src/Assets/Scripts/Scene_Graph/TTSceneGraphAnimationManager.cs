using System;
using System.Collections.Generic;
using UnityEngine;

// Adds and removes the animations of scene graph nodes, as the animation draw commands ask.
// The node's animations node (TTSceneGraphAnimations) does the work.

public class TTSceneGraphAnimationManager : KGFObject
{
    // Private

    private TTSceneGraph itsSceneGraph;

    // Start is called before the first frame update
    void Start()
    {
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
    }

    public void AddAnimation(Guid theNodeID, Guid theAnimationID, TTAnimationKeyFrame[] theKeyFrames, List<TTAnimation.eAnimationType> theAnimationTypes,
        float theSpeed, float theLinearAnimationStrength, float theAnimationCreateTime, float theAnimationTimeOffset, bool theIsPaused)
    {
        TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
        if (aNode == null || aNode.GetNodeAnimations() == null)
        {
            Debug.LogError("Cannot add animation to node: " + theNodeID);
            return;
        }

        TTSceneGraphAnimation aAnimation = aNode.GetNodeAnimations().AddAnimation(theAnimationID, aNode, theKeyFrames, theAnimationTypes,
            theSpeed, theLinearAnimationStrength, theAnimationCreateTime, theAnimationTimeOffset, theIsPaused);
        itsSceneGraph.AddSceneGraphAnimation(aAnimation);
    }

    public void DeleteAnimation(Guid theNodeID, bool theIsGroup)
    {
        TTSceneGraphNode aNode = itsSceneGraph.GetSceneGraphNode(theNodeID);
        if (aNode == null || aNode.GetNodeAnimations() == null)
        {
            Debug.LogError("Cannot delete animation of node: " + theNodeID);
            return;
        }

        aNode.GetNodeAnimations().RemoveAnimation(theIsGroup);
    }
}
