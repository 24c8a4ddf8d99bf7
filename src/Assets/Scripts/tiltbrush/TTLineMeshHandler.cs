//-------------------------------------------------------------------------
// TTLineMeshHandler.cs
//-------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the meshes of a stroke (TTSceneGraphLine) from its line points.
/// While the stroke is drawn, every segment between two points gets a submesh (a quad from the
/// points' vertex1/vertex2). When the stroke is finished, one final mesh holds the strip of all
/// points shown, and round caps close its start and its end if the stroke has endings.
/// A stroke of a single point is a dot: a disc of the point's thickness.
/// Meshes are in the local space of the line's transform.
/// </summary>
public class TTLineMeshHandler
{
	private Transform itsTransform;
	private bool itsHasStartEnding;
	private bool itsIsLine;

	private List<Mesh> itsSubmeshes = new List<Mesh>();
	private Mesh itsMesh;
	private Mesh itsMeshStartCap;
	private Mesh itsMeshEndCap;
	private bool itsIsFinalMeshActive;
	private bool itsIsStartCapActive;

	// the points the final mesh was built from
	private List<TTLinePoint> itsFinishedPoints;

	private const int itsCapSegments = 8;
	private const int itsDotSegments = 16;

	/// <summary>
	/// Initializes a new instance of the <see cref="TTLineMeshHandler"/> class.
	/// </summary>
	/// <param name="theTransform">the transform of the line node</param>
	/// <param name="theHasStartEnding">if set to <c>true</c> the finished stroke gets round caps at its start and end.</param>
	public TTLineMeshHandler(Transform theTransform, bool theHasStartEnding)
	{
		itsTransform = theTransform;
		itsHasStartEnding = theHasStartEnding;
	}

	/// <summary>
	/// Sets whether the points form a line (two points or more) or a dot.
	/// A finished dot that becomes a line loses its dot mesh, so the next finish builds the line.
	/// </summary>
	/// <param name="theIsLine">true for a line</param>
	/// <param name="theLoadingMode">true while loading: no submeshes are built then, the mesh is built when the line is finished</param>
	public void SetIsLine(bool theIsLine, bool theLoadingMode)
	{
		// Only a finished dot switching to a line is unfinished, so a later FinishMesh builds
		// strip geometry instead of the old disc.
		if (theIsLine && !itsIsLine && itsMesh != null)
		{
			UnFinishMesh();
		}
		itsIsLine = theIsLine;
	}

	public bool GetIsLine()
	{
		return itsIsLine;
	}

	/// <summary>
	/// Builds the submeshes of the segments that have none yet.
	/// </summary>
	/// <param name="thePoints">the interpolated points with their vertices</param>
	public void RebuildLineSubMeshes(List<TTLinePoint> thePoints)
	{
		// An empty list gives 0 segments, not -1.
		int aSegmentCount = Math.Max(0, thePoints.Count - 1);

		// Segments already built are kept as they are; only surplus ones at the end are destroyed.
		while (itsSubmeshes.Count > aSegmentCount)
		{
			UnityEngine.Object.Destroy(itsSubmeshes[itsSubmeshes.Count - 1]);
			itsSubmeshes.RemoveAt(itsSubmeshes.Count - 1);
		}

		for (int i = itsSubmeshes.Count; i < aSegmentCount; i++)
		{
			// Each segment is points i and i+1: 4 vertices and 6 indices.
			itsSubmeshes.Add(CreateStripMesh(thePoints, i, 2, "_segment" + i));
		}
	}

	/// <summary>
	/// Builds the final mesh (and the caps) from the given points and drops the submeshes.
	/// </summary>
	/// <param name="thePoints">the interpolated points of a line, or the single point of a dot</param>
	/// <param name="theNumberOfPointsToRender">number of control points shown, negative for all</param>
	public void FinishMesh(List<TTLinePoint> thePoints, int theNumberOfPointsToRender)
	{
		DestroySubmeshes();
		// Copies the list, not the points, so later changes to the caller's list don't reach a
		// rebuild.
		itsFinishedPoints = new List<TTLinePoint>(thePoints);
		BuildFinalMeshes(theNumberOfPointsToRender);
	}

