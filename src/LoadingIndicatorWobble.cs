/*
 * Pulses a loading indicator by squashing and stretching it in turns. SetEnabled shows or hides
 * the parent canvas and pauses the animation, and a scene reset event hides it.
 */
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Utils;
using UnityEngine;

public class LoadingIndicatorWobble : InstancedMonoBehaviour<LoadingIndicatorWobble>
{
    [SerializeField] private float change = 0.05f;
    [SerializeField] private float wobbleTime = 0.7f;

    private float progress = 0.5f;
    private int direction = 1;

    private Vector3 initialScale;
    private float minVal;
    private float maxVal;

    private CanvasController canvasController;

    private void Awake()
    {
        InitializeInstance();
        canvasController = GetComponentInParent<CanvasController>();

        // With change 0.05, each axis ranges from 0.95 to 1.05.
        minVal = 1.0f - change;
        maxVal = 1.0f + change;

        EventManager.StartListening(EventDefinitions.ARScreenEvents.ResetARScene.GetEventID(), () => { SetEnabled(false); });
    }

    public void SetEnabled(bool isEnabled)
    {
        // Starting from a stopped state restarts at progress 0.5, where both axes sit at scale 1.
        if (!enabled && isEnabled)
        {
            progress = 0.5f;
            direction = 1;
        }

        canvasController.SetCanvasEnabled(isEnabled);
        enabled = isEnabled;
    }

    private void Update()
    {
        // Progress runs from 0 to 1 in wobbleTime seconds and back again, so 0.7 s each way gives
        // a 1.4 s cycle. X and Y are lerped in opposite directions.
        progress += direction * (Time.deltaTime / wobbleTime);

        if (progress >= 1 && direction == 1)
        {
            progress = 1;
            direction = -1;
        }
        else if (progress <= 0 && direction == -1)
        {
            progress = 0;
            direction = 1;
        }

        var scaleX = Mathf.Lerp(minVal, maxVal, progress);
        var scaleY = Mathf.Lerp(maxVal, minVal, progress);

        transform.localScale = new Vector3(scaleX, scaleY, 1);
    }
}
