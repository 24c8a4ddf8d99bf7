//-------------------------------------------------------------------------
// TTLine.cs
//-------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tilt Brush line point
/// </summary>
public struct TTLinePoint
{
	public Vector3 itsPosition;
	public Color itsColor;
	public float itsThickness;
	public Vector3 itsVertex1;
	public Vector3 itsVertex2;
	public float itsTimeStamp;
	public bool itsIsInterPolated;

	/// <summary>
	/// Initializes a new instance of the <see cref="TTLinePoint"/> struct.
	/// </summary>
	/// <param name="thePosition"></param>
	/// <param name="theColor">in hsv color space</param>
	/// <param name="theThickness"></param>
	public TTLinePoint(Vector3 thePosition, Color theColor, float theThickness, float theTimeStamp, bool theIsInterpolated)
	{
		itsPosition = thePosition;
		itsColor = theColor;
		itsThickness = theThickness;
		itsVertex1 = Vector3.zero;
		itsVertex2 = Vector3.zero;
		itsIsInterPolated = theIsInterpolated;
		itsTimeStamp = theTimeStamp;
	}
}

//-------------------------------------------------------------------------
/// <summary>
/// Tilt Brush line node.
/// </summary>
public class TTSceneGraphLine : TTSceneGraphNode
{
	private TTSceneGraphLayer itsLayer;
	private List<TTLinePoint> itsPoints = new List<TTLinePoint>();
	private TTLineMeshHandler itsMeshHandler;
	private MaterialPropertyBlock itsMaterialProperties;
	private MaterialPropertyBlock itsOriginalMaterialProperties;
	private TTData.eBrush itsBrush;
	private bool itsIsFinished;
	private Shader itsShaderMaterialLine;
	private Shader itsShaderMaterialAlphaMask;

	private const int DisplayAllPoints = -1;

	//animation specific variables
	private Vector3 itsInterpolatedPoint;
	private int itsNumberOfPointsToBeALine = 2;
	private List<TTLinePoint> itsPointsInterpolated = new List<TTLinePoint>();
	private int itsNumberOfPointsToRender = DisplayAllPoints;
	private const float itsInterpolationCurveCut = 10f;

	//a double exponential filter for line alpha smoothing
	private DoubleExponentialFilterFloat itsFilterAlpha = new DoubleExponentialFilterFloat(0.2f);

	//-------------------------------
	//     Methods
	//-------------------------------

	/// <summary>
	/// Initializes a new instance of the <see cref="TTSceneGraphLine"/> class.
	/// </summary>
	/// <param name="theLayer">the parent layer of this line</param>
	/// <param name="theID">the id</param>
	/// <param name="theNormal">the surface normal</param>
	/// <param name="theHasStartEnding">if set to <c>true</c> line has a start ending.</param>
	/// <param name="theBrush">the brush</param>
	public TTSceneGraphLine(TTSceneGraphLayer theLayer, Guid theID, Vector3 theNormal, bool theHasStartEnding, TTData.eBrush theBrush, TTSceneGraph theSceneGraph, TTUniverse theUniverse, Shader theShaderMaterialLine, Shader theShaderMaterialAlphaMask) : base(theID, false, "line", false, theSceneGraph, theUniverse)
	{
		itsShaderMaterialLine = theShaderMaterialLine;
		itsShaderMaterialAlphaMask = theShaderMaterialAlphaMask;
		// Both property blocks must exist before SetMaterialColor writes into them at the end of
		// the constructor.
		itsMaterialProperties = new MaterialPropertyBlock();
		itsOriginalMaterialProperties = new MaterialPropertyBlock();

		// Name the game object with the same ID as the node ID for debugging
		if (theBrush == TTData.eBrush.eEraser)
		{
			GetGameObject().name = "eraser_" + theID.ToString();
		}
		itsLayer = theLayer;
		itsBrush = theBrush;
		itsMeshHandler = new TTLineMeshHandler(GetTransform(), theHasStartEnding);
		SetMaterialColor(itsLayer.GetColor());
	}

	/// <summary>
	/// Gets the vertex count for the current mesh without submeshes.
	/// </summary>
	/// <returns></returns>
	public int GetVertexCount()
	{
		return itsMeshHandler.GetVertexCount();
	}

	/// <summary>
	/// Gets the mesh of the end
	/// </summary>
	/// <returns>mesh of the end start</returns>
	public Mesh GetEndCapMesh()
	{
		return itsMeshHandler.GetMeshEndCap();
	}

	/// <summary>
	/// Gets the mesh of the start
	/// </summary>
	/// <returns>mesh of the start ending</returns>
	public Mesh GetStartCapMesh()
	{
		return itsMeshHandler.GetMeshStartCap();
	}

