/*
 * Builds a scroll list with one toggle per model of the selected object container and keeps at
 * least one model visible. Selecting a container with two or more files fills the list and shows
 * the button that opens it; fewer files hide the button and build nothing. Deselecting hides the
 * canvas and destroys the entries. The toggles list holds the currently enabled toggles, and when
 * it holds only one, that toggle is made non-interactable so it cannot be switched off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;

[RequireComponent(typeof(ScrollRect))]
public class UIModelsPerReferenceList : MonoBehaviour
{
    [SerializeField]
    private GameObject modelPerReferencePrefab;

    [SerializeField]
    private Button modelsPerReferenceButton;

    private ScrollRect scrollRect;
    private FileTransformationContainer transformationContainer;
    private CanvasController canvasController;

    private List<Toggle> toggles = new List<Toggle>();

    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        canvasController = GetComponentInParent<CanvasController>();
        EventManager.StartListening(ARScreenEvents.OnSelectObjectContainer.GetEventID(), OnObjectContainerSelected);
        canvasController.OnCanvasEnabled += OnCanvasEnabled;
    }

    private void OnObjectContainerSelected(bool selected)
    {
        if (!selected)
        {
            canvasController.SetCanvasEnabled(false);

            for (int i = 0; i < scrollRect.content.childCount; i++)
            {
                Destroy(scrollRect.content.GetChild(i).gameObject);
            }
            toggles.Clear();
            return;
        }

        transformationContainer = ObjectTransformationController.Instance.SelectedTransformationContainer;
        var entries = transformationContainer.ProjectFileList;

        if (entries.Count < 2)
        {
            modelsPerReferenceButton.gameObject.SetActive(false);
            return;
        }
        else
        { 
            modelsPerReferenceButton.gameObject.SetActive(true); 
        }
        foreach (var rexProjectFile in entries)
        {
            GameObject entry = Instantiate(modelPerReferencePrefab, scrollRect.content);
            Toggle toggle = entry.GetComponent<UIModelsPerReferenceEntry>().InitializeAndGetToggle(rexProjectFile);

            // The listener is added after initialization, so setting isOn from the file's state
            // does not call AllDeselectedChecker; the closure captures this iteration's toggle.
            toggle.onValueChanged.AddListener((value) => { AllDeselectedChecker(toggle); });
            if (rexProjectFile.IsRendererEnabled)
            {
                toggles.Add(toggle);
            }
        }

        if (toggles.Count == 1)
        {
            toggles[0].interactable = false;
        }
    }

    /// <summary>
    /// With two of three models enabled, toggles is [A, B]; switching B off leaves [A], which is
    /// locked. Switching C on then unlocks A before adding C, giving [A, C].
    /// </summary>
    private void AllDeselectedChecker(Toggle toggle)
    {
        if (toggle.isOn)
        { 
            if (toggles.Count == 1)
            {
                toggles[0].interactable = true;
            }
            toggle.interactable = true;
            toggles.Add(toggle);
        } 
        else
        {
            toggles.Remove(toggle);
        }

        if (toggles.Count == 1)
        {
            toggles[0].interactable = false;
        }

    }

    private void OnDestroy()
    {
        EventManager.StopListening(ARScreenEvents.OnSelectObjectContainer.GetEventID(), OnObjectContainerSelected);
        canvasController.OnCanvasEnabled -= OnCanvasEnabled;
    }

    private void OnCanvasEnabled(bool isEnabled)
    {
        if (isEnabled)
        {
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }
}
