/*
 * Takes a photo of the AR view when the CapturePhoto event fires, rotates it to the device
 * orientation and saves it to the gallery as a JPEG. The coroutine plays the shutter sound, shows
 * the watermark and waits for frames to finish before reading the image back from a temporary
 * render texture. For ARCore and the no-AR mode, the main camera image is combined with the model
 * camera's texture through a material. For ARKit, a camera without UI renders straight into that
 * texture.
 */
using System;
using System.Collections;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class CapturePhoto : MonoBehaviour
{
    [SerializeField]
    private Camera modelCamera;

    [Header("AKit only")]
    [SerializeField]
    private Camera noUICamera;

    [SerializeField]
    private Image watermark;

    [Header("ARCore and NoAR only")]
    [SerializeField]
    private Material bgMaterial;

    [SerializeField]
    private Material photoMaterialPortrait;

    [SerializeField]
    private Material photoMaterialLandscapeLeft;
    
    [SerializeField]
    private Material photoMaterialLandscapeRight;

    [SerializeField]
    private RawImage modelImage;

    private AudioSource shutterSound;

    private void Awake()
    {
        shutterSound = GetComponent<AudioSource>();
        
        EventManager.StartListening(ARScreenEvents.CapturePhoto.GetEventID(),
            () =>
            {
                // The same event ID is raised again with true here and with false once the pixels
                // are read back, so listeners taking a bool can react around the capture.
                EventManager.TriggerEvent(ARScreenEvents.CapturePhoto.GetEventID(), true);
                StartCoroutine(Capture());
            }
        );
    }

    private IEnumerator Capture()
    {
        shutterSound.Play();
        if (watermark != null)
        {
            watermark.enabled = true;
        }
        // Waiting lets the frame with the watermark enabled finish before any read-back.
        yield return new WaitForEndOfFrame();

        string fileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + "{0}.jpg";

        int resHeight = Screen.height; 
        int resWidth = Screen.width;

        // The previously active render texture is restored after ReadPixels, so later rendering is
        // not left pointing at the photo texture.
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture.active = modelCamera.targetTexture;
        modelCamera.Render();

        Texture2D backgroundScreen = new Texture2D(resWidth, resHeight, TextureFormat.ARGB32, false);
        RenderTexture photoTexture = new RenderTexture(resWidth, resHeight, 0);
        
        yield return new WaitForEndOfFrame();

        if (ARChecker.ARMode == RexARSupportMode.ARCoreSupported || ARChecker.ARMode == RexARSupportMode.NoARSupport)
        {
            Material photoMaterial;
            if (DeviceOrientationListener.CurrentDeviceOrientation == DeviceOrientation.LandscapeLeft)
            {
                photoMaterial = photoMaterialPortrait;
            }
            else if (DeviceOrientationListener.CurrentDeviceOrientation == DeviceOrientation.LandscapeRight)
            {
                photoMaterial = photoMaterialPortrait;
            }
            else
            {
                photoMaterial = photoMaterialPortrait;
            }

            // The shader receives the model camera's render and the model image's alpha as its
            // transparency; the blit then runs photoTexture through the material in place.
            photoMaterial.SetTexture("_ModelTex", modelCamera.targetTexture);
            photoMaterial.SetFloat("_ModelTransparency", modelImage.color.a);

            Camera.main.targetTexture = photoTexture;
            Camera.main.Render();
            yield return new WaitForEndOfFrame();
            
            Graphics.Blit(photoTexture, photoTexture, photoMaterial);

            // Clearing the target returns the main camera to rendering on screen.
            Camera.main.targetTexture = null;
        }
        
        else if (ARChecker.ARMode == RexARSupportMode.ARKitSupported)
        {
            if (noUICamera.targetTexture != null)
            {
                // The old target is the photo texture kept from the previous capture.
                Destroy(noUICamera.targetTexture);
            }
            noUICamera.targetTexture = photoTexture;
            RenderTexture.active = noUICamera.targetTexture;
            noUICamera.Render();
        }

        RenderTexture.active = photoTexture;
        // ReadPixels copies from the active render texture, switched to photoTexture just above,
        // into the CPU-side texture.
        backgroundScreen.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
        RotateAccordingToOrientation(resHeight, resWidth, ref backgroundScreen);
        RenderTexture.active = currentRT;

        // Only ARKit keeps the photo texture, as the no-UI camera's target until the next capture.
        if (ARChecker.ARMode != RexARSupportMode.ARKitSupported)
        {
            Destroy(photoTexture);
        }

        EventManager.TriggerEvent(ARScreenEvents.CapturePhoto.GetEventID(), false);
        
        // Quality 90 on the 0 to 100 scale; the texture is destroyed right after because only the
        // bytes are needed.
        byte[] bytesJPG = backgroundScreen.EncodeToJPG(90);
        Destroy(backgroundScreen);

        if (watermark != null)
        {
            watermark.enabled = false;
        }
 	    
        NativeGallery.SaveImageToGallery(bytesJPG, 
            AppConfiguration.AlbumName,
            fileName,
            (string error) =>
        {
            if (!string.IsNullOrEmpty (error))
                Debug.Log ("Media Save error " + error);
        });
    }

    private void RotateAccordingToOrientation(int resHeight, int resWidth, ref Texture2D backgroundScreen)
    {
        // Portrait leaves the texture unchanged; any other orientation turns it a quarter turn, so
        // width and height swap.
        if (DeviceOrientationListener.CurrentDeviceOrientation != DeviceOrientation.Portrait)
        {
            Color32[] origPixels = backgroundScreen.GetPixels32();
            Color32[] rotatedPixels = new Color32[resWidth * resHeight];
            
            int rotatedIndex, sourceIndex;

            bool invert = DeviceOrientationListener.CurrentDeviceOrientation == DeviceOrientation.LandscapeRight;
            for (int j = 0; j < resHeight; ++j)
            {
                for (int i = 0; i < resWidth; ++i)
                {
                    // Source pixel (i, j) goes to row i, column resHeight-1-j of the
                    // resHeight-wide output; with width 4 and height 2, (0,0) lands at index 1 and
                    // (3,1) at index 6.
                    rotatedIndex = (i + 1) * (resHeight) - j - 1;
                    // With invert the source is read back to front, a half turn, so the combined
                    // result is the opposite quarter turn from the non-inverted case.
                    sourceIndex = (invert)
                        ? origPixels.Length - 1 - (j * resWidth + i)
                        : j * resWidth + i;
                        
                    rotatedPixels[rotatedIndex] = origPixels[sourceIndex];
                }
            }
        
            // The texture returned through ref replaces the read-back one, which is destroyed here.
            Destroy(backgroundScreen);
            backgroundScreen = new Texture2D(resHeight, resWidth);
            backgroundScreen.SetPixels32(rotatedPixels);
            backgroundScreen.Apply();
        }
    }
}
