/*
 * Holds a transform, mesh, mesh and trail renderers, and a color together, with no behavior.
 */
using UnityEngine;

public class Aim
{
    public Transform Transform;
    public MeshRenderer MeshRenderer;
    public Mesh Mesh;
    public TrailRenderer TrailRenderer;
    public Color Color;
}
