using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script for gui fade-outs.
/// </summary>
public class TTGuiFlash : KGFObject
{
	//members
	private Color itsColor;
	private Image itsImage;
	public EndMethod itsEndMethod;

	#region Member Functions
	/// <summary>
	/// Generates a fade-out on the registered flash object.
	/// </summary>
	/// <param name="theEndMethod">Method after fadeout. No method if null.</param>
	public static void GenerateFlash(EndMethod theEndMethod)
	{
		// Needs a TTGuiFlash registered with KGFAccessor. The result is used without a null check.
		KGFAccessor.GetObject<TTGuiFlash>().Flash(theEndMethod);
	}

	protected override void KGFAwake()
	{
		base.KGFAwake();
		this.itsImage = GetComponent<Image>();
		// The image's starting RGB is kept. Only alpha changes after this.
		this.itsColor = this.itsImage.color;
		this.SetAlpha (0.0f);
	}

	/// <summary>
	/// Plays the flash.
	/// </summary>
	/// <param name="theEndMethod">Method after fadeout. No method if null.</param>
	public void Flash(EndMethod theEndMethod)
	{
		// A new flash replaces any pending end method, so an earlier one will not be called.
		this.itsEndMethod = theEndMethod;
		this.SetAlpha (1.0f);
		// iTween calls SetAlpha and OnCompleteFlash by name, so renaming them silently breaks the
		// fade. The image jumps to alpha 1 and then fades linearly from 0.5 to 0 over 0.3 s.
		Hashtable iTweenArgs = iTween.Hash("from", 0.5f, "to", 0.0f, "time", 0.3f, "onupdatetarget", this.gameObject, "onupdate", "SetAlpha", "oncompletetarget", this.gameObject, "oncomplete", "OnCompleteFlash", "easeType", iTween.EaseType.linear);
		iTween.ValueTo(this.gameObject, iTweenArgs);
	}

	private void SetAlpha(float theAlpha)
	{
		this.itsColor.a = theAlpha;
		this.itsImage.color = this.itsColor;
	}

	private void OnCompleteFlash()
	{
		this.SetAlpha (0f);
		if (this.itsEndMethod != null)
		{
			this.itsEndMethod();
		}
	}
	#endregion

	public delegate void EndMethod();
}
