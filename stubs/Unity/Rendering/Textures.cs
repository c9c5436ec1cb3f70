// Stands in for Unity's RenderTexture, Texture2D, Graphics.Blit and texture enums: Color32 pixels in rows bottom-up, nothing on a GPU.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Tex2D = 2 }
}

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public Rendering.TextureDimension dimension { get; set; } = Rendering.TextureDimension.Tex2D;
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// textureFormat and mipChain are ignored here, whereas Unity uses them for the texel
        /// layout and the mip levels.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Copies a rectangle of RenderTexture.active to (destX, destY) of this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            // With no active render texture this stub copies nothing, whereas Unity reads from the
            // screen.
            if (from == null) return;
            Graphics.Copy(from.Pixels, from.width, from.height, (int)source.x, (int)source.y, Pixels, width, height, destX, destY, (int)source.width, (int)source.height);
        }

        /// <summary>
        /// Does nothing here, whereas Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, Pixels, Math.Min(colors.Length, width * height));

        public byte[] EncodeToJPG(int quality = 75)
        {
            var rgb = new byte[width * height * 3];
            var source = Pixels;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    var c = source[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 3;
                    rgb[i] = c.r; rgb[i + 1] = c.g; rgb[i + 2] = c.b;
                }
            }
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(rgb, width, height, ColorComponents.RedGreenBlue, stream, quality);
            return stream.ToArray();
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null);

        /// <summary>Copies the source stretched to the target; the material's shader is not run.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            var from = source is RenderTexture rt ? rt.Pixels : (source as Texture2D)?.Pixels;
            // A null target draws nothing here, whereas Unity blits to the screen; sampling also
            // takes the nearest pixel whatever the filter mode.
            if (from == null || dest == null || ReferenceEquals(source, dest)) return;
            var to = dest.Pixels;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    to[y * dest.width + x] = from[(y * source.height / dest.height) * source.width + x * source.width / dest.width];
        }

        internal static void Copy(Color32[] from, int fromWidth, int fromHeight, int fromX, int fromY,
            Color32[] to, int toWidth, int toHeight, int toX, int toY, int width, int height)
        {
            for (int y = 0; y < height; y++)
            {
                int sy = fromY + y, dy = toY + y;
                if (sy < 0 || sy >= fromHeight || dy < 0 || dy >= toHeight) continue;
                for (int x = 0; x < width; x++)
                {
                    int sx = fromX + x, dx = toX + x;
                    if (sx >= 0 && sx < fromWidth && dx >= 0 && dx < toWidth)
                        to[dy * toWidth + dx] = from[sy * fromWidth + sx];
                }
            }
        }
    }
}