	/// <summary>
	/// Removes the final mesh and the caps.
	/// </summary>
	public void UnFinishMesh()
	{
		DestroyFinalMeshes();
		itsFinishedPoints = null;
	}

	public void DestroyAllMeshes()
	{
		DestroySubmeshes();
		UnFinishMesh();
	}

	/// <summary>
	/// Shows only the first control points of the finished stroke: its final mesh is built again from them.
	/// </summary>
	/// <param name="thePoints">the interpolated points of a line, null for a dot</param>
	/// <param name="theNumberOfPointsToRender">number of control points shown, negative for all</param>
	public void SetNumberOfPointsToDisplay(List<TTLinePoint> thePoints, int theNumberOfPointsToRender)
	{
		if (itsMesh == null)
		{
			return;
		}
		if (thePoints != null)
		{
			// Null keeps the stored points, as a dot has just one.
			itsFinishedPoints = new List<TTLinePoint>(thePoints);
		}
		BuildFinalMeshes(theNumberOfPointsToRender);
	}

	public bool HasFinalMesh()
	{
		return itsMesh != null;
	}

	public bool IsFinalMeshActive()
	{
		return itsMesh != null && itsIsFinalMeshActive;
	}

	public bool IsStartCapsActive()
	{
		return itsMeshStartCap != null && itsIsStartCapActive;
	}

	/// <summary>
	/// Whether the stroke is closed by caps (given with the line's creation).
	/// </summary>
	public bool IsEndCapsActive()
	{
		return itsHasStartEnding;
	}

	/// <summary>
	/// Gets the vertex count of the final mesh, without the submeshes.
	/// </summary>
	public int GetVertexCount()
	{
		if (itsMesh == null)
		{
			return 0;
		}
		return itsMesh.vertices.Length;
	}

	public Mesh GetMesh()
	{
		return itsMesh;
	}

	public Mesh GetMeshStartCap()
	{
		return itsMeshStartCap;
	}

	public Mesh GetMeshEndCap()
	{
		return itsMeshEndCap;
	}

	public List<Mesh> GetSubmeshes()
	{
		return itsSubmeshes;
	}

	/// <summary>
	/// Gets the local bounds of the stroke's geometry: the final mesh and caps, or the submeshes while drawing.
	/// </summary>
	public Bounds GetBounds()
	{
		List<Mesh> aMeshes = new List<Mesh>();
		// While a final mesh exists, the submeshes are ignored.
		if (itsMesh != null)
		{
			aMeshes.Add(itsMesh);
			if (itsMeshStartCap != null)
			{
				aMeshes.Add(itsMeshStartCap);
			}
			if (itsMeshEndCap != null)
			{
				aMeshes.Add(itsMeshEndCap);
			}
		}
		else
		{
			aMeshes.AddRange(itsSubmeshes);
		}

		bool aHasBounds = false;
		Bounds aBounds = new Bounds(Vector3.zero, Vector3.zero);
		foreach (Mesh aMesh in aMeshes)
		{
			// Empty meshes are skipped so their zero bounds at the origin don't enlarge the
			// result. If every mesh is empty, zero-size bounds at the origin are returned.
			if (aMesh.vertices.Length == 0)
			{
				continue;
			}
			if (!aHasBounds)
			{
				aBounds = aMesh.bounds;
				aHasBounds = true;
			}
			else
			{
				aBounds.Encapsulate(aMesh.bounds);
			}
		}
		return aBounds;
	}

	//-------------------------------------------------------------------------
	// building
	//-------------------------------------------------------------------------

