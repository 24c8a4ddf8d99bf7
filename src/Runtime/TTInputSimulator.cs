/*
 * Draws a synthetic stroke into TTDataStore. StartSimulation sends a line-init command under a
 * fresh Guid. While simulating, each UpdateMethod call oscillates the brush size, cycles the color
 * and appends a point at itsDummy's position. StopSimulation sends the matching finish command.
 * That shared Guid ties init, points and finish into one line, so StartSimulation must run before
 * any points are added.
 */
using UnityEngine;
using System;

public class TTInputSimulator : KGFObject
{

	private TTData itsData;
	private TTCameraManager itsCameraManager;
	private TTDataStore itsDataStore;
	private TTSceneGraph itsSceneGraph;
	private TTGuiColorChooser itsColorChooser;

	public TTGUI itsTTGui;

	private float itsBrushSizeCurrent = 0;
	private float itsBrushSizeLast = 0;

	private Color itsColorCurrent;

	// Use this for initialization
	void Start()
	{

		itsData = KGFAccessor.GetObject<TTData>();
		itsCameraManager = KGFAccessor.GetObject<TTCameraManager>();
		itsDataStore = KGFAccessor.GetObject<TTDataStore>();
		itsSceneGraph = KGFAccessor.GetObject<TTSceneGraph>();
		itsColorChooser = KGFAccessor.GetObject<TTGuiColorChooser>();
		itsObjectID = Guid.NewGuid();

	}

	public Transform itsDummy;

	private Guid itsObjectID;
	private bool itsIsSimulating = false;

	public void UpdateMethod()
	{
		if (itsIsSimulating)
		{

			ChangeBrushSize();
			ChangeColor();

			OnEventPoint();
		}
	}

	private Color itsColorLast;

	private float itsThicknessLast;

	private void OnEventPoint()
	{
		Vector3 thePos = itsDummy.position;
		// Every point's depth is forced to -90, whatever the dummy's own z is.
		thePos.z = -90f;

		// Point thickness is the current brush size times 20, so a size of 0.1 gives 2.
		float theThickness = itsData.GetBrushSize()*20f;

		TTDrawCommandLineAddPoint thePoint = new TTDrawCommandLineAddPoint();
		thePoint.Init(itsObjectID, thePos, theThickness, itsColorCurrent, Time.time,!TTGlobals.GetIsPro());
		itsDataStore.AddDrawCommand(thePoint);
	}

	private float itsAngle = 0;
	private float itsAngle2 = 0;
	private float itsColorAngle = 0;

	private void ChangeBrushSize()
	{
		// The sine of itsAngle2 is mapped from -1..1 into 0..1 and used to pick how fast itsAngle
		// advances, between 45 and 720 degrees per second. For example, at itsAngle2 = 270 the
		// speed is 45, and at 90 it is 720.
		float theValue = Mathf.Sin(Mathf.Deg2Rad * itsAngle2);
		theValue++;
		theValue /= 2f;

		float theMax = Mathf.Lerp(45, 720, theValue);

		itsBrushSizeLast = itsBrushSizeCurrent;
		// The brush size follows the sine of itsAngle mapped into 0..1. It is computed before the
		// angle advances, so each call uses the previous frame's angle.
		itsBrushSizeCurrent = Mathf.Sin(Mathf.Deg2Rad * itsAngle);
		itsBrushSizeCurrent++;
		itsBrushSizeCurrent /= 2f;

		itsAngle += Time.deltaTime * theMax;
		itsAngle %= 360;

		// itsAngle2 moves at a steady 45 degrees per second, so the speed pattern repeats every 8
		// seconds.
		itsAngle2 += Time.deltaTime * 45;
		itsAngle2 %= 360;

		// Only the change since the last call is passed to the color chooser, as a relative
		// brush-size step.
		float theDiff = itsBrushSizeCurrent - itsBrushSizeLast;
		itsColorChooser.ChangeBrushSize(theDiff, true);

	}

	private void ChangeColor()
	{
		
		// Red, green and blue come from sines of the color angle at 1, 2 and 0.5 times its value.
		// The result is converted to HSL before it is stored for the points.
		float rVal = Mathf.Sin(Mathf.Deg2Rad * itsColorAngle);
		float gVal = Mathf.Sin(Mathf.Deg2Rad * itsColorAngle*2);
		float bVal = Mathf.Sin(Mathf.Deg2Rad * itsColorAngle*.5f);

		itsColorCurrent = new Color(rVal, gVal, bVal, 0.8f);
		itsColorCurrent = KGFUtility.RGB_to_HSL(itsColorCurrent);

		// The color angle advances 20 degrees per second and wraps by subtracting 360, giving an
		// 18-second cycle.
		itsColorAngle += Time.deltaTime * 20;
		if (itsColorAngle >= 360)
		{
			itsColorAngle -= 360;
		}
	}

	public void StartSimulation()
	{
		itsIsSimulating = true;
		itsObjectID = Guid.NewGuid();
		Guid theLayerID = itsData.GetCurrentLayerID();

		float theLayerScale = itsSceneGraph.GetSceneGraphNode(theLayerID).GetScaleLocal();

		itsColorLast = itsData.GetBrushColorHSLA();
		float theReferenceScale = 1f;
		// Thickness is brush size × half the orthographic size ÷ layer scale. For example, size
		// 0.1, orthographic size 10 and layer scale 2 give 0.1 × 5 ÷ 2 = 0.25.
		float theBrushThickness = itsData.GetBrushSize() *(itsCameraManager.GetOrthographicSize()/2) * theReferenceScale / theLayerScale;

		TTDrawCommandLineInit theCommand = new TTDrawCommandLineInit();
		theCommand.Init(itsObjectID, theLayerID, TTData.eBrush.eLine, itsColorLast, theBrushThickness,true);
		itsDataStore.AddDrawCommand(theCommand);
	}

	public void StopSimulation()
	{
		TTDrawCommandLineFinish theCommand = new TTDrawCommandLineFinish();
		theCommand.Init(itsObjectID);
		itsDataStore.AddDrawCommand(theCommand);
		itsIsSimulating = false;
		// After the finish command is queued, the color chooser is reset so the simulated size and
		// color changes do not persist.
		KGFAccessor.GetObject<TTGuiColorChooser>().ResetColor();
	}


}
