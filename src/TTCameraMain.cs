/*
 * Renders the main camera into an offscreen texture 2048 pixels wide whose height follows the
 * screen aspect. A quad, parented one unit in front of the camera and sized to fill its
 * orthographic view, then shows that texture. The quad uses itsRenderTextureMaterial, which must
 * be assigned, and sits on the "rendertexture" layer.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class TTCameraMain : TTCamera
{
	private RenderTexture itsRenderTexture;

	public Material itsRenderTextureMaterial;

	private GameObject itsRenderTextureGameObject;

	private void Start()
	{
		// The camera's target is set only after the texture has been created and bound to the
		// material.
		CreateRenderTexture(2048);
		itsCamera.targetTexture = itsRenderTexture;
	}

	private void CreateRenderTexture(int theSize)
	{
		float num = (float)Screen.width / (float)Screen.height;
		int num2 = theSize;
		// Example: a 1920x1080 screen has aspect 1.778, giving 2048 / 1.778 ≈ 1152 pixels of
		// height.
		int num3 = (int)((float)num2 / num);
        itsRenderTexture = new RenderTexture(num2, num3, 24, RenderTextureFormat.ARGB32);
		itsRenderTexture.antiAliasing = 0;
		itsRenderTexture.anisoLevel = 1;
        itsRenderTexture.filterMode = FilterMode.Trilinear;
        itsRenderTexture.autoGenerateMips = false;
		itsRenderTexture.useMipMap = false;
		itsRenderTexture.Create();
		itsRenderTextureMaterial.SetTexture("_MainTex", itsRenderTexture);
		itsRenderTextureGameObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
		itsRenderTextureGameObject.transform.parent = transform;
		itsRenderTextureGameObject.transform.localPosition = new Vector3(0f, 0f, 1f);
		itsRenderTextureGameObject.transform.localRotation = Quaternion.identity;
		// The quad is as tall as the visible height (twice the orthographic size) and as wide as
		// that times the screen aspect, so it covers the view.
		float num4 = itsCamera.orthographicSize * 2f;
		float x = num * num4;
		float y = num4;
		itsRenderTextureGameObject.transform.localScale = new Vector3(x, y, 1f);
		itsRenderTextureGameObject.layer = LayerMask.NameToLayer("rendertexture");
		itsRenderTextureGameObject.name = "RenderTextureQuad";
		itsRenderTextureGameObject.GetComponent<MeshRenderer>().material = itsRenderTextureMaterial;
    }
}
