// Stand-in for the Unity engine (UnityEngine.dll): textures, render textures and PNG (through BigGustave),
// rows bottom first as in Unity. It is not Unity.
using System;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each texture's pixels in a plain in-memory array, rows bottom first, and copies them
    /// between textures and PNG bytes.
    /// </summary>
    public enum TextureWrapMode { Repeat, Clamp }

    public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    public enum RenderTextureFormat { Default = 7 }

    public enum RenderTextureReadWrite { Default, Linear }

    public class Texture : Object
    {
        internal Color32[] m_Pixels;

        public int width { get; internal set; }

        public int height { get; internal set; }

        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        public void SetPixels32(Color32[] colors) => m_Pixels = (Color32[])colors.Clone();

        public void SetPixels(Color[] colors) => m_Pixels = colors.Select(color => (Color32)color).ToArray();

        /// <summary>
        /// Empty because the pixels exist only in the array, whereas Unity's Apply uploads changed
        /// pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    m_Pixels[(destY + y) * width + destX + x] = from.m_Pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }
    }

    public class Cubemap : Texture
    {
        private readonly Color[][] m_Faces = new Color[6][];

        public Cubemap(int width)
        {
            this.width = height = width;
            for (int i = 0; i < 6; i++)
                m_Faces[i] = new Color[width * width];
        }

        public Color[] GetPixels(CubemapFace face) => (Color[])m_Faces[(int)face].Clone();

        public void SetPixels(Color[] colors, CubemapFace face) => m_Faces[(int)face] = (Color[])colors.Clone();
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new Color32[width * height];
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Ignores depth, format and read/write and always creates a new texture, while Unity may
        /// return a pooled one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new RenderTexture(width, height);

        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
    }

    public static class Graphics
    {
        // Copies the pixels, sampling the nearest one when the sizes differ.
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.m_Pixels[y * dest.width + x] = source.m_Pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var builder = PngBuilder.Create(tex.width, tex.height, true);
            for (int y = 0; y < tex.height; y++)
                for (int x = 0; x < tex.width; x++)
                {
                    var p = tex.m_Pixels[y * tex.width + x];
                    builder.SetPixel(new Pixel(p.r, p.g, p.b, p.a, false), x, tex.height - 1 - y);
                }
            return builder.Save();
        }

        // False when the bytes are no image.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            Png png;
            try
            {
                png = Png.Open(data);
            }
            catch (Exception)
            {
                return false;
            }
            tex.width = png.Width;
            tex.height = png.Height;
            tex.m_Pixels = new Color32[png.Width * png.Height];
            for (int y = 0; y < png.Height; y++)
                for (int x = 0; x < png.Width; x++)
                {
                    var p = png.GetPixel(x, png.Height - 1 - y);
                    tex.m_Pixels[y * png.Width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }
    }
}
