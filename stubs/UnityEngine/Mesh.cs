// Stand-in for Unity (UnityEngine.Mesh): mesh data held as Unity holds it (vertices, normals, colours,
// uv channels, triangles per sub-mesh, index format) and bounds, set or recalculated from the vertices.
// Arrays are copied in and out, as Unity's properties do. Nothing is uploaded anywhere.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] itsVertices = new Vector3[0];
        private Vector3[] itsNormals = new Vector3[0];
        private Color[] itsColors = new Color[0];
        private Vector2[][] itsUVs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        private List<int[]> itsSubMeshes = new List<int[]> { new int[0] };
        private Bounds itsBounds;

        public Mesh()
        {
        }

        public IndexFormat indexFormat { get; set; }

        public int vertexCount { get { return itsVertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])itsVertices.Clone(); }
            set { itsVertices = Copy(value); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])itsNormals.Clone(); }
            set { itsNormals = Copy(value); }
        }

        public Color[] colors
        {
            get { return (Color[])itsColors.Clone(); }
            set { itsColors = Copy(value); }
        }

        public Vector2[] uv { get { return GetUVChannel(0); } set { itsUVs[0] = Copy(value); } }
        public Vector2[] uv2 { get { return GetUVChannel(1); } set { itsUVs[1] = Copy(value); } }
        public Vector2[] uv3 { get { return GetUVChannel(2); } set { itsUVs[2] = Copy(value); } }

        // All sub-meshes' triangles; setting them makes one sub-mesh and recalculates the bounds.
        public int[] triangles
        {
            get
            {
                List<int> anAll = new List<int>();
                foreach (int[] aSubMesh in itsSubMeshes) anAll.AddRange(aSubMesh);
                return anAll.ToArray();
            }
            set
            {
                // No index is checked against the vertex count here. Unity refuses triangles that
                // point past the last vertex and logs an error instead of setting them.
                itsSubMeshes = new List<int[]> { Copy(value) };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return itsSubMeshes.Count; }
            set
            {
                while (itsSubMeshes.Count < value) itsSubMeshes.Add(new int[0]);
                if (value < itsSubMeshes.Count) itsSubMeshes.RemoveRange(value, itsSubMeshes.Count - value);
            }
        }

        public Bounds bounds { get { return itsBounds; } set { itsBounds = value; } }

        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh); }

        // Sets one sub-mesh's triangles and recalculates the bounds, as Unity does by default.
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= itsSubMeshes.Count)
            {
                throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            }
            // This overload also has no check of the indices against the vertex count, unlike
            // Unity, which rejects out-of-range indices with an error.
            itsSubMeshes[submesh] = Copy(triangles);
            RecalculateBounds();
        }

        public int[] GetTriangles(int submesh) { return (int[])itsSubMeshes[submesh].Clone(); }

        public void RecalculateBounds()
        {
            if (itsVertices.Length == 0)
            {
                itsBounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds aBounds = new Bounds(itsVertices[0], Vector3.zero);
            foreach (Vector3 aVertex in itsVertices) aBounds.Encapsulate(aVertex);
            itsBounds = aBounds;
        }

        // Face normals of the triangles, summed per vertex and normalised.
        public void RecalculateNormals()
        {
            Vector3[] aNormals = new Vector3[itsVertices.Length];
            foreach (int[] aSubMesh in itsSubMeshes)
            {
                for (int i = 0; i + 2 < aSubMesh.Length; i += 3)
                {
                    Vector3 a = itsVertices[aSubMesh[i]], b = itsVertices[aSubMesh[i + 1]], c = itsVertices[aSubMesh[i + 2]];
                    Vector3 aFaceNormal = Vector3.Cross(b - a, c - a);
                    aNormals[aSubMesh[i]] += aFaceNormal;
                    aNormals[aSubMesh[i + 1]] += aFaceNormal;
                    aNormals[aSubMesh[i + 2]] += aFaceNormal;
                }
            }
            for (int i = 0; i < aNormals.Length; i++) aNormals[i] = aNormals[i].normalized;
            itsNormals = aNormals;
        }

        /// <summary>
        /// Empty here. In Unity this is only a hint for how the mesh's buffers are kept, so no data
        /// changes either way.
        /// </summary>
        public void MarkDynamic()
        {
        }

        public void Clear()
        {
            itsVertices = new Vector3[0];
            itsNormals = new Vector3[0];
            itsColors = new Color[0];
            for (int i = 0; i < itsUVs.Length; i++) itsUVs[i] = new Vector2[0];
            itsSubMeshes = new List<int[]> { new int[0] };
            itsBounds = default(Bounds);
        }

        private Vector2[] GetUVChannel(int theChannel) { return (Vector2[])itsUVs[theChannel].Clone(); }

        private static T[] Copy<T>(T[] theArray) { return theArray == null ? new T[0] : (T[])theArray.Clone(); }
    }
}
