/*
 * Caches the crosshair's transform in Awake and stores its color mode and visibility flag, which
 * other code reads back through the getters.
 */
using UnityEngine;

public class TTCrossHair : MonoBehaviour
{
	public enum ColorMode
	{
		White,
		Red,
		Gray
	}

	private Transform itsTransform;

	/// <summary>
	/// The crosshair counts as shown until Show(false) is called.
	/// </summary>
	private bool itsShow = true;

	private TTCrossHair.ColorMode itsColor;

	private void Awake()
	{
		this.itsTransform = transform;
	}

	public void SetColor(TTCrossHair.ColorMode theColor)
	{
		this.itsColor = theColor;
	}

	public void Show(bool theShow)
	{
		this.itsShow = theShow;
	}

	public Transform GetTransform()
	{
		return this.itsTransform;
	}

	public TTCrossHair.ColorMode GetColor()
	{
		return this.itsColor;
	}

	public bool IsShow()
	{
		return this.itsShow;
	}
}