	/// <summary>
	/// Gets the submeshes of the line
	/// </summary>
	/// <returns>the complete submeshes of the line.</returns>
	public List<Mesh> GetSubMeshes()
	{
		return itsMeshHandler.GetSubmeshes();
	}

	/// <summary>
	/// gets the final mesh of the line
	/// </summary>
	/// <returns>the complete mesh of the line in 1 mesh</returns>
	public Mesh GetFinalMesh()
	{
		return itsMeshHandler.GetMesh();
	}

	/// <summary>
	/// gets the material property block of the line
	/// </summary>
	/// <returns>the material property of the mesh renderer</returns>
	public MaterialPropertyBlock GetMaterialProperties()
	{
		return itsMaterialProperties;
	}

	/// <summary>
	/// gets the intial material properies since the faceter will fade the lines otherwise because the shader is changed there for replay
	/// </summary>
	/// <returns></returns>
	public MaterialPropertyBlock GetOriginalMaterialProperties()
	{
		return itsOriginalMaterialProperties;
	}

	/// <summary>
	/// Determines if the line is a eraser.
	/// </summary>
	/// <returns>true if the line is an eraser stroke, else false</returns>
	public bool GetIsEraser()
	{
		return itsBrush == TTData.eBrush.eEraser;
	}

	/// <summary>
	/// gets the brush type of the line
	/// </summary>
	/// <returns></returns>
	public TTData.eBrush GetLineBrush()
	{
		return itsBrush;
	}

	/// <summary>
	/// sets the points depth info to the currently inserted node hierarchy
	/// </summary>
	/// <param name="theDepth"></param>
	public void SetPointDepth(float theDepth)
	{
		itsDepth = theDepth;
	}

	/// <summary>
	/// Sets the color of this line on its material.
	/// </summary>
	/// <param name="theColor"></param>
	public void SetMaterialColor(Color theColor)
	{
		itsMaterialProperties.SetColor("_Color", theColor);
	}

	/// <summary>
	/// Add a point to this linen node.
	/// Interpolation only works if AddPoint is called separately for every point
	/// CONTROL POINTS ARE PERMANENT, AND ARE INPUT POINTS - THEY ARE USED TO GENERATE THE INTERPOLATION POINTS
	/// every time a point gets added the mesh handler is rebuild unless you do a temporal interpolation
	/// </summary>
	/// <param name="thePoint">the point</param>
	/// <param name="theColor">in hsv color space</param>
	/// <param name="theThickness">the stroke thickness</param>
	public void AddPoint(Vector3 thePoint, Color theColor, float theThickness, float theTimeStamp, bool theSimpleMode = false, bool theLoadingMode = false)
	{
		// discard any modification in Z
		Vector3 lPoint = thePoint;
		lPoint.z = itsDepth;

		if (!GetIsEraser())
		{
			itsDepth -= TTDataStoreNodeDepthManager.itsPointThickness;
		}

		//get the actual color from the color sphere
		Color lColor = KGFUtility.HSL_to_RGB(theColor);

		// Only in simple mode with more than three points. The fade uses the two previous points,
		// since the new one is not appended yet, so it lags one point behind.
		if (itsPoints.Count > 3 & theSimpleMode)
		{
			float adaptedAlpha = AdaptColorByVelocity(itsPoints[itsPoints.Count - 2], itsPoints[itsPoints.Count - 1]);

			itsFilterAlpha.observe(adaptedAlpha);

			lColor.a *= itsFilterAlpha.predict();
		}

		TTLinePoint lPointLine = new TTLinePoint(lPoint, lColor, theThickness, theTimeStamp, false);
		itsPoints.Add(lPointLine);

		int lPointsCount = itsPoints.Count;

		//the mesh handler has to know if the current set is a line or a dot with no line yet
		if (lPointsCount == itsNumberOfPointsToBeALine)
		{
			itsMeshHandler.SetIsLine(true, theLoadingMode);
		}

		//we dont need this for the dotlaser and the simple mode
		if (!theLoadingMode)
		{
			//we need to add the first point for catmull interpolation
			if (lPointsCount <= 2)
			{
				// The first two control points go into the interpolated list unchanged, because no
				// four-point window exists yet. The third point adds nothing; the fourth fills the
				// segment from point 1 to point 2.
				AddPointInterpolated(itsPoints[lPointsCount - 1], false, true);
			}

			//we need to do recursive calculations so we get more points
			//in curves / edges.
			if (lPointsCount >= 4)
			{
				// Live drawing samples only the middle segment of the last four control points,
				// points[n-3] to points[n-2]. The interpolated list therefore trails the newest
				// control point by one, and Finish later rebuilds it from scratch.
				Vector3 lEndSegment = itsPoints[lPointsCount - 4].itsPosition - itsPoints[lPointsCount - 3].itsPosition;
				Vector3 lStartSegment = itsPoints[lPointsCount - 2].itsPosition - itsPoints[lPointsCount - 1].itsPosition;
				// Vector3.Angle is 0 to 180, so a segment gets 0 to 18 samples, one per 10 degrees
				// of turn, e.g. 35 degrees gives 3 samples at t = 1/3, 2/3 and 1. Below 10 degrees
				// the count truncates to 0 and is raised to 1, so the segment end is always added.
				int lPointsToInterpolate = (int)(Vector3.Angle(lEndSegment, lStartSegment) / itsInterpolationCurveCut);
				if (lPointsToInterpolate == 0)
				{
					lPointsToInterpolate = 1;
				}

				for (int i = 1; i < lPointsToInterpolate + 1; i++)
				{
					TTLinePoint lPointInterpolated = CatmullPointOnCurve(itsPoints[lPointsCount - 4],
																		 itsPoints[lPointsCount - 3],
																		 itsPoints[lPointsCount - 2],
																		 itsPoints[lPointsCount - 1],
																		 (1f / lPointsToInterpolate) * i,
																		 false);

					// At t = 1 the Catmull-Rom weights reduce to p2 alone, so the last sample lies
					// exactly on a control point and is flagged as not interpolated.
					if (i == lPointsToInterpolate)
					{
						//last interpolated point is already in the middle of two P1 and P2 points.
						AddPointInterpolated(lPointInterpolated, false, true);
					}
					else
					{
						AddPointInterpolated(lPointInterpolated, true, true);
					}
				}
			}
		}
	}

