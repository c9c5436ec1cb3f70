/*
 * Lets the user choose the project list's sort field and direction, and stores both in
 * ProjectListLoader. Each toggle carries its value in a SortOption or SortOrder component. Start
 * marks the saved choices first and only then attaches listeners, so restoring state causes no
 * reload. Picking a different value saves it, refreshes the list, updates the icon and locks both
 * toggle sets until ProjectListLoader unlocks them when the project list reply arrives.
 */
using System.Collections.Generic;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Web;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasController))]
public class SortPopup : MonoBehaviour
{
    [SerializeField] private List<Toggle> sortOptionToggles;
    [SerializeField] private List<Toggle> sortModeToggles;

    [Header("Sort Icons")]
    [SerializeField] private Image imageToChange;
    [SerializeField] private Sprite iconNameAscending;
    [SerializeField] private Sprite iconNameDescending;
    [SerializeField] private Sprite iconDateAscending;
    [SerializeField] private Sprite iconDateDescending;


    private CanvasController canvasController;

    public bool CanvasEnabled
    {
        get { return canvasController.IsCanvasEnabled; }
    }


    private void Awake()
    {
        canvasController = GetComponent<CanvasController>();
        // The popup starts hidden; ProjectListLoader reads CanvasEnabled to pause drag-to-reload
        // while it is open.
        canvasController.SetCanvasEnabled(false);

        SetInteractable(true);
    }

    private void Start()
    {
        // Only the first toggle matching the saved field is turned on; if none matches, none is.
        foreach (var toggle in sortOptionToggles)
        {
            if (toggle.GetComponent<SortOption>().SortField == ProjectListLoader.Instance.SortField)
            {
                toggle.isOn = true;
                break;
            }
        }

        foreach (var toggle in sortModeToggles)
        {
            if (toggle.GetComponent<SortOrder>().SortingOrder == ProjectListLoader.Instance.SortOrder)
            {
                toggle.isOn = true;
                break;
            }
        }

        foreach (var toggle in sortOptionToggles)
        {
            toggle.onValueChanged.AddListener((toggleOn) =>
            {
                // False events are ignored, and choosing the field already saved does nothing, so
                // no extra request is sent.
                if (toggleOn)
                {
                    var latestSortField = toggle.GetComponent<SortOption>().SortField;

                    if (ProjectListLoader.Instance.SortField != latestSortField)
                    {
                        ProjectListLoader.Instance.SortField = latestSortField;
                        ProjectListLoader.Instance.RefreshProjectList();
                        SetCorrectSortingIcon();
                        SetInteractable(false);
                    }
                }
            });
        }

        foreach (var toggle in sortModeToggles)
        {
            toggle.onValueChanged.AddListener((toggleOn) =>
            {
                // Handled like the field toggles: only a change to a different order reloads.
                if (toggleOn)
                {
                    var latestSortOrder = toggle.GetComponent<SortOrder>().SortingOrder;

                    if (ProjectListLoader.Instance.SortOrder != latestSortOrder)
                    {
                        ProjectListLoader.Instance.SortOrder = latestSortOrder;
                        ProjectListLoader.Instance.RefreshProjectList();
                        SetCorrectSortingIcon();
                        SetInteractable(false);
                    }
                }
            });
        }

        SetCorrectSortingIcon();
    }

    public void OnSortButtonClicked()
    {
        canvasController.ToogleCanvasEnabled();
    }

    public void ClosePopup()
    {
        canvasController.SetCanvasEnabled(false);
    }

    /// <summary>
    /// Both toggle sets are locked or unlocked together; ProjectListLoader.OnProjectListResult
    /// releases the lock set after a change.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        foreach (var toggle in sortModeToggles)
        {
            toggle.interactable = interactable;
        }

        foreach (var toggle in sortOptionToggles)
        {
            toggle.interactable = interactable;
        }
    }

    private void SetCorrectSortingIcon()
    {
        var sortField = ProjectListLoader.Instance.SortField;
        var order = ProjectListLoader.Instance.SortOrder;

        // Only Name and LastUpdated have icons; any other field leaves the current sprite. Any
        // order other than Ascending uses the descending icon.
        if (sortField == RexSearchSortField.Name)
        {
            if (order == RexSearchSortMode.Ascending)
            {
                imageToChange.sprite = iconNameAscending;
            }
            else
            {
                imageToChange.sprite = iconNameDescending;
            }
        }
        else if (sortField == RexSearchSortField.LastUpdated)
        {
            if (order == RexSearchSortMode.Ascending)
            {
                imageToChange.sprite = iconDateAscending;
            }
            else
            {
                imageToChange.sprite = iconDateDescending;
            }
        }
    }
}
