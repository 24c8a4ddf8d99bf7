using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// scene graph node layer.
/// the layer contains all the nodes holding lines, strokes and meshes.
/// </summary>
public class TTSceneGraphLayer : TTSceneGraphNode
{
	//-------------------------------------------------------------------------
	// layer variables
	//-------------------------------------------------------------------------
	private List<TTSceneGraphLine> itsLines = new List<TTSceneGraphLine>();
	private List<TTSceneGraphImage> itsImages = new List<TTSceneGraphImage>();
	private List<TTSceneGraphMesh> itsMeshes = new List<TTSceneGraphMesh>();
	private Color itsCurrentColor = Color.white;
	private bool itsHasEraser = false;
	private float itsLineDepth = 0f;
	private Transform itsBoundsCenter;
	private int itsNumberOfVisiblePoints = 0;
	private bool itsIsBaked = false;

	// this is used in CaptureRenderer.cs to identify which layer to rewind (find out the length of replay)
	public bool IsRewinded = false;

	private int itsMaterialName;

	//-------------------------------------------------------------------------
	/// <summary>
	/// Initializes a new instance of the <see cref="TTSceneGraphLayer"/> class.
	/// </summary>
	/// <param name="theNodeID">node id guid.</param>
	/// <param name="theIsFavourite">if set to <c>true</c> the new node gets marked as favourite.</param>
	/// <param name="theIsOpened">if set to <c>true</c> the new node gets marked as opened.</param>
	/// <param name="theParent">the parent node transform.</param>
	/// <param name="theSceneGraph">the scene graph reference.</param>
	public TTSceneGraphLayer(Guid theNodeID, bool theIsFavourite, bool theIsOpened, Transform theParent, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : base(theNodeID, theIsFavourite, "layer", true, theSceneGraph, theUniverse)
	{
		itsIsImportantForDepth = true;
		// The first line starts one line thickness below zero, so GetThickness is never 0.
		itsLineDepth = -1f * TTDataStoreNodeDepthManager.itsLineThickness;
		InitializeBoundsCenter();
		TTGlobals.EventSettingsChanged += HandleEventSettingsChanged;
	}

	/// <summary>
	/// Override
	/// </summary>
	/// <returns>the thickness value for the node</returns>
	public override float GetThickness()
	{
		return Mathf.Abs(itsLineDepth);
	}

	/// <summary>
	/// Cleanups the lines that have only one point.
	/// this happens when you click at the surface once and then clear the surface directly / that just creates an empty line node in the tree
	/// so we remove all the lines that are not real lines (one point only) but keep the eraser lines that triggered the clear of the scene graph and have no points at all in them.
	/// </summary>
	public void CleanupEmptyLines()
	{
		//remove all lines with only one (color) but keep eraser.
		List<TTSceneGraphLine> lLinesToRemove = new List<TTSceneGraphLine>();

		foreach (TTSceneGraphLine lLine in itsLines)
		{
			if (lLine.GetIsLine())
			{
				//if a line has not a second point added it has points left to render count of -1
				//so we remove these.
				if (lLine.GetPointCountToRender() < 2 && lLine.GetPointCountToRender() > -1)
				{
					lLinesToRemove.Add(lLine);
				}
			}
			else
			{
				//remove the eraser if it is an empty dot
				if (lLine.GetPointCountToRender() == 0)
				{
					lLinesToRemove.Add(lLine);
				}
			}
		}

		// Destroying happens in a second pass so itsLines is not modified while it is enumerated.
		foreach (TTSceneGraphLine lLine in lLinesToRemove)
		{
			lLine.Destroy();
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Initializes the bounds center.
	/// </summary>
	private void InitializeBoundsCenter()
	{
		itsBoundsCenter = new GameObject("BoundsCenter").transform;
		itsBoundsCenter.SetParent(GetTransform());
		itsBoundsCenter.localPosition = Vector3.zero;
		itsBoundsCenter.localRotation = UnityEngine.Quaternion.identity;
		itsBoundsCenter.localScale = Vector3.one;
	}

	/// <summary>
	/// Calculates the bounds of this node in world space
	/// </summary>
	/// <returns>null if bounds is not valid</returns>
	public override Bounds? CalculateBounds()
	{
		Bounds? lBounds = base.CalculateBounds();
		// Without valid bounds the bounds centre keeps its previous position.
		if (lBounds.HasValue)
		{
			itsBoundsCenter.position = lBounds.Value.center;
		}
		return lBounds;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Handles the event settings changed.
	/// </summary>
	/// <param name="theObject">sender</param>
	/// <param name="theSetting">the changed setting</param>
	private void HandleEventSettingsChanged(object theObject, TTSetting theSetting)
	{
	}

	/// <summary>
	/// Override
	/// </summary>
	/// <returns> Depth</returns>
	public override float GetDepth()
	{
		return Mathf.Clamp(GetRecordingDepth(), 0f, 1f);
	}

	/// <summary>
	/// Override
	/// </summary>
	/// <returns>the depth value with the animation depth equation included</returns>
	public override float GetDepthModyfiedByAnimations()
	{
		float lDepth = 0f;
		TTSceneGraphAnimations lAnimations = GetNodeAnimations();

		if (lAnimations.GetAnimations().Count != 0)
		{
			lDepth = GetRecordingDepth() + lAnimations.GetDepth();
		}
		else
		{
			lDepth = GetRecordingDepth();
		}

		//we clamp the depth to the range 0 to 1
		lDepth = Mathf.Clamp(lDepth, 0f, 1f);

		return lDepth;
	}

	/// <summary>
	/// Sets the depth of this node, or of the recording node if requested.
	/// </summary>
	public override void SetDepth(float theDepth, bool theModifyRecordingNode = false)
	{
		if (theModifyRecordingNode)
		{
			// The recording node receives only the difference, because GetRecordingDepth adds it
			// back. With itsDepth 0.3, a target of 0.8 sets the recording node to 0.5.
			GetNodeRecording().SetDepth(theDepth - itsDepth, false);
		}
		else
		{
			itsDepth = theDepth;
		}
	}

	private float GetRecordingDepth()
	{
		TTSceneGraphNode lNodeRecording = GetNodeRecording();
		// Without a recording node the raw depth is returned unclamped; the public getters clamp
		// it to 0..1.
		if (lNodeRecording == null)
		{
			return itsDepth;
		}
		return Mathf.Clamp(itsDepth + lNodeRecording.GetDepth(), 0f, 1f);
	}

	/// <summary>
	/// Override
	/// Gets the layer bounds center.
	/// </summary>
	/// <returns>the layer bounds center point</returns>
	public override Vector3 GetBoundsCenter()
	{
		return itsBoundsCenter.position;
	}

	public bool GetIsBaked()
	{
		return itsIsBaked;
	}

	public void SetIsBaked(bool isBaked)
	{
		itsIsBaked = isBaked;
	}

	public List<TTSceneGraphLine> GetLines()
	{
		return itsLines;
	}

	public List<TTSceneGraphImage> GetImages()
	{
		return itsImages;
	}

	public List<TTSceneGraphMesh> GetMeshes()
	{
		return itsMeshes;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Sets the color global.
	/// </summary>
	/// <param name="theColor">the color.</param>
	public void SetColor(Color theColor)
	{
		itsCurrentColor = theColor;
		foreach (TTSceneGraphImage lImage in itsImages)
		{
			lImage.SetMaterialColor(theColor);
		}
		foreach (TTSceneGraphMesh lMesh in itsMeshes)
		{
			lMesh.SetMaterialColor(theColor);
		}
		foreach (TTSceneGraphLine lLine in itsLines)
		{
			lLine.SetMaterialColor(theColor);
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Gets the color global.
	/// </summary>
	/// <returns>current color the layer has.</returns>
	public Color GetColor()
	{
		return itsCurrentColor;
	}

	/// <summary>
	/// Override, we set scale local so the scale appearance of strokes is kept
	/// </summary>
	/// <param name="theScale"></param>
	public override void SetScaleLocal(float theScale)
	{
		base.SetScaleLocal(theScale);
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Determines if the layer has eraser.
	/// </summary>
	/// <returns>true if layer has eraser, else false.</returns>
	public bool GetHasEraser()
	{
		return itsHasEraser;
	}

	public bool GetHasContent()
	{
		// Meshes do not count as content here.
		return itsLines.Count > 0 || itsImages.Count > 0;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Checks if there are eraser lines.
	/// </summary>
	private void CheckForEraser()
	{
		foreach (TTSceneGraphLine lLine in itsLines)
		{
			if (lLine.GetIsEraser())
			{
				itsHasEraser = true;
				return;
			}
		}
		itsHasEraser = false;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// override, also sets Renderlayer for meshes.
	/// </summary>
	/// <param name="theRenderLayerOriginal">new render </param>
	public override void SetRenderLayer(int theRenderLayerOriginal)
	{
		base.SetRenderLayer(theRenderLayerOriginal);
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Adds a point.
	/// </summary>
	/// <param name="theCommandAddPoint">the draw command add point.</param>
	public void AddPoint(TTDrawCommandLineAddPoint theCommandAddPoint)
	{
		// This only counts the point; the point data itself goes to the line.
		itsNumberOfVisiblePoints += 1;
	}

	/// <summary>
	/// Gets the vertex count.
	/// </summary>
	/// <returns>Sums up all vertices from all lines and returns the total.</returns>
	public int GetVertexCount()
	{
		int lVertexCount = 0;
		foreach (TTSceneGraphLine lLine in itsLines)
		{
			lVertexCount += lLine.GetVertexCount();
		}

		return lVertexCount;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Gets the number of visible points in this layer.
	/// </summary>
	/// <returns>number of visible points.</returns>
	public int GetNumberOfVisiblePoints()
	{
		return itsNumberOfVisiblePoints;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Sets the number of visible points.
	/// </summary>
	/// <param name="thePointNumber">the point number.</param>
	/// <param name="thePointCommands">all points.</param>
	public void SetNumberOfVisiblePoints(int thePointNumber, List<TTDrawCommandLineAddPoint> thePointCommands)
	{
		itsNumberOfVisiblePoints = thePointNumber;
		Dictionary<Guid, int> lLineIDsPoints = new Dictionary<Guid, int>();
		foreach (TTSceneGraphLine lLine in itsLines)
		{
			lLineIDsPoints[lLine.GetID()] = 0;
		}
		for (int lIndex = 0; lIndex < itsNumberOfVisiblePoints; lIndex += 1)
		{
			//we reached max range
			if (lIndex == thePointCommands.Count)
			{
				break;
			}

			Guid lLineID = thePointCommands[lIndex].GetNodeID();
			// Commands for lines not in this layer are logged and skipped and do not stop the
			// count.
			if (!lLineIDsPoints.ContainsKey(lLineID))
			{
				Debug.LogError("cannot set number of visible points for lineid: " + lLineID.ToString());
				continue;
			}
			lLineIDsPoints[lLineID] += 1;
		}

		// Every line gets a count, so lines with no visible command are set to 0, not left at -1.
		foreach (TTSceneGraphLine lLine in itsLines)
		{
			int lPointsCount = lLineIDsPoints[lLine.GetID()];
			lLine.SetPointCountToRender(lPointsCount);
		}
	}

	/// <summary>
	/// Do a true flip
	/// Override so layer has to be updated, so the ports know the new node states.
	/// </summary>
	/// <param name="theFlipPivot"></param>
	/// <param name="theFlipAxis"></param>
	/// <param name="theModifyRecordingNode"></param>
	public override void Flip(Vector3 theFlipPivot, Vector3 theFlipAxis, bool theModifyRecordingNode)
	{
		base.Flip(theFlipPivot, theFlipAxis, theModifyRecordingNode);
	}

	/// <summary>
	/// Override
	/// </summary>
	/// <returns>the node gizmo color</returns>
	public override Color GetGizmoColor()
	{
		return Color.green;
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Draws the gizmos. Override so we can draw the bound center.
	/// </summary>
	public override void DrawGizmos()
	{
		base.DrawGizmos();
		Gizmos.DrawWireCube(itsBoundsCenter.position, Vector3.one * 1.5f);
		Gizmos.DrawSphere(GetTransform().position, 1);
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Adds a line node.
	/// </summary>
	/// <param name="theLine">the line node to add.</param>
	public void AddLine(TTSceneGraphLine theLine)
	{
		theLine.EventDestroy += HandleEventLineDestroy;
		// The line's points start at the layer's current depth, and the next line starts one line
		// thickness lower. With thickness t, after three lines itsLineDepth is -4t and
		// GetThickness returns 4t.
		theLine.SetPointDepth(itsLineDepth);
		itsLineDepth -= TTDataStoreNodeDepthManager.itsLineThickness;
		if (itsLines.Count != 0)
		{
			foreach (TTSceneGraphLine lLineFinished in itsLines)
			{
				// Every existing line gets Refinish, but only those with end caps active and a
				// final mesh are rebuilt.
				lLineFinished.Refinish();
			}
		}
		// Erasers are kept at the front of the list and other lines in insertion order.
		if (theLine.GetIsEraser())
		{
			itsLines.Insert(0, theLine);
		}
		else
		{
			itsLines.Add(theLine);
		}
		CheckForEraser();
		SetAlphaLocal(GetAlphaGlobal());
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Handles the line destroy event.
	/// </summary>
	/// <param name="theLineID">the destroyed line id.</param>
	private void HandleEventLineDestroy(Guid theLineID)
	{
		TTSceneGraphLine lLine = null;
		// Lines are matched by ID; an unknown ID leaves the list unchanged.
		foreach (TTSceneGraphLine lL in itsLines)
		{
			if (lL.GetID().Equals(theLineID))
			{
				lLine = lL;
			}
		}
		if (lLine != null)
		{
			itsLines.Remove(lLine);
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Adds a image node.
	/// </summary>
	/// <param name="theImage">the image node.</param>
	public void AddImage(TTSceneGraphImage theImage)
	{
		itsImages.Add(theImage);
		for (int i = 0; i < 3; i++)
		{
			Transform lQuad = theImage.GetTransform();
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Adds a mesh node.
	/// </summary>
	/// <param name="theMesh">the mesh</param>
	public void AddMesh(TTSceneGraphMesh theMesh)
	{
		theMesh.EventDestroy += HandleEventMeshDestroy;
		if (theMesh.GetIsEraser())
		{
			// As with lines, eraser meshes are kept at the front of the list.
			itsMeshes.Insert(0, theMesh);
		}
		else
		{
			itsMeshes.Add(theMesh);
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Handles the mesh destroy event.
	/// </summary>
	/// <param name="theMeshID">the id of the destroyed mesh.</param>
	public void HandleEventMeshDestroy(Guid theMeshID)
	{
		TTSceneGraphMesh lMesh = null;
		foreach (TTSceneGraphMesh lM in itsMeshes)
		{
			if (lM.GetID().Equals(theMeshID))
			{
				lMesh = lM;
			}
		}
		if (lMesh != null)
		{
			itsMeshes.Remove(lMesh);
		}
	}

	//-------------------------------------------------------------------------
	/// <summary>
	/// Destroys the node
	/// Override
	/// </summary>
	protected override void DestroyStuff()
	{
		if (GetIsBaked())
		{
			// Only baked layers destroy their line trees here. A copy is iterated so itsLines can
			// change during the loop.
			foreach (TTSceneGraphLine line in new List<TTSceneGraphLine>(GetLines()))
			{
				line.DestroyTree();
			}
		}
	}
}