	private float AdaptColorByVelocity(TTLinePoint theLinePointPrevious, TTLinePoint theLinePointCurrent)
	{
		float lTimeBetweenPoints = Mathf.Abs(theLinePointPrevious.itsTimeStamp - theLinePointCurrent.itsTimeStamp);

		// Equal timestamps at the same position give 0/0 = NaN, which is treated as no movement.
		// Equal timestamps at different positions give infinity, which ends at the 0.2 floor after
		// clamping.
		float lMovementOfPoints = Vector3.Distance(theLinePointPrevious.itsPosition, theLinePointCurrent.itsPosition) / lTimeBetweenPoints;
		if (float.IsNaN(lMovementOfPoints))
		{
			lMovementOfPoints = 0f;
		}

		//assumption that the maximum distance between two points is 1000 so we can reduce the line alpha if the points are far away
		float lPointMaxDistance = 1000f;
		// Example: 500 units per time unit gives 0.5 and alpha factor 0.5; 800 or more reaches the
		// floor of 0.2.
		float lVelocityOfPoints = (lMovementOfPoints) / lPointMaxDistance;

		//we want to fade the lines if the velocity is high
		lVelocityOfPoints = 1f - lVelocityOfPoints;

		return Mathf.Clamp(lVelocityOfPoints, 0.2f, 1f);
	}

	/// <summary>
	/// Add a point to the interpolation list and create a submesh out of all points that are available from every submesh
	/// </summary>
	/// <param name="theLinePoint"></param>
	/// <param name="theIsInterpolated"></param>
	private void AddPointInterpolated(TTLinePoint theLinePoint, bool theIsInterpolated, bool theRebuildMesh)
	{
		// This changes only the local copy, never the caller's list entry, so control points in
		// itsPoints keep their own flag.
		theLinePoint.itsIsInterPolated = theIsInterpolated;

		itsPointsInterpolated.Add(theLinePoint);

		//always refresh the last point
		CalculateVerticesForPoint(ref itsPointsInterpolated, itsPointsInterpolated.Count);

		//only rebuild the submeshes if requested and there are enough points for a line
		if ((itsPointsInterpolated.Count >= itsNumberOfPointsToBeALine) & theRebuildMesh)
		{
			itsMeshHandler.RebuildLineSubMeshes(itsPointsInterpolated);
		}
	}

