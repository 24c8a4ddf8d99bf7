/*
 * Represents a drawn mesh in the scene graph as a node. For physics, it adds a child
 * "mesh_collider" object that shares the same mesh and carries a MeshCollider. It also keeps two
 * material property blocks: one for the current rendering values and one for the original values.
 * Eraser meshes get no collider and report no bounds. The constructor creates the child object
 * before building the collider, and DestroyStuff releases the collider, mesh and filter before the
 * base teardown runs.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class TTSceneGraphMesh : TTSceneGraphNode
{
    private MaterialPropertyBlock itsMaterialProperties;
    private MaterialPropertyBlock itsOriginalMaterialProperties;
    private Mesh itsMesh;
    private MeshFilter itsMeshFilterCollider;
    private Collider itsCollider;
    private bool itsIsEraser;
    private TTSceneGraphLayerManager itsLayerManager;

    public TTSceneGraphMesh(Guid theNodeID, Mesh theMesh, bool theIsEraser,
                            TTSceneGraph theSceneGraph, TTUniverse theUniverse)
        : base(theNodeID, false, "mesh", false, theSceneGraph, theUniverse)
    {
        itsLayerManager = KGFAccessor.GetObject<TTSceneGraphLayerManager>();
        itsIsEraser = theIsEraser;
        itsMesh = theMesh;

        // The child sits at the identity local transform, so the collider lines up exactly with
        // the node's own mesh.
        Transform aMeshColliderTransform = new GameObject("mesh_collider").transform;
        aMeshColliderTransform.SetParent(GetTransform());
        aMeshColliderTransform.localPosition = Vector3.zero;
        aMeshColliderTransform.localRotation = Quaternion.identity;
        aMeshColliderTransform.localScale = Vector3.one;
        aMeshColliderTransform.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerCollider;

        itsMeshFilterCollider = aMeshColliderTransform.gameObject.AddComponent<MeshFilter>();
        itsMeshFilterCollider.sharedMesh = theMesh;

        itsMaterialProperties = new MaterialPropertyBlock();
        itsOriginalMaterialProperties = new MaterialPropertyBlock();

        // This must run after itsMeshFilterCollider is set. Because itsCollider is still null
        // here, a non-eraser's first collider starts disabled until ActivateCollider(true) is
        // called.
        RefreshPhysicsComponents();
    }

    public void ActivateCollider(bool theActivate)
    {
        // Erasers never get a collider, so this call does nothing for them.
        if (itsCollider != null)
        {
            itsCollider.enabled = theActivate;
        }
    }

    private void RefreshPhysicsComponents()
    {
        if (!itsIsEraser)
        {
            // The enabled state of any existing collider is carried over to its replacement.
            bool anActive = false;
            if (itsCollider != null)
            {
                anActive = itsCollider.enabled;
                // DestroyImmediate removes the old collider at once, before the new one is added
                // in the same call.
                UnityEngine.Object.DestroyImmediate(itsCollider);
            }

            itsCollider = itsMeshFilterCollider.gameObject.AddComponent<MeshCollider>();
            GetGameObject().SetActive(false);
            GetGameObject().SetActive(true);
            ActivateCollider(anActive);
        }
    }

    public Mesh GetMesh()
    {
        return itsMesh;
    }

    public MaterialPropertyBlock GetMaterialProperties()
    {
        return itsMaterialProperties;
    }

    public MaterialPropertyBlock GetOriginalMaterialProperties()
    {
        return itsOriginalMaterialProperties;
    }

    protected override void DestroyStuff()
    {
        UnityEngine.Object.Destroy(itsCollider);
        UnityEngine.Object.Destroy(itsMesh);
        UnityEngine.Object.Destroy(itsMeshFilterCollider.sharedMesh);
        UnityEngine.Object.Destroy(itsMeshFilterCollider);
        base.DestroyStuff();
    }

    public bool GetIsEraser()
    {
        return itsIsEraser;
    }

    // Almost all meshes are drawn white - it is the exception rather than the
    // rule that drawn meshes have a different color.
    public override Color GetGizmoColor()
    {
        return Color.white;
    }

    public override Bounds? CalculateBounds()
    {
        // Erasers return null, so they add no extent to any bounds calculation.
        if (!itsIsEraser)
        {
            // TransformBounds always produces axis-aligned bounds, which is all we can do here.
            return TransformBounds(GetTransform(), itsMesh.bounds);
        }
        return null;
    }

    public void SetMaterialColor(Color theColor)
    {
        itsMaterialProperties.SetColor("_Color", theColor);
    }

    /// <summary>
    /// The working block gets the desaturated alpha and the original block gets the global alpha,
    /// so call this again whenever those values change.
    /// </summary>
    public void UpdateAlpha()
    {
        itsMaterialProperties.SetFloat("_Alpha", GetDesaturatedAlpha());
        itsOriginalMaterialProperties.SetFloat("_Alpha", GetAlphaGlobal());
    }
}
