using UnityEngine;

//Created this to explicitly discard contents just after every viewport render

public class TTCameraPostRenderRenderTextureDiscardContents : MonoBehaviour
{
	RenderTexture itsRenderTexture;

	/// <summary>
	/// Runs after this GameObject's camera renders. With no texture set yet, nothing happens.
	/// </summary>
	void OnPostRender()
	{
		if (itsRenderTexture != null)
		{
			itsRenderTexture.DiscardContents();
		}
	}

	public void SetRenderTexture(RenderTexture theRenderTexture)
	{
		itsRenderTexture = theRenderTexture;
	}
}
