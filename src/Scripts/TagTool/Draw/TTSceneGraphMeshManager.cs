/*
 * Draws editor gizmos for each scene graph mesh during play mode. The scene graph is looked up in
 * Start, so nothing is drawn before Start runs.
 */
using KGF;
using UnityEngine;

/// <summary>
/// Draws the gizmos of the scene graph meshes.
/// </summary>
public class TTSceneGraphMeshManager : KGFObject
{
    private TTSceneGraph itsSceneGraph;

    private void Start()
    {
        itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
    }

    private void OnDrawGizmos()
    {
        if (Application.isPlaying && itsSceneGraph != null)
        {
            foreach (TTSceneGraphMesh aSceneGraphMesh in itsSceneGraph.GetSceneGraphMeshes().Values)
            {
                aSceneGraphMesh.DrawGizmos();
            }
        }
    }
}
