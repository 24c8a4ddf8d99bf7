/*
 * Paints the Image on the same object a fixed dark gray once, at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class TTGuiBackground : MonoBehaviour
{

    Image itsImage;
    Color itsColorNormal = new Color(38/255f, 38/255f, 38/255f);

    void Start()
    {
        itsImage = GetComponent<Image>();
        itsImage.color = itsColorNormal;
    }
}
