// Stands in for ZXing.Net's Unity binding Color32LuminanceSource: Unity's bottom-up Color32 rows as a top-down luminance image.
using UnityEngine;

namespace ZXing
{
    public class Color32LuminanceSource : BaseLuminanceSource
    {
        public Color32LuminanceSource(Color32[] color32s, int width, int height) : base(width, height)
        {
            for (int y = 0; y < height; y++)
            {
                int row = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    var c = color32s[row + x];
                    luminances[y * width + x] = (byte)((c.r * 77 + c.g * 150 + c.b * 29) >> 8);
                }
            }
        }

        protected Color32LuminanceSource(byte[] luminanceArray, int width, int height) : base(luminanceArray, width, height)
        {
        }

        protected override LuminanceSource CreateLuminanceSource(byte[] newLuminances, int width, int height) =>
            new Color32LuminanceSource(newLuminances, width, height);
    }
}
