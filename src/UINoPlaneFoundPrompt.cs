/*
 * Shows or hides the no-plane-found prompt in response to its enabled event, and turns its two
 * buttons into events. The event IDs are computed once as static fields. Each button first reports
 * the choice, true for wait and false for place. It then fires the enabled event with false, which
 * this same listener receives and uses to hide the prompt.
 */
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using UnityEngine;
using UnityEngine.Events;

public class UINoPlaneFoundPrompt : MonoBehaviour
{
    private static readonly string arScreenNoPlaneFoundPromptEnabledEventID =
        ARScreenEvents.NoPlaneFoundPromptEnabled.GetEventID();

    private static readonly string arScreenNoPlaneFoundPromptButtonPressedEventID =
        ARScreenEvents.NoPlaneFoundPromptButtonPressed.GetEventID();
    
    
    private CanvasController promptCanvasController;
    /// <summary>
    /// Kept so that OnDestroy can unsubscribe the same delegate Awake registered.
    /// </summary>
    private UnityAction<bool> onPromptEnabled;

    private void Awake()
    {
        promptCanvasController = GetComponent<CanvasController>();
        
        EventManager.StartListening(arScreenNoPlaneFoundPromptEnabledEventID, onPromptEnabled = promptEnabled =>
        {
            promptCanvasController.SetCanvasEnabled(promptEnabled);   
        });
        
        promptCanvasController.SetCanvasEnabled(false);
    }

    private void OnDestroy()
    {
        EventManager.StopListening(arScreenNoPlaneFoundPromptEnabledEventID, onPromptEnabled);
    }

    public void OnButtonWait()
    {
        EventManager.TriggerEvent(arScreenNoPlaneFoundPromptButtonPressedEventID, true);
        EventManager.TriggerEvent(arScreenNoPlaneFoundPromptEnabledEventID, false);
    }
    
    public void OnButtonPlace()
    {
        EventManager.TriggerEvent(arScreenNoPlaneFoundPromptButtonPressedEventID, false);
        EventManager.TriggerEvent(arScreenNoPlaneFoundPromptEnabledEventID, false);
    }
}
