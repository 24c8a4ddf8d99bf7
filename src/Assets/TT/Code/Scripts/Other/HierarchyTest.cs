/*
 * Builds a set of empty child objects under itsRoot at start, either as one nested chain or as
 * siblings. Each frame it then animates them, either by changing their Transforms or by
 * multiplying TRS matrices; D and M switch between the two.
 */
using System.Collections.Generic;
using UnityEngine;

public class HierarchyTest : KGFObject
{
    // values
    public bool itsUseHierarchy = true;
    /// <summary>
    /// Total number of children CreateChild makes; at least one is always made, because the limit
    /// is checked only after the first child is added.
    /// </summary>
    public int itsMaxNumberOfChildren = 10;

    // private fields
    private int itsChildID = 0;
    private List<Transform> itsChildren = new();
    public Transform itsRoot;
    
    Vector3 itsPositionOffset;
    Vector3 itsRotationOffset;
    Vector3 itsScaleOffset;
    private bool itsUseDefaultTransforms = true;
    
    void Start()
    {        
        //just for testing the concept generate some children to hierarchy test
        CreateChild(itsRoot);
    }
     
    /// <summary>
    /// Recursive: each call adds child_N and then recurses until itsChildID reaches the limit. With
    /// itsUseHierarchy, every child is parented to the previous one, for example a depth-10 chain;
    /// otherwise all are siblings under itsRoot.
    /// </summary>
    public void CreateChild(Transform theParent)
    {
        // just for original concept testing with just a bunch of children in heirarchy
        var myChild = new GameObject("child_" + itsChildID).transform;
        myChild.SetParent(theParent);
        myChild.transform.localPosition = Vector3.zero;
        myChild.transform.localRotation = Quaternion.identity;
        myChild.transform.localScale = Vector3.one;
        itsChildren.Add(myChild);
        
        itsChildID++;
        if (itsChildID < itsMaxNumberOfChildren)
        {
            if (itsUseHierarchy)
            {
                CreateChild(myChild);
            }
            else
            {
                CreateChild(itsRoot);
            }
        }
    }
    
    /// <summary>
    /// Runs the selected mode before reading the keys, so a switch takes effect on the next frame.
    /// </summary>
    public void Update()
    {
        if (itsUseDefaultTransforms)
        {
            DoDefaultTransforms();
        }
        else
        {
            DoMatrixTransforms();
        }

        // switch between testing options
        if(Input.GetKeyDown(KeyCode.D))
        {
            itsUseDefaultTransforms = true;
        }
        if (Input.GetKeyDown(KeyCode.M))
        {
            itsUseDefaultTransforms = false;
        }
    }

    private void DoDefaultTransforms()
    {
        // The offsets grow by 0.1 per axis each frame; every child gets the same local position,
        // and its rotation and scale build up on top of the previous frame's values.
        itsPositionOffset += new Vector3(.1f, .1f, .1f);
        itsRotationOffset += new Vector3(.1f, .1f, .1f);
        itsScaleOffset += new Vector3(.1f, .1f, .1f);

        foreach(var child in itsChildren)
        {
            //hardcoded transform test
            child.localPosition = itsPositionOffset;
            child.localRotation = child.localRotation * Quaternion.Euler(itsRotationOffset);
            child.localScale = child.localScale + itsScaleOffset;
        }
    }

    private void DoMatrixTransforms()
    {
        itsPositionOffset += new Vector3(.1f, .1f, .1f);
        itsRotationOffset += new Vector3(.1f, .1f, .1f);
        itsScaleOffset += new Vector3(.1f, .1f, .1f);
        
        // default(Matrix4x4) is all zeros, so SetTRS is needed to start from identity.
        Matrix4x4 myMatrix = default(Matrix4x4);
        myMatrix.SetTRS(Vector3.zero, Quaternion.identity, Vector3.one);
        
        foreach (var child in itsChildren)
        {
            Matrix4x4 mySubMatrix = default(Matrix4x4);
            mySubMatrix.SetTRS(itsPositionOffset, Quaternion.Euler(itsRotationOffset), itsScaleOffset);
            // One TRS matrix per child, built from the same growing offsets, is multiplied onto
            // myMatrix in child order.
            myMatrix *= mySubMatrix;
        }
    }
}
