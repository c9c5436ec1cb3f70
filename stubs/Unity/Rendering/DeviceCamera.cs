// Stands in for the phone's camera feed: the host sets the picture (a PNG) that the AR background shows.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public static class DeviceCamera
    {
        private sealed class Picture
        {
            public int Width, Height;
            public byte[] Rgba; // rows top-down, as in the file
            public readonly Dictionary<(int, int), Color32[]> Scaled = new Dictionary<(int, int), Color32[]>();
        }

        private static volatile Picture picture;

        static DeviceCamera() => Engine.Resetting += Clear;

        /// <summary>Host hook: the camera now sees this PNG; null clears it (black).</summary>
        public static void SetImage(string pngPath)
        {
            if (pngPath == null)
            {
                picture = null;
                return;
            }
            var image = ImageResult.FromMemory(File.ReadAllBytes(pngPath), ColorComponents.RedGreenBlueAlpha);
            picture = new Picture { Width = image.Width, Height = image.Height, Rgba = image.Data };
        }

        public static void Clear() => picture = null;

        /// <summary>Fills bottom-up Color32 rows with the picture stretched to width x height; black without one.</summary>
        internal static void Fill(Color32[] target, int width, int height)
        {
            var p = picture;
            if (p == null)
            {
                Array.Fill(target, new Color32(0, 0, 0, 255));
                return;
            }

            lock (p)
            {
                if (!p.Scaled.TryGetValue((width, height), out var scaled))
                {
                    p.Scaled[(width, height)] = scaled = Scale(p, width, height);
                }
                Array.Copy(scaled, target, Math.Min(scaled.Length, target.Length));
            }
        }

        // Each target pixel is the average of the source pixels it covers (at least one).
        private static Color32[] Scale(Picture p, int width, int height)
        {
            var result = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int row = height - 1 - y;
                int sy0 = (int)((long)row * p.Height / height), sy1 = Math.Max(sy0 + 1, (int)((long)(row + 1) * p.Height / height));
                for (int x = 0; x < width; x++)
                {
                    int sx0 = (int)((long)x * p.Width / width), sx1 = Math.Max(sx0 + 1, (int)((long)(x + 1) * p.Width / width));
                    int r = 0, g = 0, b = 0, a = 0, n = 0;
                    for (int sy = sy0; sy < sy1; sy++)
                    {
                        for (int sx = sx0; sx < sx1; sx++, n++)
                        {
                            int i = (sy * p.Width + sx) * 4;
                            r += p.Rgba[i]; g += p.Rgba[i + 1]; b += p.Rgba[i + 2]; a += p.Rgba[i + 3];
                        }
                    }
                    result[y * width + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
                }
            }
            return result;
        }
    }
}
