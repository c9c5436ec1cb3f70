// Stands in for UnityEngine.Camera: nothing is drawn; Render fills the target texture with the device camera image.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                        return camera;
                }
                return null;
            }
        }

        public void Render()
        {
            if (targetTexture != null)
                DeviceCamera.Fill(targetTexture.Pixels, targetTexture.width, targetTexture.height);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        /// <summary>A perspective ray from the camera's position through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tanHalf = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            float aspect = (float)pixelWidth / pixelHeight;
            var local = new Vector3((2f * position.x / pixelWidth - 1f) * tanHalf * aspect, (2f * position.y / pixelHeight - 1f) * tanHalf, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
