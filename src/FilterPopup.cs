/*
 * Lets the user pick the project list's search filter and whether demo models are shown, and
 * stores each choice in ProjectListLoader. Every toggle carries its filter in a FilterOption
 * component. Picking a new filter saves it, reloads the list, swaps the filter icon and locks all
 * toggles. ProjectListLoader unlocks them again when its project list reply arrives. The demo
 * checkbox can only be used while logged in, and it follows login-state events.
 */
using System.Collections.Generic;
using PelteRel.Rex.EventMessaging;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasController))]
public class FilterPopup : MonoBehaviour
{
    [SerializeField] private Toggle toggleDemoModel;
    [SerializeField] private List<Toggle> toggles;

    [Header("Filter Icons")]
    [SerializeField] private Image imageToChange;
    [SerializeField] private Sprite iconFilterInactive;
    [SerializeField] private Sprite iconFilterActive;

    private bool isLoggedIn;

    private CanvasController canvasController;

    public bool CanvasEnabled
    {
        get { return canvasController.IsCanvasEnabled; }
    }


    private void Awake()
    {
        canvasController = GetComponent<CanvasController>();
        canvasController.SetCanvasEnabled(false);

        // Login state is read only once here; after that, only the LoginStateChanged event updates
        // it.
        isLoggedIn = WebApiConnection.Instance.LoginStatus == WebApiConnection.LoginStates.UserLoggedIn;

        // Implicitly sets correct toggle state, e.g. active when logged in
        EventManager.StartListeningInt(EventDefinitions.LoginEvents.LoginStateChanged.GetEventID(), (int loginStatus) =>
        {
            isLoggedIn = loginStatus == (int) WebApiConnection.LoginStates.UserLoggedIn;
            InitCheckbox();
        });

        SetInteractable(true);
    }

    private void InitCheckbox()
    {
        // Logged out, SetIsOnWithoutNotify skips the listener added in Start, which would
        // otherwise save the value and refresh the list.
        if (isLoggedIn)
        {
            toggleDemoModel.isOn = ProjectListLoader.Instance.ShowDemoModels;
            toggleDemoModel.interactable = true;
        }
        else
        {
            //do not store toggle state, just treat as active when logged out
            toggleDemoModel.SetIsOnWithoutNotify(true);
            toggleDemoModel.interactable = false;
        }
    }

    private void Start()
    {
        // This runs before the listener is attached, so restoring the saved state here starts no
        // refresh.
        InitCheckbox();

        toggleDemoModel.onValueChanged.AddListener((toggleOn) =>
        {
            ProjectListLoader.Instance.ShowDemoModels = toggleOn;
            ProjectListLoader.Instance.RefreshProjectList();
            SetInteractable(false);
        });

        // The saved filter is restored before any listener exists, so this selection does not
        // reload. The first matching toggle wins, and no toggle is turned on if none matches.
        foreach (var toggle in toggles)
        {
            if (toggle.GetComponent<FilterOption>().RexSearchFilter == ProjectListLoader.Instance.FilterMask)
            {
                toggle.isOn = true;
                break;
            }
        }

        foreach (var toggle in toggles)
        {
            toggle.onValueChanged.AddListener((toggleOn) =>
            {
                // Events reporting false are ignored, so only a toggle turning on can change the
                // filter, and reselecting the current filter does nothing.
                if (toggleOn)
                {
                    var latestSearchFilter = toggle.GetComponent<FilterOption>().RexSearchFilter;

                    if (ProjectListLoader.Instance.FilterMask != latestSearchFilter)
                    {
                        ProjectListLoader.Instance.FilterMask = latestSearchFilter;
                        ProjectListLoader.Instance.RefreshProjectList();
                        SetCorrectFilterIcon();
                        SetInteractable(false);
                    }
                }
            });
        }

        SetCorrectFilterIcon();
    }

    public void OnFilterButtonClicked()
    {
        canvasController.ToogleCanvasEnabled();
    }

    public void ClosePopup()
    {
        canvasController.SetCanvasEnabled(false);
    }

    public void SetInteractable(bool interactable)
    {
        // The demo checkbox stays locked while logged out, even when the other toggles are
        // unlocked.
        toggleDemoModel.interactable = interactable && isLoggedIn;

        foreach (var toggle in toggles)
        {
            toggle.interactable = interactable;
        }
    }

    private void SetCorrectFilterIcon()
    {
        // The inactive icon stands for no filtering (All); any other filter shows the active icon.
        if (ProjectListLoader.Instance.FilterMask == RexSearchFilter.All)
        {
            imageToChange.sprite = iconFilterInactive;
        }
        else
        {
            imageToChange.sprite = iconFilterActive;
        }
    }
}
