// Stand-in for FarrokhGames' shader package (FarrokhGames.Shaders): TTGuiColorChooser imports the
// namespace and calls nothing from it; this plain component (holding its values) only makes it exist.
using UnityEngine;

namespace FarrokhGames.Shaders
{
    public class HSVModifier : MonoBehaviour
    {
        public float Hue;
        public float Saturation = 1f;
        public float Value = 1f;
    }
}