	private void BuildFinalMeshes(int theNumberOfPointsToRender)
	{
		DestroyFinalMeshes();
		// With no points, no final mesh exists afterwards and HasFinalMesh is false.
		if (itsFinishedPoints == null || itsFinishedPoints.Count == 0)
		{
			return;
		}

		if (!itsIsLine)
		{
			itsMesh = CreateDotMesh(itsFinishedPoints[0], "_dot");
			// A dot is shown unless 0 points are asked for; a negative count means all.
			itsIsFinalMeshActive = theNumberOfPointsToRender != 0;
			return;
		}

		List<TTLinePoint> aPoints = GetPointsToRender(itsFinishedPoints, theNumberOfPointsToRender);
		// With fewer than two points there is no strip, but an empty mesh is still made.
		// HasFinalMesh stays true, so SetNumberOfPointsToDisplay can later rebuild with more
		// points, since it returns early while itsMesh is null.
		itsIsFinalMeshActive = aPoints.Count >= 2;
		if (!itsIsFinalMeshActive)
		{
			itsMesh = CreateMesh(new Vector3[0], new Vector2[0], new Color[0], new int[0], "_mesh");
			return;
		}

		itsMesh = CreateStripMesh(aPoints, 0, aPoints.Count, "_mesh");

		if (itsHasStartEnding)
		{
			int aLast = aPoints.Count - 1;
			// The direction runs from the second point to the first, away from the stroke, so the
			// half disc lies outside the strip's start.
			itsMeshStartCap = CreateCapMesh(aPoints[0], aPoints[0].itsPosition - aPoints[1].itsPosition, "_startcap");
			itsMeshEndCap = CreateCapMesh(aPoints[aLast], aPoints[aLast].itsPosition - aPoints[aLast - 1].itsPosition, "_endcap");
			// The end cap bulges the opposite way from the start cap, so its fan turns the other
			// way round. Reversing its index order gives it the same winding as the start cap.
			int[] anEndCapTriangles = itsMeshEndCap.triangles;
			Array.Reverse(anEndCapTriangles);
			itsMeshEndCap.triangles = anEndCapTriangles;
			itsIsStartCapActive = true;
		}
	}

	/// <summary>
	/// The points up to the given number of control (not interpolated) points, all for a negative number.
	/// </summary>
	private List<TTLinePoint> GetPointsToRender(List<TTLinePoint> thePoints, int theNumberOfPointsToRender)
	{
		if (theNumberOfPointsToRender < 0)
		{
			return thePoints;
		}

		List<TTLinePoint> aPoints = new List<TTLinePoint>();
		int aControlPoints = 0;
		foreach (TTLinePoint aPoint in thePoints)
		{
			// Stops at the first point past the requested count of control points. For example, C
			// I I C I C with a count of 2 gives C I I C, and the interpolated point after the
			// second C is left out. A count of 0 gives no points.
			if (aControlPoints >= theNumberOfPointsToRender)
			{
				break;
			}
			aPoints.Add(aPoint);
			if (!aPoint.itsIsInterPolated)
			{
				aControlPoints++;
			}
		}
		return aPoints;
	}

	/// <summary>
	/// A strip of quads through vertex1 and vertex2 of the points theStart .. theStart + theCount - 1.
	/// </summary>
	private Mesh CreateStripMesh(List<TTLinePoint> thePoints, int theStart, int theCount, string theName)
	{
		Vector3[] aVertices = new Vector3[theCount * 2];
		Vector2[] aUVs = new Vector2[theCount * 2];
		Color[] aColors = new Color[theCount * 2];
		int[] aTriangles = new int[(theCount - 1) * 6];

		for (int i = 0; i < theCount; i++)
		{
			TTLinePoint aPoint = thePoints[theStart + i];
			// u runs from 0 to 1 along the strip; with 5 points, point 2 gets 0.5. A single point
			// gets 0, which avoids dividing by zero.
			float aU = theCount > 1 ? (float)i / (theCount - 1) : 0f;
			aVertices[i * 2] = aPoint.itsVertex1;
			aVertices[i * 2 + 1] = aPoint.itsVertex2;
			aUVs[i * 2] = new Vector2(aU, 0f);
			aUVs[i * 2 + 1] = new Vector2(aU, 1f);
			aColors[i * 2] = aPoint.itsColor;
			aColors[i * 2 + 1] = aPoint.itsColor;
		}

		for (int i = 0; i < theCount - 1; i++)
		{
			int aVertex = i * 2;
			int aTriangle = i * 6;
			// Two triangles per quad, (v, v+2, v+1) and (v+1, v+2, v+3), with the same winding.
			// vertex1 is at even indices and vertex2 at odd ones.
			aTriangles[aTriangle] = aVertex;
			aTriangles[aTriangle + 1] = aVertex + 2;
			aTriangles[aTriangle + 2] = aVertex + 1;
			aTriangles[aTriangle + 3] = aVertex + 1;
			aTriangles[aTriangle + 4] = aVertex + 2;
			aTriangles[aTriangle + 5] = aVertex + 3;
		}

		return CreateMesh(aVertices, aUVs, aColors, aTriangles, theName);
	}

