/*
 * Shows one toast at a time on a canvas. The static Show methods queue the work onto the main
 * thread, where any current toast is dismissed and a coroutine shows the text, holds it for
 * displayTime and then fades it out over fadeoutTime. Errors and plain messages differ only in
 * background colour.
 */
using PelteRel.Rex.Utils;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(CanvasController))]
public class Toast : InstancedMonoBehaviour<Toast>
{
    private enum MessageType
    {
        Message,
        Error
    }

    #region Message Visuals
    [Header("UI Elements")]
    [SerializeField] private Image panelBackground = null;
    [SerializeField] private TextMeshProUGUI toastText = null;

    [Header("Colors")]
    [SerializeField] private Color backgroundMessage = default(Color);
    [SerializeField] private Color backgroundError = default(Color);

    private CanvasController canvasController;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Handle of the running toast routine, kept so that a newer toast or Dismiss can stop it
    /// midway.
    /// </summary>
    private Coroutine toastCoroutine;
    #endregion

    #region Timing
    [Header("Timing")]
    [SerializeField, Range(0.1f, 2f)] private float displayTime = 1.5f;
    [SerializeField, Range(0.1f, 2f)] private float fadeoutTime = 2.0f;
    #endregion

    private void Awake()
    {
        InitializeInstance();
        canvasController = GetComponent<CanvasController>();
        canvasGroup = GetComponent<CanvasGroup>();
        canvasController.SetCanvasEnabled(false);
    }

    #region Public API
    public static void ShowError(string message)
    {
        Instance.DisplayToast(message, MessageType.Error);
    }

    public static void ShowMessage(string message)
    {
        Instance.DisplayToast(message, MessageType.Message);
    }

    public static void Dismiss()
    {
        Instance.DismissToast();
    }
    #endregion

    private void DismissToast()
    {
        // StopCoroutine leaves the alpha and the canvas wherever the fade had reached, so both are
        // reset right after.
        if (toastCoroutine != null)
        {
            StopCoroutine(toastCoroutine);
        }
        canvasGroup.alpha = 0f;
        canvasController.SetCanvasEnabled(false);
    }

    private void DisplayToast(string message, MessageType type)
    {
        // Queued through ExecuteOnMainThread, so the UI changes and StartCoroutine run inside a
        // frame's Update even when called from another thread.
        ExecuteOnMainThread.EnqueueAction(() =>
        {
            DismissToast();
            toastCoroutine = StartCoroutine(ToastRoutine(message, type));

        });
    }

    private IEnumerator ToastRoutine(string message, MessageType type)
    {
        float timePassed = 0f;
        canvasController.SetCanvasEnabled(true);
        toastText.text = message;
        switch (type)
        {
            case MessageType.Message:
                panelBackground.color = backgroundMessage;
                break;
            case MessageType.Error:
                panelBackground.color = backgroundError;
                break;
            default:
                panelBackground.color = backgroundMessage;
                break;
        }
        canvasGroup.alpha = 1f;
        yield return new WaitForSeconds(displayTime);
        while (timePassed < fadeoutTime)
        {
            // For example, with fadeoutTime 2, after 0.5 seconds of fading the alpha is Lerp(1, 0,
            // 0.25) = 0.75.
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, timePassed / fadeoutTime);
            yield return null;
            timePassed += Time.deltaTime;
        }
        // The loop can exit before the alpha reaches 0, so it is set to exactly 0 before the
        // canvas is hidden.
        canvasGroup.alpha = 0f;
        canvasController.SetCanvasEnabled(false);
    }
}
