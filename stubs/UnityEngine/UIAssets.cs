// Stand-in for Unity (UnityEngine.Sprite, Font, TextAnchor, TextAsset): the assets and settings UI
// components hold, and text assets. Sprites keep their texture and rect; nothing is drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite aSprite = new Sprite();
            aSprite.texture = texture;
            aSprite.rect = rect;
            aSprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            return aSprite;
        }
    }

    public sealed class Font : Object
    {
    }

    public class TextAsset : Object
    {
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }
}
