/*
 * Fades a hierarchy of meshes through alpha. Each frame, a node's global alpha is its local alpha
 * times its parent's global alpha. That value is pushed down recursively to child nodes and
 * written into the alpha of the material color. On start, an optional animation clip plays from a
 * set time.
 */
using UnityEngine;

public class TTExportNode : MonoBehaviour
{
	public float itsAlphaLocal = 1f;

	private float itsAlphaGlobalOfParent = 1f;

	public float itsAlphaGlobal = 1f;

	public float itsAnimationTime;

	public AnimationClip itsAnimationClip;

	private MeshRenderer itsMeshRenderer;

	private void Start()
	{
		this.itsMeshRenderer = GetComponent<MeshRenderer>();

		if (this.itsAnimationClip != null)
		{
			Animation animation = gameObject.AddComponent<Animation>();
			animation.AddClip(this.itsAnimationClip, "clip1");
			// Playback starts at itsAnimationTime seconds instead of at zero.
			animation["clip1"].time = this.itsAnimationTime;
			animation["clip1"].clip.EnsureQuaternionContinuity();
			animation.Play("clip1");
		}
	}

	public void AdaptAlphaChildren()
	{
		int theChildCount = base.transform.childCount;

		// Only direct children are checked; a child without TTExportNode is skipped, and its
		// descendants are not reached.
		for (int theCounter = 0; theCounter < theChildCount; theCounter++)
		{
			TTExportNode theChild = base.transform.GetChild(theCounter).GetComponent<TTExportNode>();

			if (theChild != null)
			{
				theChild.SetAlphaGlobalOfParent(this.GetAlphaGlobal());
				theChild.AdaptAlphaChildren();
			}
		}
	}

	public float GetAlphaGlobal()
	{
		return this.itsAlphaGlobal;
	}

	public virtual void SetAlphaGlobalOfParent(float theAlpha)
	{
		this.itsAlphaGlobalOfParent = theAlpha;
		// Example: itsAlphaLocal 0.5 under a parent global alpha of 0.4 gives 0.2.
		this.itsAlphaGlobal = this.itsAlphaLocal * this.itsAlphaGlobalOfParent;
	}

	private void Update()
	{
		this.itsAlphaGlobal = this.itsAlphaLocal * this.itsAlphaGlobalOfParent;
		this.AdaptAlphaChildren();

		if (this.itsMeshRenderer != null)
		{
			// Materials without a _Color property keep their alpha unchanged.
			if (this.itsMeshRenderer.material.HasProperty("_Color"))
			{
				Color theColor = this.itsMeshRenderer.material.color;
				theColor.a = this.itsAlphaGlobal;
				this.itsMeshRenderer.material.color = theColor;
			}
		}
	}
}
