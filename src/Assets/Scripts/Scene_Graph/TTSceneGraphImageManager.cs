/*
 * Creates image nodes from raw file bytes and attaches them under a layer's animations node, then
 * refreshes the layer's bounds. Unless a project is being loaded, it also refreshes that layer's
 * snapshot. OnDrawGizmos draws each image's gizmos in play mode.
 */
using System;
using UnityEngine;

public class TTSceneGraphImageManager : KGFObject
{
    // Public

    public Texture2D itsPhotoTexture;

    // Private

    private TTSceneGraph itsSceneGraph;
    private TTUniverse itsUniverse;
    private TTSnapshotManager itsSnapShotManager;

    // Start is called before the first frame update
    void Start()
    {
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
        itsUniverse = KGFAccessor.GetObject<TTUniverse>();
        itsSnapShotManager = KGFAccessor.GetObject<TTSnapshotManager>();
    }

    private void OnDrawGizmos()
    {
        if (Application.isPlaying && itsSceneGraph != null)
        {
            foreach (TTSceneGraphImage image in itsSceneGraph.GetSceneGraphImages().Values)
            {
                image.DrawGizmos();
            }
        }
    }

    /// <summary>
    /// The layer must already be registered under theLayerID.
    /// </summary>
    public void CreateImage(Guid theImageID, Guid theLayerID, byte[] theFileContent, Boolean theIsLoadCommand)
    {
        TTSceneGraphLayer layer = itsSceneGraph.GetSceneGraphLayer(theLayerID);

        // Clones the assigned template texture, then Texture2D.LoadImage replaces the clone's
        // contents and size with the decoded PNG or JPG bytes.
        Texture2D newTexture = Instantiate(itsPhotoTexture) as Texture2D;
        newTexture.LoadImage(theFileContent);

        TTSceneGraphImage image = new TTSceneGraphImage(theImageID, newTexture, itsSceneGraph, itsUniverse);
        itsSceneGraph.AddSceneGraphImage(image);
        image.SetParent(layer.GetNodeAnimations());

        // The transform is reset before CalculateScaling so the scaling starts from identity.
        image.SetTransformToIdentity();
        image.CalculateScaling();
        layer.AddImage(image);

        layer.CalculateBounds();

        // Snapshots are skipped during load commands.
        if(!theIsLoadCommand)
        {
            itsSnapShotManager.UpdateSnapshotForNode(theLayerID);
        }
    }
}