	/// <summary>
	/// Calculates the triangle vertices for a point.
	/// The returning vertex will be calculated in the way so that a strict line (no curve) is detected and adjust the direction of the cross product
	/// to give the right vertices because otherwise some points may be mirrored.
	///     3                        3                    3
	///
	///
	///             2,4                     2,4                  2
	///     1          5            1            4       1          4
	///
	///                              5                    5
	///
	///     C                        C1                  C2
	/// </summary>
	/// <param name="theLinePoints">the whole list of points</param>
	/// <param name="theIndex">the current index of the point to recalculate vertices for</param>
	/// <param name="theThicknessfactor"></param>
	private void CalculateVerticesForPoint(ref List<TTLinePoint> theLinePoints, int theIndex, float theThicknessfactor = 1f)
	{
		int lIndex = theIndex;

		//edge1 because only 1 point
		if (lIndex == 1)
		{
			TTLinePoint lPoint = theLinePoints[0];
			lPoint.itsVertex1 = lPoint.itsPosition;
			lPoint.itsVertex2 = lPoint.itsPosition;
			// TTLinePoint is a struct and the list indexer returns a copy, so every change must be
			// written back into the list.
			theLinePoints[0] = lPoint;
		}

		//edge2
		if (lIndex == 2)
		{
			TTLinePoint lPoint = theLinePoints[0];
			CalculateVerticesForPoint(ref lPoint, theLinePoints[0], theLinePoints[1], theThicknessfactor);
			theLinePoints[0] = lPoint;
			lPoint = theLinePoints[1];
			CalculateVerticesForPoint(ref lPoint, theLinePoints[0], theLinePoints[1], theThicknessfactor);
			theLinePoints[1] = lPoint;
		}

		//edge 3
		if (lIndex == 3)
		{
			TTLinePoint lPoint = theLinePoints[2];
			CalculateVerticesForPoint(ref lPoint, theLinePoints[1], theLinePoints[2], theThicknessfactor);
			theLinePoints[2] = lPoint;
		}

		//default calculation for all other points
		else if (lIndex >= 4)
		{
			//we take P1 and P2 to calculate P2 - P1 because we currently added the point (P2) already so it already exists
			TTLinePoint lPoint = theLinePoints[lIndex - 1];
			CalculateVerticesForPoint(ref lPoint, theLinePoints[lIndex - 2], theLinePoints[lIndex - 1], theThicknessfactor);
			theLinePoints[lIndex - 1] = lPoint;
		}
	}

	/// <summary>
	/// Calculates the triangle vertices for a point.
	/// The returning vertices will be calculated in the way so that a strict line (no curve) is detected and adjust the direction of the cross product
	/// to give the right vertices because otherwise some points may be mirrored.
	///     3                        3                    3
	///            p5                     p5
	///             2,4                     2,4                  2
	///     1                  1            4       1          4
	///
	///
	///     C                        C1                  C2
	/// </summary>
	/// <param name="thePoint">the current line point</param>
	/// <param name="thePreviousPoint">the previous line point</param>
	/// <param name="theCurrentPoint">the point being calculated vectices for</param>
	/// <param name="theThicknessfactor">the thickness adjust factor</param>
	private void CalculateVerticesForPoint(ref TTLinePoint thePoint, TTLinePoint thePreviousPoint, TTLinePoint theCurrentPoint, float theThicknessfactor = 1f)
	{
		//get the vectors from the previous to the current
		Vector3 lPreviousCurrent = thePoint.itsPosition - thePreviousPoint.itsPosition;
		//get the vectors from the current to the next
		Vector3 lCurrentSuccessor = theCurrentPoint.itsPosition - thePoint.itsPosition;

		//get the cross product between the averaged normalized vectors from current to successor and current to previous
		//we need to add additional logic here in the case we would use the normal of a mesh
		Vector3 lCross = Vector3.Cross(lPreviousCurrent.normalized + lCurrentSuccessor.normalized, new Vector3(0, 0, 1));

		//will be offseted over current thickness
		lCross.Normalize();

		// If the point coincides with its neighbour, the direction is zero and Normalize leaves it
		// zero, so both vertices collapse onto the position.
		thePoint.itsVertex1 = thePoint.itsPosition + lCross * (thePoint.itsThickness / 2) * theThicknessfactor;
		thePoint.itsVertex2 = thePoint.itsPosition - lCross * (thePoint.itsThickness / 2) * theThicknessfactor;
	}

	/// <summary>
	/// Calculates the vertices for all given points
	/// </summary>
	/// <param name="theLinePoints">the line points.</param>
	/// <param name="theThicknessfactor">Thicknessfactor.</param>
	private void CalculateVerticesForPoints(ref List<TTLinePoint> theLinePoints, float theThicknessfactor = 1f)
	{
		for (int p = 0; p < theLinePoints.Count; p++)
		{
			// Passing counts 1..n recomputes every point. Point 0 is first set to its position,
			// then overwritten by the two-point case.
			CalculateVerticesForPoint(ref theLinePoints, p + 1, theThicknessfactor);
		}
	}

	/// <summary>
	/// Destroys the node and all the derived members.
	/// Override
	/// </summary>
	protected override void DestroyStuff()
	{
		base.DestroyStuff();
		itsMeshHandler.DestroyAllMeshes();
	}

