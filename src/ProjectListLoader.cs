/*
 * Builds the scrollable project list. Demo models fetched from configured links sit at the top,
 * followed by the user's projects from the web API, or from a local cache when offline and logged
 * in. Login and connection changes rebuild the list after a one second delay, while the sort and
 * filter popups call RefreshProjectList directly. Sort, filter and demo settings live in
 * PlayerPrefs. Pending requests and created rows are tracked so every rebuild can cancel and
 * destroy them. Update turns a downward single-finger drag at the top of the list into a reload.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lean.Touch;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Utils;
using PelteRel.Rex.Web;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ProjectListLoader : InstancedMonoBehaviour<ProjectListLoader>
{
    [Tooltip("negative means that we need to drag it downward"), Range(-200, -500)]
    [SerializeField] private float reloadThreshold = -300;

    /// <summary>
    /// This is multiplied by speedMultiplier (100), so a value of 4 spins the arrow at 400 degrees
    /// per second once a reload is armed.
    /// </summary>
    [SerializeField] private float reloadIconRotationSpeed = 4;

    [SerializeField] private RectTransform listContentContainer;

    [SerializeField] private GameObject projectListEntryPrefab;

    [Header("Drag to Reload")]
    [SerializeField] private Image dragToReloadArrowImage;
    [SerializeField] private RectTransform dragToReloadTransform;

    [Header("Sort/Filter Popups")]
    [SerializeField] private FilterPopup filterPopup;
    [SerializeField] private SortPopup sortPopup;

    private bool showDemoModels = true;
    private RexSearchSortField sortField = RexSearchSortField.LastUpdated;
    private RexSearchSortMode sortOrder = RexSearchSortMode.Descending;
    private RexSearchFilter filterMask = RexSearchFilter.All;

    private Vector2 dragToReloadInitAnchoredPosition;

    /// <summary>
    /// Finger movement for the current drag, summed in screen pixels; a negative y means the finger
    /// moved downward.
    /// </summary>
    private Vector2 draggedOnScreenVector = Vector2.zero;

    private Canvas projectListCanvas;
    private ScrollRect scrollRect;

    private List<RexWebRequest> rexWebRequests = new List<RexWebRequest>();

    /// <summary>
    /// Set while the drag sits at the threshold; lifting the finger then reloads if connected.
    /// </summary>
    private bool reloadPossible;

    private Coroutine refreshCoroutine;
    /// <summary>
    /// Kept so OnDestroy can unsubscribe the same delegate that Awake registered.
    /// </summary>
    private UnityAction<int> onLoginStateChanged;
    private readonly List<GameObject> listEntries = new List<GameObject>();

    private float speedMultiplier = 100;

    public ListCache<RexProjectMetaDataV2> ProjectListCache { get; } = new ListCache<RexProjectMetaDataV2>("project-list-cache");

    public bool ShowDemoModels
    {
        get
        {
            // Each getter rereads PlayerPrefs when the key exists and otherwise returns the
            // field's default. Each setter writes and saves at once, so the choice survives
            // restarts.
            if (PlayerPrefs.HasKey("REXVIEW_SAVED_SHOW_DEMOMODEL"))
            {
                showDemoModels = PlayerPrefs.GetInt("REXVIEW_SAVED_SHOW_DEMOMODEL") == 1;
            }

            return showDemoModels;
        }
        set
        {
            showDemoModels = value;
            PlayerPrefs.SetInt("REXVIEW_SAVED_SHOW_DEMOMODEL", showDemoModels ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public RexSearchSortField SortField
    {
        get
        {
            if (PlayerPrefs.HasKey("REXVIEW_SAVED_SORTFIELD"))
            {
                sortField = (RexSearchSortField) PlayerPrefs.GetInt("REXVIEW_SAVED_SORTFIELD");
            }

            return sortField;
        }
        set
        {
            sortField = value;
            PlayerPrefs.SetInt("REXVIEW_SAVED_SORTFIELD", (int) sortField);
            PlayerPrefs.Save();
        }
    }

    public RexSearchSortMode SortOrder
    {
        get
        {
            if (PlayerPrefs.HasKey("REXVIEW_SAVED_SORTORDER"))
            {
                sortOrder = (RexSearchSortMode) PlayerPrefs.GetInt("REXVIEW_SAVED_SORTORDER");
            }

            return sortOrder;
        }
        set
        {
            sortOrder = value;
            PlayerPrefs.SetInt("REXVIEW_SAVED_SORTORDER", (int) sortOrder);
            PlayerPrefs.Save();
        }
    }

    public RexSearchFilter FilterMask
    {
        get
        {
            if (PlayerPrefs.HasKey("REXVIEW_SAVED_FILTERMODE"))
            {
                filterMask = (RexSearchFilter) PlayerPrefs.GetInt("REXVIEW_SAVED_FILTERMODE");
            }

            return filterMask;
        }
        set
        {
            filterMask = value;
            PlayerPrefs.SetInt("REXVIEW_SAVED_FILTERMODE", (int) filterMask);
            PlayerPrefs.Save();
        }
    }

    private void OnDestroy()
    {
        CancelAllWebRequests();
        WebApiConnection.RexApi.ConnectionChecker.OnConnectionStatusChanged -= OnConnectionChanged;
        EventManager.StopListeningInt(EventDefinitions.LoginEvents.LoginStateChanged.GetEventID(), onLoginStateChanged);
        DestroyInstance();
    }

    private void Awake()
    {
        InitializeInstance();
        projectListCanvas = GetComponentInParent<Canvas>();

        // The drag indicator stays hidden until a qualifying drag begins, and its starting
        // anchored position becomes the base for the drag offset.
        dragToReloadTransform.gameObject.SetActive(false);

        scrollRect = GetComponent<ScrollRect>();
        dragToReloadInitAnchoredPosition = dragToReloadTransform.anchoredPosition;

        EventManager.StartListeningInt(EventDefinitions.LoginEvents.LoginStateChanged.GetEventID(), onLoginStateChanged = (int loginStatus) =>
        {
            // The user's saved list is read at sign-in, so projects opened now are added to it
            // instead of replacing it.
            if (loginStatus == (int)WebApiConnection.LoginStates.UserLoggedIn)
            {
                ProjectListCache.Read();
            }
            // This uses the connection state at event time; OnConnectionChanged does the reverse
            // and reads the login state at the moment of the connection change.
            ShowProjectList(loginStatus == (int)WebApiConnection.LoginStates.UserLoggedIn,
                            WebApiConnection.RexApi.ConnectionChecker.IsConnected);
        });

        WebApiConnection.RexApi.ConnectionChecker.OnConnectionStatusChanged += OnConnectionChanged;
    }

    private void OnConnectionChanged(bool isConnected)
    {
        ShowProjectList(WebApiConnection.Instance.LoginStatus == WebApiConnection.LoginStates.UserLoggedIn, isConnected);
    }

    private void ShowProjectList(bool loggedIn, bool isConnected)
    {
        // Clearing also cancels pending requests and the delayed refresh, so a result from an
        // older request cannot add rows after a state change.
        ClearProjectsList();

        // Connected: wait, then load from the server. Offline and logged in: show the cache.
        // Offline and logged out: the list stays empty.
        if (isConnected)
        {
            refreshCoroutine = StartCoroutine(RefreshListWithTimeDelay(loggedIn));
        }
        else
        {
            if (loggedIn)
            {
                ShowCachedList();
            }
        }
    }

    private IEnumerator RefreshListWithTimeDelay(bool loggedIn)
    {
        yield return new WaitForSeconds(1);

        if (loggedIn)
        {
            LoadProjectList();
        }

        // Demo models are requested whether or not the user is logged in; LoadDemoModels decides
        // on its own whether to skip them.
        LoadDemoModels();
    }

    private void LoadDemoModels()
    {
        // Demo models are skipped only for a logged-in user who turned them off. While logged out
        // they always load, matching the checkbox that FilterPopup forces on.
        if (!ShowDemoModels && WebApiConnection.Instance.LoginStatus == WebApiConnection.LoginStates.UserLoggedIn)
        {
            return;
        }

        foreach (var demoModelLink in AppConfiguration.DemoModelLinks)
        {
            // One request is sent per configured link, and each is tracked so a rebuild can cancel
            // it.
            rexWebRequests.Add(WebApiConnection.RexApi.GetProject(demoModelLink, OnDemoModelResult));
        }
    }

    private void OnDemoModelResult(RexWebRequest rexWebRequest, RexProjectV2 project)
    {
        if (rexWebRequest.ResponseCode == RexApiResponseCode.OK)
        {
            var projectListEntry = Instantiate(projectListEntryPrefab, listContentContainer);
            projectListEntry.transform.SetAsFirstSibling(); // Demo Models are always first
            // Inserting at index 0 keeps listEntries in the same order as the children. With two
            // demo models, the one whose reply arrives last ends up on top.
            listEntries.Insert(0, projectListEntry);
            projectListEntry.GetComponentInChildren<ProjectListEntry>().Initialize(project.GetProjectMetadata());
        }

        // A NoConnection reply wipes the whole list and cancels every other pending request.
        if (rexWebRequest.ResponseCode == RexApiResponseCode.NoConnection)
        {
            ClearProjectsList();
        }
    }

    /// <summary>
    /// Rebuilds at once, without the delay used on login or connection changes; the sort and filter
    /// popups call it after a change.
    /// </summary>
    public void RefreshProjectList()
    {
        ClearProjectsList();
        LoadDemoModels();
        LoadProjectList();
    }

    private void LoadProjectList()
    {
        // Sends the current filter, sort field and order, each read from PlayerPrefs through the
        // properties above.
        rexWebRequests.Add(WebApiConnection.RexApi.GetProjectList(FilterMask, SortField, SortOrder, OnProjectListResult));
    }

    private void ClearProjectsList()
    {
        CancelAllWebRequests();

        // Only one delayed refresh runs at a time; a newer login, connection change or reload
        // replaces it.
        if (refreshCoroutine != null)
        {
            StopCoroutine(refreshCoroutine);
        }

        foreach (var entry in listEntries)
        {
            Destroy(entry);
        }

        listEntries.Clear();
    }

    private void OnProjectListResult(RexWebRequest rexWebRequest, RexProjectListV2 projectList)
    {
        // On OK, the rows are appended after any demo rows already present.
        if (rexWebRequest.ResponseCode == RexApiResponseCode.OK)
        {
            GenerateFromMetaDataArray(projectList.Embedded.Projects);
        }

        if (rexWebRequest.ResponseCode == RexApiResponseCode.NoConnection)
        {
            ClearProjectsList();
        }

        // The popups are unlocked whatever the response code, which releases the lock they set
        // when they started a refresh. Demo replies never unlock them.
        filterPopup.SetInteractable(true);
        sortPopup.SetInteractable(true);
    }

    private void ShowCachedList()
    {
        ProjectListCache.Read();

        // Each cached entry's Content becomes one row, in cache order.
        List<RexProjectMetaDataV2> projectList = ProjectListCache.Entries
                                                                 .Select(entry => entry.Content)
                                                                 .ToList();

        GenerateFromMetaDataArray(projectList.ToArray());
    }

    private void GenerateFromMetaDataArray(RexProjectMetaDataV2[] list)
    {
        foreach (RexProjectMetaDataV2 metaData in list)
        {
            var projectListEntry = Instantiate(projectListEntryPrefab, listContentContainer);
            listEntries.Add(projectListEntry);
            projectListEntry.GetComponentInChildren<ProjectListEntry>().Initialize(metaData);
        }
    }

    private void Update()
    {
        List<LeanFinger> fingers = LeanTouch.GetFingers();

        // Drag-to-reload handles exactly one finger; with two or more fingers nothing changes and
        // the summed drag is kept.
        if (fingers.Count == 1)
        {
            var canvasIsOnTop = projectListCanvas.enabled               &&
                                !filterPopup.CanvasEnabled              &&
                                !sortPopup.CanvasEnabled;

            // The gesture is armed only when the list is scrolled to its top or has no visible
            // scrollbar, and only while the list canvas is shown with neither popup open.
            if (scrollRect.verticalNormalizedPosition >= 1 || !scrollRect.verticalScrollbar.gameObject.activeSelf)
            {
                if (canvasIsOnTop)
                {
                    dragToReloadTransform.gameObject.SetActive(true);

                    var leanFingerScreenDelta = LeanGesture.GetScreenDelta();

                    draggedOnScreenVector += leanFingerScreenDelta;

                    // The drag is clamped between reloadThreshold (e.g. -300) and the indicator's
                    // initial anchored y, so it never passes the threshold.
                    draggedOnScreenVector.y = Mathf.Clamp(draggedOnScreenVector.y, reloadThreshold, dragToReloadInitAnchoredPosition.y);

                    reloadPossible = draggedOnScreenVector.y <= reloadThreshold;

                    if (reloadPossible)
                    {
                        draggedOnScreenVector.y = reloadThreshold;

                        // At the threshold the arrow spins continuously instead of tracking the
                        // drag.
                        dragToReloadArrowImage.rectTransform.Rotate(Vector3.back, reloadIconRotationSpeed * speedMultiplier * Time.deltaTime);
                    }
                    else
                    {
                        // Below the threshold, the angle and the alpha set further down follow the
                        // drag. At y -150 with a threshold of -300 the ratio is 0.5, which gives
                        // -180 degrees and alpha 0.5.
                        dragToReloadArrowImage.rectTransform.rotation = Quaternion.Euler(0, 0, -(draggedOnScreenVector.y / reloadThreshold) * 360);
                    }

                    dragToReloadTransform.anchoredPosition = new Vector2(dragToReloadTransform.anchoredPosition.x,
                                                                         dragToReloadInitAnchoredPosition.y + draggedOnScreenVector.y);

                    var arrowColor = dragToReloadArrowImage.color;

                    dragToReloadArrowImage.color = new Color(arrowColor.r,
                                                             arrowColor.g,
                                                             arrowColor.b,
                                                             draggedOnScreenVector.y / reloadThreshold);
                }
            }
        }

        // user well not drag anymore
        if (fingers.Count == 0)
        {
            // Lifting the finger ends the drag: the offset resets, the indicator hides, and an
            // armed reload runs only when connected.
            draggedOnScreenVector = Vector2.zero;
            dragToReloadTransform.gameObject.SetActive(false);

            if (reloadPossible && WebApiConnection.RexApi.ConnectionChecker.IsConnected)
            {
                ClearProjectsList();

                // Unlike RefreshProjectList, this requests the user's projects only when logged
                // in.
                if (WebApiConnection.Instance.LoginStatus == WebApiConnection.LoginStates.UserLoggedIn)
                {
                    LoadProjectList();
                }

                LoadDemoModels();
                reloadPossible = false;
            }
        }
    }

    private void CancelAllWebRequests()
    {
        foreach (var rexWebRequest in rexWebRequests)
        {
            rexWebRequest.Cancel();
        }

        // Requests are cancelled first and then dropped, so the next rebuild starts with none
        // tracked.
        rexWebRequests.Clear();
    }
}
