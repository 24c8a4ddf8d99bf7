/*
 * Stores one animation keyframe: time, 2D position, rotation, scale, depth, alpha and playback
 * speed. Position is kept as separate serialized X and Y fields behind a Vector2 property.
 */
using System;
using UnityEngine;

[Serializable]
public class TTAnimationKeyFrameBase
{
}

[Serializable]
public class TTAnimationKeyFrame : TTAnimationKeyFrameBase
{
	private float itsTime;
	public float itsX;
	public float itsY;
	public float itsScale;
	public Quaternion itsRotation;
	public float itsDepth;
	public float itsAlpha;
    /// <summary>
    /// Defaults to 1. The first constructor leaves it there, while the copy constructor carries it
    /// over.
    /// </summary>
    private float itsSpeed = 1;

    public TTAnimationKeyFrame(float theTime, Vector2 thePosition, Quaternion theRotation, float theScale, float theDepth, float theAlpha)
	{
		itsPosition = thePosition;
		itsTime = theTime;
		itsScale = theScale;
		itsRotation = theRotation;
		itsDepth = theDepth;
		itsAlpha = theAlpha;
	}

	public TTAnimationKeyFrame(TTAnimationKeyFrame theOther)
	{
		itsPosition = theOther.itsPosition;
		itsTime = theOther.itsTime;
		itsScale = theOther.itsScale;
		itsRotation = theOther.itsRotation;
		itsDepth = theOther.itsDepth;
		itsAlpha = theOther.itsAlpha;
		itsSpeed = theOther.itsSpeed;
	}

	/// <summary>
	/// Compares only the pose fields, using the == operators of float and the Unity types, so
	/// frames with different times or speeds can still match.
	/// </summary>
	public bool IsTheSameAs(TTAnimationKeyFrame theOther)
	{
		if (theOther.itsPosition == itsPosition &&
			theOther.itsScale == itsScale &&
			theOther.itsRotation == itsRotation &&
			theOther.itsDepth == itsDepth &&
			theOther.itsAlpha == itsAlpha)
		{
			return true;
		}

		return false;
	}

	public Vector2 itsPosition
	{
		get
		{
			return new Vector2(itsX, itsY);
		}
		set
		{
			itsX = value.x;
			itsY = value.y;
		}
	}

	public void SetTime(float theTime)
	{
		itsTime = theTime;
	}

	public float GetTime()
	{
		return itsTime;
	}

	public void SetSpeed(float theSpeed)
	{
		// Stores the magnitude, so a speed of -2 is kept as 2.
		itsSpeed = Mathf.Abs(theSpeed);
	}

	public float GetSpeed()
	{
		return itsSpeed;
	}
}