	/// <summary>
	/// Finish the line node so the mesh is built
	/// </summary>
	/// <param name="theRefinish">if set to <c>true</c> the line will be refinished after complete calculation.</param>
	public void Finish(bool theRefinish)
	{
		itsIsFinished = true;

		// itsIsFinished is set even when an existing final mesh makes this return early.
		if (itsMeshHandler.HasFinalMesh() && !theRefinish)
		{
			return;
		}

		// A single point is finished as a dot from the raw control points, with no interpolation.
		if (itsPoints.Count == 1)
		{
			itsMeshHandler.FinishMesh(itsPoints, itsNumberOfPointsToRender);
			itsLayer.CalculateBounds();
			return;
		}

		// In a line, each new point connects to the last, so the line is drawn one
		// segment at a time using the last three points to create the positions for
		// a quad. A mesh is generated from each threepoint.  Since there are no 
		// triangles associated with the last point (because there is no next
		// point), additional geometry is created when Finish is called, once the
		// line is no longer getting new points.
		if (itsPoints.Count >= itsNumberOfPointsToBeALine)
		{
			// The interpolated points gathered live are discarded and rebuilt from all control
			// points, so the final mesh does not depend on how AddPoint was called.
			itsPointsInterpolated.Clear();

			CatmullRom(itsPoints);

			CalculateVerticesForPoints(ref itsPointsInterpolated);
			itsMeshHandler.FinishMesh(itsPointsInterpolated, itsNumberOfPointsToRender);
			itsLayer.CalculateBounds();
		}
		else
		{
			// Only reachable with zero points. Destroy also removes the line's commands from the
			// data store.
			Destroy();

		}
	}

	/// <summary>
	/// Destroy this node
	/// Override
	/// </summary>
	public override void Destroy()
	{
		base.Destroy();
		itsDataStore.RemoveCommands(GetID());
	}

