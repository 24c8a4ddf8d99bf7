// Stand-in for the FXAA image effect component (a legacy post effect on a camera): plain, it holds
// whether it is enabled and renders nothing.
using UnityEngine;

public class FXAA : MonoBehaviour
{
}
