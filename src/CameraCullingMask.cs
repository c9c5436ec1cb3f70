/*
 * Switches which layers the attached camera draws by replacing its culling mask with a mask built
 * from layer names. Awake starts with both Models and Planes visible. The public methods then swap
 * the mask, and ShowModelOnly keeps the planes visible when the build setting asks for it.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraCullingMask : MonoBehaviour
{
    private Camera thisCamera;

    void Awake()
    {
        thisCamera = GetComponent<Camera>();
        TurnOnLayers(new string[] { "Models", "Planes" });
    }

    /// <summary>
    /// Set culling mask to the specified layers
    /// </summary>
    public void TurnOnLayers(params string[] layers)
    {
        Debug.Log("TurnOnLayers");
        thisCamera.cullingMask = LayerMask.GetMask(layers);
    }

    public void ShowPlanesOnly()
    {
        Debug.Log("show planes only");
        thisCamera.cullingMask = LayerMask.GetMask(new string[] { "Planes" });
    }

    public void ShowModelOnly()
    {
        Debug.Log("show model only");
        if (BuildSettings.Instance.AlwaysShowPlanes)
        {
            thisCamera.cullingMask = LayerMask.GetMask(new string[] { "Models", "Planes" });
        }
        else
        {
            thisCamera.cullingMask = LayerMask.GetMask(new string[] { "Models" });
        }
    }
}