	/// <summary>
	/// Unfinishes the line so the mesh parts gets deleted.
	/// </summary>
	public void UnFinish()
	{
		itsIsFinished = false;
		itsMeshHandler.UnFinishMesh();
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Refinish the mesh if end caps are active and a final mesh exists.
	/// </summary>
	public void Refinish()
	{
		if (itsMeshHandler.IsEndCapsActive() && itsMeshHandler.HasFinalMesh())
		{
			UnFinish();
			Finish(true);
		}
	}

	/// <summary>
	/// Determines if this node is finished.
	/// </summary>
	/// <returns><c>true</c> if this node is finished; otherwise, <c>false</c>.</returns>
	public bool IsFinished()
	{
		return itsIsFinished;
	}

	/// <summary>
	/// Gets the mesh from the mesh handler of the line
	/// </summary>
	/// <returns></returns>
	public Mesh GetMesh()
	{
		return itsMeshHandler.GetMesh();
	}

	/// <summary>
	/// gets the finish mesh at the starting point of the line (all other lines get a mitter because the shape is different of a stroke)
	/// </summary>
	/// <returns></returns>
	public Mesh GetMeshStartCap()
	{
		return itsMeshHandler.GetMeshStartCap();
	}

	/// <summary>
	/// Determines if end caps are active (set in settings).
	/// </summary>
	/// <returns><c>true</c> if end caps are active; otherwise, <c>false</c>.</returns>
	public bool IsEndCapActive()
	{
		return itsMeshHandler.IsEndCapsActive();
	}

	/// <summary>
	/// Determines if the start cap is active
	/// </summary>
	/// <returns></returns>
	public bool IsStartCapActive()
	{
		return itsMeshHandler.IsStartCapsActive();
	}

	/// <summary>
	/// Determines if the final mesh is active.
	/// </summary>
	/// <returns><c>true</c> if this mesh is active; otherwise, <c>false</c>.</returns>
	public bool IsFinalMeshActive()
	{
		return itsMeshHandler.IsFinalMeshActive();
	}

	/// <summary>
	/// Override
	/// </summary>
	/// <returns>the node gizmo color</returns>
	public override Color GetGizmoColor()
	{
		return Color.red;
	}

	/// <summary>
	/// Calculates the bounds of the stroke
	/// Override
	/// </summary>
	/// <returns>the bounds of the line or null if no bounds exist for eraser stroke</returns>
	public override Bounds? CalculateBounds()
	{
		if (!GetIsEraser())
		{
			// Eraser strokes report no bounds, so they never enlarge a layer's bounds.
			return TransformBounds(GetTransform(), itsMeshHandler.GetBounds());
		}

		return null;
	}

	/// <summary>
	/// The working block gets the desaturated alpha; the original block keeps the global alpha for
	/// replay rendering.
	/// </summary>
	public void UpdateAlpha()
	{
		itsMaterialProperties.SetFloat("_Alpha", GetDesaturatedAlpha());
		itsOriginalMaterialProperties.SetFloat("_Alpha", GetAlphaGlobal());
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Draws the gizmos.
	/// Override
	/// </summary>
	public override void DrawGizmos()
	{
		base.DrawGizmos();

		float lNodeDepth = this.GetDepthWorld();

		//show the first interpolated catmull rom point as sphere in white
		Gizmos.color = Color.white;
		Gizmos.DrawSphere(itsInterpolatedPoint, 0.4f);

		//draw the TTLinePoint spheres in magenta
		for (int p = 0; p < itsPoints.Count; p++)
		{
			Gizmos.color = Color.magenta;
			// Spheres are drawn at the node's world depth, not each point's own z, so they appear
			// in one plane.
			Vector3 lAdjustedPointPosition = itsPoints[p].itsPosition;
			lAdjustedPointPosition.z = lNodeDepth;
			Gizmos.DrawSphere(lAdjustedPointPosition, 0.4f);
		}

		//draw the TTLinePointInterpolated in green and blue
		for (int p = 0; p < itsPointsInterpolated.Count; p++)
		{
			if (itsPointsInterpolated[p].itsIsInterPolated)
			{
				Gizmos.color = Color.green;
			}
			else
			{
				Gizmos.color = Color.blue;
			}

			Vector3 lAdjustedPointPosition = itsPointsInterpolated[p].itsPosition;
			lAdjustedPointPosition.z = lNodeDepth;
			Gizmos.DrawSphere(lAdjustedPointPosition, 0.1f);

			//draw the extruded points grey
			Gizmos.color = Color.grey;
			Vector3 lAdjustedPointVertex1 = itsPointsInterpolated[p].itsVertex1;
			lAdjustedPointVertex1.z = lNodeDepth;
			Vector3 lAdjustedPointVertex2 = itsPointsInterpolated[p].itsVertex2;
			lAdjustedPointVertex2.z = lNodeDepth;
			Gizmos.DrawSphere(lAdjustedPointVertex1, 0.2f);
			Gizmos.DrawSphere(lAdjustedPointVertex2, 0.2f);
		}
	}

	/// <summary>
	/// Gets the point count to render.
	/// </summary>
	/// <returns> The point count to render.</returns>
	public int GetPointCountToRender()
	{
		return itsNumberOfPointsToRender;
	}

	// ----------------------------------------------------------------------
	/// <summary>
	/// returns whether the ttline is a point or a line (needed if we refinish a point line so we can go from a dot to line if the gesture to create lines is done)
	/// </summary>
	/// <returns>true if a line, else false.</returns>
	public bool GetIsLine()
	{
		return itsMeshHandler.GetIsLine();
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Sets the point count to render. Useful during play back, when a line shouldn't be drawn in its entirety.
	/// Negative numbers indicate to render the whole line.
	/// </summary>
	/// <param name="theCount">The count.</param>
	public void SetPointCountToRender(int theCount)
	{
		itsNumberOfPointsToRender = theCount;
		if (itsMeshHandler.GetIsLine())
		{
			// A dot has no interpolated points, so null is passed. Negative counts, such as the
			// default -1, render everything.
			itsMeshHandler.SetNumberOfPointsToDisplay(itsPointsInterpolated, itsNumberOfPointsToRender);
		}
		else
		{
			itsMeshHandler.SetNumberOfPointsToDisplay(null, itsNumberOfPointsToRender);
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// do pre-calculations
	/// </summary>
	/// <param name="theInPoints">the control points</param>
	/// <param name="theOutPoints">the filtered points</param>
	/// <param name="theAngle">the min angle change between 2 samples</param>
	private void FilterCurve(List<TTLinePoint> theInPoints, out List<TTLinePoint> theOutPoints, float theAngle)
	{
		if (theInPoints == null || theInPoints.Count < 2)
		{
			theOutPoints = null;
			return;
		}

		theOutPoints = new List<TTLinePoint>();

		// copy the first point
		theOutPoints.Add(theInPoints[0]);

		// code below requires at least 3 points
		if (theInPoints.Count == 3)
		{
			theOutPoints.Add(theInPoints[1]);
		}
		else
		{
			// if 3 consecutive points don't stray far enough from a straight line, get rid 
			// of the middle one.  The rationale is that the Catmull-Rom interpolation should
			// be so good that we don't need to feed it many points on gentle curves.
			for (int i = 2; i < theInPoints.Count; i++)
			{
				Vector3 p0 = theInPoints[i - 2].itsPosition;
				Vector3 p1 = theInPoints[i - 1].itsPosition;
				Vector3 p2 = theInPoints[i].itsPosition;

				Vector3 lStart = p0 - p1;
				Vector3 lEnd = p1 - p2;
				float lAngle = Vector3.Angle(lStart, lEnd);
				float lDeltaThickness = theInPoints[i - 2].itsThickness - theInPoints[i - 1].itsThickness;
				if (lAngle > theAngle || lDeltaThickness != 0)
				{
					theOutPoints.Add(theInPoints[i - 1]);
				}
			}
		}

		// copy last point
		theOutPoints.Add(theInPoints[theInPoints.Count - 1]);
	}

	/// <summary>
	/// https://en.wikipedia.org/wiki/Catmull-Rom_spline
	/// </summary>
	/// <param name="theInCoordinates">the control points</param>
	/// <returns>true if the line was interpolated with catmull-rom segments</returns>
	private bool CatmullRom(List<TTLinePoint> theInCoordinates)
	{
		// Two points?  That is a line that goes from the first point to the second point!
		if (theInCoordinates.Count < 2)
		{
			Debug.LogError("this is no line!");
			return false;
		}

		else if (theInCoordinates.Count == 2)
		{
			AddPointInterpolated(theInCoordinates[0], false, false);
			AddPointInterpolated(theInCoordinates[1], false, false);
		}

		// 3 points?  That is 2 lines.  We need to create a phantom third point, but
		// we can let catmull-rom create the geometry to interpolate.
		else if (theInCoordinates.Count == 3)
		{
			AddPointInterpolated(theInCoordinates[0], false, false);
			AddPointInterpolated(theInCoordinates[1], false, false);

			CalculateSamplesLastPoint(theInCoordinates);
			return false;
		}

		// four or more points
		else if (theInCoordinates.Count >= 4)
		{
			// Add the deets - we use this later in the interpolation
			AddPointInterpolated(theInCoordinates[0], false, false);
			AddPointInterpolated(theInCoordinates[1], false, false);

			// do the calculation for all other points
			for (int i = 3; i < theInCoordinates.Count; i++)
			{
				CalculateSamples(theInCoordinates[i - 3], theInCoordinates[i - 2], theInCoordinates[i - 1], theInCoordinates[i]);
			}

			AddPointInterpolated(theInCoordinates[theInCoordinates.Count - 1], false, false);
		}

		return true;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Calculates the samples for 4 points.
	/// </summary>
	/// <param name="aLinePoint1">a line point1.</param>
	/// <param name="aLinePoint2">a line point2.</param>
	/// <param name="aLinePoint3">a line point3.</param>
	/// <param name="aLinePoint4">a line point4.</param>
	private void CalculateSamples(TTLinePoint aLinePoint1, TTLinePoint aLinePoint2, TTLinePoint aLinePoint3, TTLinePoint aLinePoint4)
	{
		// we take first two lines, e.g. P1P2, so the distance between P1 and P2
		Vector3 lStart = aLinePoint1.itsPosition - aLinePoint2.itsPosition;

		// we take second two lines, e.g. P3P4, so the distance between P3 and P4
		Vector3 lEnd = aLinePoint3.itsPosition - aLinePoint4.itsPosition;

		// now we calculate the angle between the vector P1P2, and the vector P3P4
		int lPointsToInterpolate = (int)(Vector3.Angle(lStart, lEnd) / itsInterpolationCurveCut);

		// just in case the angle is ZERO
		if (lPointsToInterpolate == 0)
		{
			lPointsToInterpolate = 1;
		}

		for (int i = 1; i < lPointsToInterpolate + 1; i++)
		{
			Boolean lContinue = true;
			if (i == lPointsToInterpolate)
			{
				lContinue = false;
			}
			AddPointInterpolated(CatmullPointOnCurve(aLinePoint1, aLinePoint2, aLinePoint3, aLinePoint4, (1f / lPointsToInterpolate) * i), lContinue, false);
		}
	}

	//-----
	private void CalculateSamplesFirstPoint(List<TTLinePoint> theInCoordinates)
	{
		Vector3 pt0_1 = theInCoordinates[0].itsPosition - theInCoordinates[1].itsPosition;
		Vector3 pt2_1 = theInCoordinates[2].itsPosition - theInCoordinates[1].itsPosition;
		float distance = pt2_1.magnitude * 2 + pt0_1.magnitude;
		Vector3 lExtendedPoint = theInCoordinates[2].itsPosition + pt0_1.normalized * distance;
		TTLinePoint lExtended = new TTLinePoint(lExtendedPoint, theInCoordinates[0].itsColor, theInCoordinates[0].itsThickness, theInCoordinates[0].itsTimeStamp, true);

		int lPoints = 3;
		for (int i = 1; i < lPoints + 1; i++)
		{
			Boolean lContinue = true;
			if (i == lPoints)
			{
				lContinue = false;
			}
			AddPointInterpolated(CatmullPointOnCurve(lExtended, theInCoordinates[0], theInCoordinates[1], theInCoordinates[2], (1f / lPoints) * i), lContinue, false);
		}
	}

	//-----
	private void CalculateSamplesLastPoint(List<TTLinePoint> theInCoordinates)
	{
		//add the first de casteljau to the end of the line path to be able to apply catmull rom on the end
		int lCount = theInCoordinates.Count;
		Vector3 pt3_2 = theInCoordinates[lCount - 1].itsPosition - theInCoordinates[lCount - 2].itsPosition;
		Vector3 pt1_2 = theInCoordinates[lCount - 3].itsPosition - theInCoordinates[lCount - 2].itsPosition;
		float distance = pt1_2.magnitude * 2 + pt3_2.magnitude;
		itsInterpolatedPoint = theInCoordinates[lCount - 3].itsPosition + pt3_2.normalized * distance;
		TTLinePoint lExtended = new TTLinePoint(itsInterpolatedPoint, theInCoordinates[lCount - 1].itsColor, theInCoordinates[lCount - 1].itsThickness, theInCoordinates[lCount - 1].itsTimeStamp, true);

		// Three samples at t = 1/3, 2/3 and 1 cover the last segment, with the final one landing
		// on the last control point.
		int lPoints = 3;
		for (int i = 1; i < lPoints + 1; i++)
		{
			Boolean lContinue = true;
			if (i == lPoints)
			{
				lContinue = false;
			}
			AddPointInterpolated(CatmullPointOnCurve(theInCoordinates[lCount - 3], theInCoordinates[lCount - 2], theInCoordinates[lCount - 1], lExtended, (1f / lPoints) * i), lContinue, false);
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Gets one point lying on a curve using catmull-rom.
	/// </summary>
	/// <param name="p0">point0.</param>
	/// <param name="p1">point1.</param>
	/// <param name="p2">point2.</param>
	/// <param name="p3">point3.</param>
	/// <param name="t">parameter value (0 - 1)</param>
	/// <param name="theNormalized">unused.</param>
	public static TTLinePoint CatmullPointOnCurve(TTLinePoint p0, TTLinePoint p1, TTLinePoint p2, TTLinePoint p3, float t, bool theNormalized = false)
	{
		// Only position, thickness and colour are blended. The timestamp stays 0 and the vertices
		// stay zero; callers set the interpolation flag.
		TTLinePoint lPoint;
		lPoint = new TTLinePoint();

		//get affine scales
		float lScaleP0 = (-t + 2.0f) * t - 1.0f;
		lScaleP0 *= t * 0.5f;

		float lScaleP1 = (3.0f * t - 5.0f) * t * t + 2.0f;
		lScaleP1 *= 0.5f;

		float lScaleP2 = (-3.0f * t + 4.0f) * t + 1.0f;
		lScaleP2 *= t * 0.5f;

		float lScaleP3 = (t - 1.0f) * t * t;
		lScaleP3 *= 0.5f;

		//calculate points in coord
		lPoint.itsPosition.x = p0.itsPosition.x * lScaleP0 + p1.itsPosition.x * lScaleP1 + p2.itsPosition.x * lScaleP2 + p3.itsPosition.x * lScaleP3;
		lPoint.itsPosition.y = p0.itsPosition.y * lScaleP0 + p1.itsPosition.y * lScaleP1 + p2.itsPosition.y * lScaleP2 + p3.itsPosition.y * lScaleP3;
		lPoint.itsPosition.z = p0.itsPosition.z * lScaleP0 + p1.itsPosition.z * lScaleP1 + p2.itsPosition.z * lScaleP2 + p3.itsPosition.z * lScaleP3;

		lPoint.itsThickness = p0.itsThickness * lScaleP0 + p1.itsThickness * lScaleP1 + p2.itsThickness * lScaleP2 + p3.itsThickness * lScaleP3;

		lPoint.itsColor.r = p0.itsColor.r * lScaleP0 + p1.itsColor.r * lScaleP1 + p2.itsColor.r * lScaleP2 + p3.itsColor.r * lScaleP3;
		lPoint.itsColor.g = p0.itsColor.g * lScaleP0 + p1.itsColor.g * lScaleP1 + p2.itsColor.g * lScaleP2 + p3.itsColor.g * lScaleP3;
		lPoint.itsColor.b = p0.itsColor.b * lScaleP0 + p1.itsColor.b * lScaleP1 + p2.itsColor.b * lScaleP2 + p3.itsColor.b * lScaleP3;
		lPoint.itsColor.a = p0.itsColor.a * lScaleP0 + p1.itsColor.a * lScaleP1 + p2.itsColor.a * lScaleP2 + p3.itsColor.a * lScaleP3;

		return lPoint;
	}
}
