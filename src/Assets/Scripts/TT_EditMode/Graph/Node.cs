/*
 * Defines the graph nodes kept in the data store: each Node holds its id, an optional parent id
 * and a list of child ids, and takes the shared TTDataStore from KGFAccessor when constructed. The
 * deleted state is inherited down the tree, since a node with a parent asks that parent. Group
 * links its fixed child array by setting each child's parent to itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// base class for the data storage nodes 
public class Node
{
    public readonly Guid itsID;
    private Guid? itsParentID;
    private List<Guid> itsChildren = new List<Guid>();
    protected TTDataStore itsDataStore;
    private bool itsDeleted;

    public Node(Guid theID)
    {
        itsID = theID;
        itsDataStore = KGFAccessor.GetObject<TTDataStore>();
    }

    public void SetParent(Guid theID)
    {
        itsParentID = theID;
    }

    public void ClearParent()
    {
        itsParentID = null;
    }

    public void AddChild(Guid theID)
    {
        itsChildren.Add(theID);
    }

    public void RemoveChild(Guid theNodeID)
    {
        itsChildren.Remove(theNodeID);
    }
    
    /// <summary>
    /// Returns the live list, so changes made by the caller alter this node's children.
    /// </summary>
    public List<Guid> GetChildren()
    {
        return itsChildren;
    }

    public Guid? GetParent()
    {
        return itsParentID;
    }

    public void SetDeleted(bool theDeleted)
    {
        itsDeleted = theDeleted;
    }

    /// <summary>
    /// Walks up the parent chain: a node with a parent reports its parent's result. Its own flag is
    /// used only at the root, or when the parent id does not resolve.
    /// </summary>
    public bool GetIsDeleted()
    {
        if (itsParentID == null)
        {
            return itsDeleted;
        }
        else
        {
            Node theLevelObject = itsDataStore.GetNode((Guid)itsParentID);
            if (theLevelObject != null)
            {
                return theLevelObject.GetIsDeleted();
            }
            else
            {
                Debug.LogError("this shouldn't happen. couldn't resolve levelobject id" + (Guid)itsParentID);
                return itsDeleted;
            }
        }

    }
}

internal class Group : Node
{
    public Guid[] GetChildNodes()
    {
        return itsChildNodes;
    }

    private readonly Guid[] itsChildNodes;

    public Group(Guid theID, Guid[] theChildNodes)
        : base(theID)
    {
        itsChildNodes = theChildNodes;
        // Each child id must already resolve in the data store, and the node found gets this group
        // as its parent.
        for (int i = 0; i < itsChildNodes.Length; i++)
        {
            Node theCurrentNode = itsDataStore.GetNode(itsChildNodes[i]);
            theCurrentNode.SetParent(itsID);
        }
    }
}

public class Layer : Node
{
    public Layer(Guid theID)
        : base(theID)
    {
    }
}

public class Viewport : Node
{
    public Viewport(Guid theID)
        : base(theID)
    {
    }
}
