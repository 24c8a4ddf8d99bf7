/*
 * At start, builds a 1024 by 1024 texture that is grey from black at the bottom row to nearly
 * white at the top, and saves it as hsl.png in the data folder.
 */
using System.IO;
using UnityEngine;

public class HSLTextureGenerator : MonoBehaviour
{
    private int aTextureSize = 1024;
    
    // Start is called before the first frame update
    void Start()
    {
        var myTexture = new Texture2D(aTextureSize, aTextureSize);
        for(int x = 0; x < aTextureSize; x++)
        {
            for(int y = 0; y < aTextureSize; y++)
            {
                // Brightness depends only on the row: y = 512 gives 0.5 grey on every column.
                var myColor = new Color((float) y / aTextureSize,(float) y / aTextureSize,(float) y / aTextureSize);
                myTexture.SetPixel(x,y, myColor);
            }
        }
        
        byte[] bytes = myTexture.EncodeToPNG();
        System.IO.File.WriteAllBytes(Application.dataPath + "/hsl.png", bytes);
    }
}
