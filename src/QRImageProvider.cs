/*
 * Renders a background camera into a downscaled render texture and copies its pixels to the CPU as
 * a QRImage for QR scanning. Start creates both buffers sized from the screen, GetQRImage renders,
 * reads the pixels back and wraps them with their size and scale factor, and OnDestroy releases
 * both. GetQRImage therefore needs Start to have run first.
 */
using UnityEngine;

[RequireComponent(typeof(QRScanController))]
public class QRImageProvider : MonoBehaviour
{
    [SerializeField]
    private Camera backGroundRenderCamera;
    [SerializeField]
    private int renderTextureDownScale = 4;
    
    
    private RenderTexture backGroundRenderTexture;
    private Texture2D texture2D;
    private Rect rectReadPicture;

    void Start()
    {
        // Integer division sets the size, e.g. 1080x1920 with downscale 4 gives 270x480; depth 0
        // means no depth buffer.
        backGroundRenderTexture = new RenderTexture(Screen.width / renderTextureDownScale, Screen.height / renderTextureDownScale, 0, RenderTextureFormat.ARGB32);
        backGroundRenderTexture.dimension = UnityEngine.Rendering.TextureDimension.Tex2D;
        backGroundRenderTexture.antiAliasing = 1;
        backGroundRenderTexture.useMipMap = false;
        backGroundRenderTexture.wrapMode = TextureWrapMode.Clamp;
        backGroundRenderTexture.filterMode = FilterMode.Point;
        backGroundRenderCamera.targetTexture = backGroundRenderTexture;
        Debug.Log(name + " created render Texture for BG: " + backGroundRenderTexture.width + "x" + backGroundRenderTexture.height);
        texture2D = new Texture2D(backGroundRenderTexture.width, backGroundRenderTexture.height, TextureFormat.RGB24, false);
        rectReadPicture = new Rect(0, 0, backGroundRenderTexture.width, backGroundRenderTexture.height);
    }

    void OnDestroy()
    {
        Destroy(backGroundRenderTexture);
        Destroy(texture2D);
    }

    public QRImage GetQRImage() {
        backGroundRenderCamera.Render();
        // ReadPixels reads from the active render texture, so it is set just before and cleared
        // right after.
        RenderTexture.active = backGroundRenderTexture;
        texture2D.ReadPixels(rectReadPicture, 0, 0);
        texture2D.Apply();
        RenderTexture.active = null;
        return new QRImage(texture2D.GetPixels32(), backGroundRenderTexture.width, backGroundRenderTexture.height, renderTextureDownScale);
    }

    /// <summary>
    /// Carries the downscale factor with the pixels so image coordinates can be scaled back to
    /// screen coordinates.
    /// </summary>
    public class QRImage {
        public int RenderTextureDownScale { get; private set; }
        public Color32[] Image { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public QRImage(Color32[] image, int width, int height, int renderTextureDownScale){
            Image = image;
            Width = width;
            Height = height;
            RenderTextureDownScale = renderTextureDownScale;
        }
    }
}
