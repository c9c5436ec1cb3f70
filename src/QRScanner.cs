/*
 * Decodes a QR code from an image with ZXing and converts its result points into Y-mirrored
 * coordinates scaled by the image's downscale factor. It keeps them for later callers and returns
 * their bounding box.
 */
using System.Collections.Generic;
using UnityEngine;

public class QRScanner : MonoBehaviour
{
    private ZXing.QrCode.QRCodeReader reader;

    /// <summary>
    /// Null until the first successful decode, replaced on each success and left unchanged on
    /// failure.
    /// </summary>
    private List<Vector3> lastResultPoints;

    private void Start()
    {
        reader = new ZXing.QrCode.QRCodeReader();
    }

    public bool DecodeQRCode(QRImageProvider.QRImage qrImage, out Bounds qrBounds, out string text)
    {
        var luminanceSource = new ZXing.Color32LuminanceSource(qrImage.Image, qrImage.Width, qrImage.Height);
        var binarizer = new ZXing.Common.HybridBinarizer(luminanceSource);
        var bitmap = new ZXing.BinaryBitmap(binarizer);

        var result = reader.decode(bitmap);

        if (result != null)
        {
            ZXing.ResultPoint[] points = result.ResultPoints;

            lastResultPoints = new List<Vector3>();

            // Bounds start at the first point so the default zero-size box does not pull in the
            // origin. For point (40, 30) in a 240-high image with factor 4, the result is (160,
            // 840, 0).
            var bounds = new Bounds
            {
                center = new Vector3(points[0].X, qrImage.Height - points[0].Y, 0) * qrImage.RenderTextureDownScale
            };
            foreach (var point in points)
            {
                Vector3 p = new Vector3(point.X, qrImage.Height - point.Y, 0) * qrImage.RenderTextureDownScale;
                lastResultPoints.Add(p);
                bounds.Encapsulate(p);
            }

            qrBounds = bounds;
            // A null decoded text becomes empty so callers can call string methods on it.
            text = result.Text ?? string.Empty;

            return true;
        }

        text = string.Empty;
        qrBounds = new Bounds();
        return false;
    }

    public List<Vector3> GetLastResultPoints()
    {
        return lastResultPoints;
    }
}
