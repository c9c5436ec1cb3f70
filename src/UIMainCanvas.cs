using UnityEngine;


/// <summary>
/// Activates every child canvas object, inactive ones included, so CanvasControllers can find each
/// other through GetComponentsInChildren.
/// </summary>
public class UIMainCanvas : MonoBehaviour
{
    #region Unity Callbacks

    private void Awake()
    {
        /*
         * All active canvases are required for the CanvasController to find them and save their state (active/inactive).
         * To make this process more intuitive all child canvases will do a SetActive(true) at start up,
         * afterwards the CanvasController will set these canvases back to their original visibility.
         */
        CanvasController[] childCanvasControllers = GetComponentsInChildren<CanvasController>(true);
        foreach (CanvasController canvasController in childCanvasControllers)
        {
            canvasController.gameObject.SetActive(true);
        }
    }
    #endregion
}
