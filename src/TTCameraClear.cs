/*
 * A MonoBehaviour with a protected integer constant and an empty pre-render callback.
 */
using UnityEngine;

public class TTCameraClear : MonoBehaviour {

	protected const int EPSR = 0x45505352;
	void OnPreRender () {
	}
}
