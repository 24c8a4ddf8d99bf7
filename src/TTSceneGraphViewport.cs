/*
 * A scene graph node for a viewport, linked to a camera by ID. Transform setters only store
 * targets. UpdateMethod, which is meant to run every frame, eases toward those targets by a
 * fraction of deltaTime times itsSmoothness. It moves either the recording node or this node's own
 * base transform, and in the latter case also refreshes the camera viewport. Position and scale
 * getters return the targets rather than the current eased values.
 */
using UnityEngine;
using System;

public class TTSceneGraphViewport : TTSceneGraphNode
{
	#region FIELDS
	//
	//FIELDS
	//
	private float itsSmoothness = 3.0f;
	private Guid itsCameraID;
	private bool itsIsMainViewport;
	private TTCameraManager itsCameraManager;
	private Vector3 itsTargetPosition;
	private Quaternion itsTargetRotation;
	private float itsTargetScale;
	private bool itsModifyRecordingNode;
	#endregion
			
	#region EVENTS
	//
	//EVENTS
	//
	public Action<TTSceneGraphViewport> EventDestroyViewport;
	#endregion

	#region CONSTRUCTOR
	//
	//CONSTRUCTOR
	//
	public TTSceneGraphViewport(Guid theNodeID, string theName, Guid theCameraID, TTSceneGraph theSceneGraph, TTUniverse theUniverse) : base(theNodeID, false, theName, true, theSceneGraph, theUniverse)
	{
		itsIsImportantForDepth = true;
		itsCameraID = theCameraID;
		itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
	}
	#endregion

	#region PUBLIC_METHODS
	//
	//PUBLIC
	//
	public Guid GetCameraID()
	{
		return itsCameraID;
	}
	public TTSceneGraphCamera GetViewportCamera()
	{
		return itsSceneGraph.GetSceneGraphCamera(itsCameraID);
	}
	public void SetIsMainViewport(bool theMainviewport)
	{
		itsIsMainViewport = theMainviewport;
	}
	public bool GetIsMainViewport()
	{
		return itsIsMainViewport;
	}

	protected override void DestroyStuff()
	{
		// Listeners are notified before the base cleanup runs.
		if (EventDestroyViewport != null)
		{
			EventDestroyViewport(this);
		}
		base.DestroyStuff();
	}
	public override void SetPositionGlobal(Vector2 thePosition)
	{
		// The global and local position setters write the same target, and the Vector2 is stored
		// with z = 0.
		itsTargetPosition = thePosition;
	}
	public override void SetPositionLocal(Vector2 thePosition, bool theUseRestriction = true)
	{
		itsTargetPosition = thePosition;
	}
	public override void SetRotationGlobal(Quaternion theRotation)
	{
		itsTargetRotation = theRotation;
	}
	public override void SetRotationLocal(Quaternion theRotation)
	{
		itsTargetRotation = theRotation;
	}
	public override Vector2 GetPositionGlobal()
	{
		return itsTargetPosition;
	}
	public override float GetScaleLocal()
	{
		return itsTargetScale;
	}
	public override void SetScaleLocal(float theScale)
	{
		itsTargetScale = theScale;
	}
	public override void SetTransformGlobal(Vector2 thePosition, Quaternion theRotation, float theScale, bool theModifyRecordingNode = false)
	{
		itsTargetPosition = thePosition;
		itsTargetRotation = theRotation;
		itsTargetScale = theScale;
		// Each call overwrites the flag, so a call with the default false hands easing back to
		// this node's own transform.
		itsModifyRecordingNode = theModifyRecordingNode;
	}
	public void UpdateMethod()
	{
		if (itsModifyRecordingNode)
		{
			TTSceneGraphRecording aNodeRecording = GetNodeRecording();

			// Lerp clamps t to 1, so a long frame jumps straight to the target instead of
			// overshooting.
			Vector3 aShiftedPosition = Vector3.Lerp(aNodeRecording.GetPositionGlobal(), itsTargetPosition, Time.deltaTime * itsSmoothness);
			aNodeRecording.SetPositionGlobal(aShiftedPosition);

			float aShiftedScale = Mathf.Lerp(aNodeRecording.GetScaleLocal(), itsTargetScale, Time.deltaTime * itsSmoothness);
			aNodeRecording.SetScaleLocal(aShiftedScale);

			Quaternion aShiftedRotation = Quaternion.Lerp(aNodeRecording.GetRotationGlobal(), itsTargetRotation, Time.deltaTime * itsSmoothness);
			aNodeRecording.SetRotationGlobal(aShiftedRotation);
		}
		else
		{
			// The base getters and setters are used because this class's overrides read and write
			// only the targets.
			Vector3 aShiftedPosition = Vector3.Lerp(base.GetPositionGlobal(), itsTargetPosition, Time.deltaTime * itsSmoothness);
			base.SetPositionGlobal(aShiftedPosition);

			float aShiftedScale = Mathf.Lerp(base.GetScaleLocal(), itsTargetScale, Time.deltaTime * itsSmoothness);
			base.SetScaleLocal(aShiftedScale);

			// The camera is refreshed after position and scale change but before rotation, so it
			// sees the previous frame's rotation.
			itsSceneGraph.GetSceneGraphCamera(itsCameraID).UpdateViewport();

			// GetRotationGlobal is not overridden here, so it returns the current rotation rather
			// than the target.
			Quaternion aShiftedRotation = Quaternion.Lerp(GetRotationGlobal(), itsTargetRotation, Time.deltaTime * itsSmoothness);
			base.SetRotationGlobal(aShiftedRotation);
		}
	}

	#endregion

	#region PRIVATE
	//
	//PRIVATE
	//
	#endregion
}