	/// <summary>
	/// A half disc at the point from its vertex1 to its vertex2, bulging in the given direction.
	/// </summary>
	private Mesh CreateCapMesh(TTLinePoint thePoint, Vector3 theDirection, string theName)
	{
		Vector3 aCenter = thePoint.itsPosition;
		Vector3 aSide = thePoint.itsVertex1 - aCenter;
		// Scaled to the half-width at the point, so the cap's radius matches the strip there.
		Vector3 aOut = theDirection.normalized * aSide.magnitude;
		return CreateFanMesh(aCenter, aSide, aOut, Mathf.PI, itsCapSegments, thePoint.itsColor, theName);
	}

	/// <summary>
	/// A disc of the point's thickness around the point.
	/// </summary>
	private Mesh CreateDotMesh(TTLinePoint thePoint, string theName)
	{
		// The disc lies in the local XY plane.
		float aRadius = thePoint.itsThickness / 2f;
		return CreateFanMesh(thePoint.itsPosition, new Vector3(aRadius, 0f, 0f), new Vector3(0f, aRadius, 0f), 2f * Mathf.PI, itsDotSegments, thePoint.itsColor, theName);
	}

	/// <summary>
	/// A triangle fan around the center over the angle, from theAxisA towards theAxisB.
	/// </summary>
	private Mesh CreateFanMesh(Vector3 theCenter, Vector3 theAxisA, Vector3 theAxisB, float theAngle, int theSegments, Color theColor, string theName)
	{
		// Center plus theSegments + 1 rim points, because the rim includes both ends of the arc. A
		// dot has 16 segments, so 18 vertices and 48 indices, and its first and last rim points
		// coincide.
		Vector3[] aVertices = new Vector3[theSegments + 2];
		Vector2[] aUVs = new Vector2[theSegments + 2];
		Color[] aColors = new Color[theSegments + 2];
		int[] aTriangles = new int[theSegments * 3];

		aVertices[0] = theCenter;
		aUVs[0] = new Vector2(0.5f, 0.5f);
		aColors[0] = theColor;
		for (int i = 0; i <= theSegments; i++)
		{
			float anAngle = theAngle * i / theSegments;
			float aCos = Mathf.Cos(anAngle);
			float aSin = Mathf.Sin(anAngle);
			aVertices[i + 1] = theCenter + theAxisA * aCos + theAxisB * aSin;
			aUVs[i + 1] = new Vector2(0.5f + aCos * 0.5f, 0.5f + aSin * 0.5f);
			aColors[i + 1] = theColor;
		}
		for (int i = 0; i < theSegments; i++)
		{
			aTriangles[i * 3] = 0;
			aTriangles[i * 3 + 1] = i + 2;
			aTriangles[i * 3 + 2] = i + 1;
		}

		return CreateMesh(aVertices, aUVs, aColors, aTriangles, theName);
	}

	private Mesh CreateMesh(Vector3[] theVertices, Vector2[] theUVs, Color[] theColors, int[] theTriangles, string theName)
	{
		Mesh aMesh = new Mesh();
		aMesh.name = itsTransform.name + theName;
		aMesh.vertices = theVertices;
		aMesh.uv = theUVs;
		aMesh.colors = theColors;
		aMesh.triangles = theTriangles;
		aMesh.RecalculateBounds();
		return aMesh;
	}

	private void DestroySubmeshes()
	{
		foreach (Mesh aMesh in itsSubmeshes)
		{
			UnityEngine.Object.Destroy(aMesh);
		}
		itsSubmeshes.Clear();
	}

	private void DestroyFinalMeshes()
	{
		if (itsMesh != null)
		{
			UnityEngine.Object.Destroy(itsMesh);
			itsMesh = null;
		}
		if (itsMeshStartCap != null)
		{
			UnityEngine.Object.Destroy(itsMeshStartCap);
			itsMeshStartCap = null;
		}
		if (itsMeshEndCap != null)
		{
			UnityEngine.Object.Destroy(itsMeshEndCap);
			itsMeshEndCap = null;
		}
		itsIsFinalMeshActive = false;
		itsIsStartCapActive = false;
	}
}
