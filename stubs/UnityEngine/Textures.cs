// Stand-in for Unity (UnityEngine.Texture, Texture2D, RenderTexture and their enums): textures keep
// their size and settings. A Texture2D holds real pixels (row 0 at the bottom, as in Unity): Get/SetPixel,
// GetPixelBilinear, GetPixels32, ReadPixels from RenderTexture.active, LoadImage through StbImageSharp,
// EncodeToPNG through StbImageWriteSharp. A RenderTexture is not rendered into (cameras draw nothing):
// its pixels read blank (transparent black).
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public class Texture : Object
    {
        protected int itsWidth;
        protected int itsHeight;

        public virtual int width { get { return itsWidth; } set { throw new NotImplementedException(); } }
        public virtual int height { get { return itsHeight; } set { throw new NotImplementedException(); } }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;

        // The pixels a reader sees, row by row from the bottom: blank unless the texture holds its own.
        internal virtual Color[] GetPixelData() { return new Color[itsWidth * itsHeight]; }
    }

    public sealed class Texture2D : Texture
    {
        private TextureFormat itsFormat;
        private Color[] itsPixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored and no mip levels are kept, unlike Unity, where true gives the
        /// texture a full mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            itsWidth = width;
            itsHeight = height;
            itsFormat = textureFormat;
            itsPixels = new Color[width * height];
        }

        public override int width { get { return itsWidth; } set { throw new NotImplementedException("Texture2D width is read-only"); } }
        public override int height { get { return itsHeight; } set { throw new NotImplementedException("Texture2D height is read-only"); } }

        internal override Color[] GetPixelData() { return itsPixels; }

        public Color GetPixel(int x, int y)
        {
            if (itsWidth == 0 || itsHeight == 0) return new Color(0f, 0f, 0f, 0f);
            return itsPixels[Wrap(y, itsHeight) * itsWidth + Wrap(x, itsWidth)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= itsWidth || y >= itsHeight) return;
            itsPixels[y * itsWidth + x] = color;
        }

        public Color32[] GetPixels32()
        {
            Color32[] aResult = new Color32[itsPixels.Length];
            for (int i = 0; i < itsPixels.Length; i++) aResult[i] = itsPixels[i];
            return aResult;
        }

        // Bilinear sample at normalised coordinates; texel centres sit at (i + 0.5) / size.
        public Color GetPixelBilinear(float u, float v)
        {
            if (itsWidth == 0 || itsHeight == 0) return new Color(0f, 0f, 0f, 0f);
            float aX = u * itsWidth - 0.5f, aY = v * itsHeight - 0.5f;
            int aX0 = (int)Math.Floor(aX), aY0 = (int)Math.Floor(aY);
            float aFracX = aX - aX0, aFracY = aY - aY0;
            Color aBottom = Color.Lerp(GetPixel(aX0, aY0), GetPixel(aX0 + 1, aY0), aFracX);
            Color aTop = Color.Lerp(GetPixel(aX0, aY0 + 1), GetPixel(aX0 + 1, aY0 + 1), aFracX);
            return Color.Lerp(aBottom, aTop, aFracY);
        }

        // Pixels are kept on this side only: there is no GPU copy to upload to.
        public void Apply()
        {
        }

        // Copies the rectangle of the active render texture to (destX, destY) of this texture; with no
        // active render texture (the screen, which is not drawn here) the rectangle reads blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture aSource = RenderTexture.active;
            Color[] aSourcePixels = aSource != null ? aSource.GetPixelData() : null;
            int aStartX = (int)source.x, aStartY = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int aSourceX = aStartX + x, aSourceY = aStartY + y;
                    Color aColor = new Color(0f, 0f, 0f, 0f);
                    if (aSource != null && aSourceX >= 0 && aSourceY >= 0 && aSourceX < aSource.width && aSourceY < aSource.height)
                    {
                        aColor = aSourcePixels[aSourceY * aSource.width + aSourceX];
                    }
                    SetPixel(destX + x, destY + y, aColor);
                }
            }
        }

        // Replaces size and pixels with the decoded PNG or JPG; false (texture unchanged) if it can't be read.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult anImage;
            try
            {
                anImage = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            itsWidth = anImage.Width;
            itsHeight = anImage.Height;
            bool aHasAlpha = anImage.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha
                || anImage.SourceComp == StbImageSharp.ColorComponents.GreyAlpha;
            itsFormat = aHasAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            itsPixels = new Color[itsWidth * itsHeight];
            for (int y = 0; y < itsHeight; y++)
            {
                int aRow = (itsHeight - 1 - y) * itsWidth * 4;
                for (int x = 0; x < itsWidth; x++)
                {
                    int i = aRow + x * 4;
                    itsPixels[y * itsWidth + x] = new Color32(anImage.Data[i], anImage.Data[i + 1], anImage.Data[i + 2], anImage.Data[i + 3]);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            bool aHasAlpha = itsFormat != TextureFormat.RGB24;
            int aChannels = aHasAlpha ? 4 : 3;
            byte[] aData = new byte[itsWidth * itsHeight * aChannels];
            for (int y = 0; y < itsHeight; y++)
            {
                int aRow = (itsHeight - 1 - y) * itsWidth * aChannels;
                for (int x = 0; x < itsWidth; x++)
                {
                    Color32 aColor = itsPixels[y * itsWidth + x];
                    int i = aRow + x * aChannels;
                    aData[i] = aColor.r;
                    aData[i + 1] = aColor.g;
                    aData[i + 2] = aColor.b;
                    if (aHasAlpha) aData[i + 3] = aColor.a;
                }
            }
            using (MemoryStream aStream = new MemoryStream())
            {
                StbImageWriteSharp.ImageWriter aWriter = new StbImageWriteSharp.ImageWriter();
                aWriter.WritePng(aData, itsWidth, itsHeight,
                    aHasAlpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, aStream);
                return aStream.ToArray();
            }
        }

        private int Wrap(int theCoordinate, int theSize)
        {
            if (wrapMode == TextureWrapMode.Clamp) return Math.Min(Math.Max(theCoordinate, 0), theSize - 1);
            int aResult = theCoordinate % theSize;
            return aResult < 0 ? aResult + theSize : aResult;
        }
    }

    public class RenderTexture : Texture
    {
        private bool itsIsCreated;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            itsWidth = width;
            itsHeight = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// Setting it only stores the reference here, while in Unity it also switches the render
        /// target that drawing and ReadPixels use.
        /// </summary>
        public static RenderTexture active { get; set; }

        /// <summary>
        /// The size can be set at any time here, even after Create, whereas Unity refuses to resize
        /// a render texture that is already created and logs an error.
        /// </summary>
        public override int width { get { return itsWidth; } set { itsWidth = value; } }
        public override int height { get { return itsHeight; } set { itsHeight = value; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool autoGenerateMips { get; set; } = true;
        public bool useMipMap { get; set; }

        /// <summary>
        /// Allocates nothing and always reports success, unlike Unity, which creates the GPU
        /// resource and can return false.
        /// </summary>
        public bool Create()
        {
            itsIsCreated = true;
            return true;
        }

        public bool IsCreated() { return itsIsCreated; }

        public void Release()
        {
            itsIsCreated = false;
        }

        // Its contents are blank anyway.
        public void DiscardContents()
        {
        }
    }
}
