/*
 * A scene graph node that never uses donut movement and takes its bounds center from its first
 * child.
 */
using System;
using UnityEngine;

public class TTSceneGraphRecording : TTSceneGraphNode
{
    public TTSceneGraphRecording(Guid theID, string theName, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : base(theID, false, theName, false, theSceneGraph, theUniverse)
    {
    }

    public override Vector3 GetBoundsCenter() {
        return GetChildNodes()[0].GetBoundsCenter();
    }

}
