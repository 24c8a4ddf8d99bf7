using System;
using UnityEngine;

// Holds the id of a scene graph node on the node's game object,
// so that colliders and other components below it can find the node.

public class TTSceneGraphNodeComponent : MonoBehaviour
{
    private Guid itsID;

    public void SetID(Guid theID)
    {
        itsID = theID;
    }

    public Guid GetID()
    {
        return itsID;
    }
}
