/*
 * Shows a texture on a unit quad scene node, with a child object on the collider layer that holds
 * the same mesh for a mesh collider. Two material property blocks carry the texture: one with the
 * desaturated alpha and one with the untouched global alpha, and UpdateAlpha refreshes both.
 * CalculateScaling sizes the quad against the world size from the texture's aspect ratio.
 * Destroying the node also destroys the texture and mesh it holds.
 */
using System;
using UnityEngine;

public class TTSceneGraphImage : TTSceneGraphNode
{
    MaterialPropertyBlock itsOriginalMaterialProperties;
    MaterialPropertyBlock itsMaterialProperties;
    Texture2D itsTexture;
    Mesh itsMesh;
    MeshFilter itsMeshFilterCollider;
    Transform itsTransformCollider;
    Collider itsCollider;
    TTSceneGraphLayerManager itsLayerManager;

    public TTSceneGraphImage(Guid theID, Texture2D theTexture, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : base(theID, false, "image", true, theSceneGraph, theUniverse)
    {
        itsIsImportantForDepth = false;
        itsLayerManager = KGFAccessor.GetObject<TTSceneGraphLayerManager>();

        //Create texture properties.
        itsMaterialProperties = new MaterialPropertyBlock();
        itsMaterialProperties.SetTexture("_MainTex", theTexture);

        itsOriginalMaterialProperties = new MaterialPropertyBlock();
        itsOriginalMaterialProperties.SetTexture("_MainTex", theTexture);

        itsTexture = theTexture;

        //Create the mesh.
        itsMesh = new Mesh();

        // The quad spans -0.5 to 0.5 in x and y, so the node's scale equals its size in world
        // units and the centre is the pivot. UVs map the corners to 0..1, and the normals face -z.
        Vector3[] vertices = new Vector3[4];
        vertices[0] = new Vector3(-0.5f, -0.5f, 0);
        vertices[1] = new Vector3(-0.5f, 0.5f, 0);
        vertices[2] = new Vector3(0.5f, 0.5f, 0);
        vertices[3] = new Vector3(0.5f, -0.5f, 0);
        itsMesh.vertices = vertices;

        Vector2[] uv = new Vector2[4];
        uv[0] = new Vector2(0, 0);
        uv[1] = new Vector2(0, 1);
        uv[2] = new Vector2(1, 1);
        uv[3] = new Vector2(1, 0);
        itsMesh.uv = uv;

        Vector3[] normals = new Vector3[4];
        normals[0] = new Vector3(0, 0, -1);
        normals[1] = new Vector3(0, 0, -1);
        normals[2] = new Vector3(0, 0, -1);
        normals[3] = new Vector3(0, 0, -1);
        itsMesh.normals = normals;

        // Two triangles, 0-1-2 and 0-2-3, cover the quad.
        int[] triangles = new int[6];
        triangles[0] = 0; triangles[1] = 1; triangles[2] = 2;
        triangles[3] = 0; triangles[4] = 2; triangles[5] = 3;
        itsMesh.triangles = triangles;

        itsMesh.RecalculateBounds();

        //Create the collider readable mesh.
        itsTransformCollider = (new GameObject("mesh_collider")).transform;
        itsTransformCollider.SetParent(GetTransform());

        itsTransformCollider.localPosition = Vector3.zero;
        itsTransformCollider.localRotation = Quaternion.identity;
        itsTransformCollider.localScale = Vector3.one;

        itsTransformCollider.gameObject.layer = TTSceneGraphLayerManager.itsRenderLayerCollider;
        itsMeshFilterCollider = itsTransformCollider.gameObject.AddComponent<MeshFilter>();
        itsMeshFilterCollider.mesh = itsMesh;
        RefreshPhysicsComponents();
    }

    /// <summary>
    /// Replaces any existing collider immediately so two colliders never coexist. It then toggles
    /// the object inactive and active again, and leaves the new collider disabled until
    /// ActivateCollider(true) is called.
    /// </summary>
    void RefreshPhysicsComponents()
    {
        if(itsCollider != null)
            GameObject.DestroyImmediate(itsCollider);
        
        itsCollider = itsMeshFilterCollider.gameObject.AddComponent<MeshCollider>();
        GetGameObject().SetActive(false);
        GetGameObject().SetActive(true);
        ActivateCollider(false);
    }

    /// <summary>
    /// Toggles collider on or off.
    /// </summary>
    public void ActivateCollider(bool theActivate)
    {
        if (itsCollider != null)
            itsCollider.enabled = theActivate;
    }

    /// <summary>
    /// Gets the texture.
    /// </summary>
    public Texture2D GetTexture()
    {
        return itsTexture;
    }

    public Mesh GetMesh()
    {
        return itsMesh;
    }

    /// <summary>
    /// Gets the material properties.
    /// </summary>
    public MaterialPropertyBlock GetMaterialProperties()
    {
        return itsMaterialProperties;
    }

    /// <summary>
    /// Gets the undesatured material properties.
    /// </summary>
    public MaterialPropertyBlock GetOriginalMaterialProperties()
    {
        return itsOriginalMaterialProperties;
    }

    /// <summary>
    /// Updates his item's alpha in the image and the original image.
    /// </summary>
    public void UpdateAlpha()
    {
        // Has to be called again whenever alpha changes, because the blocks only hold the values
        // written here.
        itsMaterialProperties.SetFloat("_Alpha", GetDesaturatedAlpha());
        itsOriginalMaterialProperties.SetFloat("_Alpha", GetAlphaGlobal());
    }

    /// <summary>
    /// Fits the quad to a third of the world while keeping the texture's aspect. Textures narrower
    /// than recordAspect take a third of the world height; others take a third of the world width.
    /// For example, a 1000 by 500 texture (aspect 2) gets a width of WorldSize.x / 3 and half that
    /// as height.
    /// </summary>
    public void CalculateScaling()
    {
        TTUniverse universe = KGFAccessor.GetObject<TTUniverse>();
        KGFAccessor.GetObject<TTCameraManager>().GetCameraGraphics();

        float planeSize = 1.0f / 3.0f;
        float imageAspect = (float)itsTexture.width / (float)itsTexture.height; //Get the aspect ratio of the current image.
        float recordAspect = 1.001302f;

        //Create a scale vector for the image so it will fill the screen at all times.
        //Compare the image aspect ratio against the current canvas aspect ratio to decide if we should focus on width or height for defining the element size in the world.
        if (imageAspect < recordAspect)
        {
            GetTransform().localScale = new Vector3(planeSize * universe.WorldSize.y * imageAspect, planeSize * universe.WorldSize.y, 1.0f);
        }
        else
        {
            GetTransform().localScale = new Vector3(planeSize * universe.WorldSize.x, planeSize * universe.WorldSize.x / imageAspect, 1.0f);
        }
    }

    public override Color GetGizmoColor()
    {
        return Color.yellow;
    }

    public override Bounds? CalculateBounds()
    {
        // Mesh bounds are local to the quad, so they are transformed by the node's transform into
        // world space.
        return TransformBounds(GetTransform(), itsMesh.bounds);
    }

    public void SetMaterialColor(Color theColor)
    {
        itsMaterialProperties.SetColor("_Color", theColor);
    }

    protected override void DestroyStuff()
    {
        // The texture and mesh are destroyed with the node, so a texture passed to the constructor
        // must not be used elsewhere afterwards.
        GameObject.Destroy(itsTexture);
        GameObject.Destroy(itsMesh);
        base.DestroyStuff();
    }

    /// <summary>
    /// Samples world points across the rect with a step of the rect size divided by pixelSize and
    /// maps each point into theTransformBack's local space. Adding 0.5 turns the quad's -0.5..0.5
    /// range into UV coordinates. For points inside the quad it reads the bilinear texel and
    /// returns true at the first alpha above 0.1.
    /// </summary>
    bool GetAreVisibleImagePixelsInRect(Transform theTransformBack, Texture2D theTexture, Rect theRectCheckWorld)
    {
        float pixelSize = 1.0f;
        float stepX = theRectCheckWorld.size.x / pixelSize;
        float stepY = theRectCheckWorld.size.y / pixelSize;

        for (float i = theRectCheckWorld.xMin; i < theRectCheckWorld.xMax; i += stepX)
            for (float j = theRectCheckWorld.yMin; j < theRectCheckWorld.yMax; j += stepY)
            {
                Vector3 aVertexWorld = new Vector3(i, j, 0);
                
                var aPostWorldToBack = theTransformBack.worldToLocalMatrix;
                Vector2 aVertexModel = (Vector2)aPostWorldToBack.MultiplyPoint(aVertexWorld) + Vector2.one * 0.5f;

                if (aVertexModel.x >= 0 && aVertexModel.x <= 1 && aVertexModel.y >= 0 && aVertexModel.y <= 1)
                {
                    float u = aVertexModel.x;
                    float v = aVertexModel.y;
                    var aPixelColor = theTexture.GetPixelBilinear(u, v);
                    float pixelAlpha = aPixelColor.a;

                    if (pixelAlpha > 0.1f)
                        return true;
                }
            }

        return false;
    }
}
