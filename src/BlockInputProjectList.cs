/*
 * Turns its own canvas on when any listed canvas is enabled and off otherwise. It starts hidden in
 * Start and updates only when CheckIfBlockingNeeded is called.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CanvasController))]
public class BlockInputProjectList : MonoBehaviour
{
    [SerializeField] private List<CanvasController> canvasesToCheck;

    private CanvasController canvasController;


    private void Start()
    {
        canvasController = GetComponent<CanvasController>();
        canvasController.SetCanvasEnabled(false);
    }

    public void CheckIfBlockingNeeded()
    {
        // The controller is fetched here too because this can be called before Start has run.
        if (canvasController == null)
        {
            canvasController = GetComponent<CanvasController>();
        }

        var enableMe = false;

        foreach (var canvas in canvasesToCheck)
        {
            enableMe |= canvas.IsCanvasEnabled;
        }

        canvasController.SetCanvasEnabled(enableMe);
    }
}
