/*
 * Shows the cached QR scan history as a list for logged-in users. A user login subscribes a
 * canvas-enabled handler and rebuilds the list when the cache read succeeds, and each later
 * showing of the canvas rebuilds it from the cache entries. Any other login state unsubscribes
 * that handler and destroys the entries. QRHistoryCache is public, and other code reaches the same
 * cache through Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Utils;
using UnityEngine.Events;

public class UIQRHistoryLoader : InstancedMonoBehaviour<UIQRHistoryLoader>
{
    [SerializeField]
    private CanvasController canvasController;

    [SerializeField]
    private RectTransform listContentContainer;

    [SerializeField]
    private GameObject qrHistoryEntryPrefab;

    /// <summary>
    /// Tracks the spawned entries so Clear destroys exactly these and no other children of the
    /// container.
    /// </summary>
    private List<GameObject> qrListEntries = new List<GameObject>();

    public ListCache<string> QRHistoryCache { get; } = new ListCache<string>("qr-history");

    private UnityAction<int> onLoginStateChanged;

    private void Awake()
    {
        InitializeInstance();
        EventManager.StartListeningInt(
            LoginEvents.LoginStateChanged.GetEventID(),
            onLoginStateChanged = (int loginStatus) =>
            {
                if (loginStatus == (int)WebApiConnection.LoginStates.UserLoggedIn)
                {
                    // Unsubscribed first, so repeated user-login events add the handler once.
                    canvasController.OnCanvasEnabled -= OnCanvasEnabled;
                    canvasController.OnCanvasEnabled += OnCanvasEnabled;
                    if (QRHistoryCache.Read())
                    {
                        Refresh();
                    }
                }
                else
                {
                    canvasController.OnCanvasEnabled -= OnCanvasEnabled;
                    Clear();
                }
            }
        );
    }

    private void OnDestroy()
    {
        EventManager.StopListeningInt(LoginEvents.LoginStateChanged.GetEventID(), onLoginStateChanged);
    }

    private void OnCanvasEnabled(bool isEnabled)
    {
        if (isEnabled)
        {
            Refresh();
        }
    }

    private void OnArSceneReset()
    {
        Refresh();
    }

    private void GenerateFromQRHistory()
    {
        foreach (ListCacheContent<string> entry in QRHistoryCache.Entries)
        {
            GameObject listEntry = Instantiate(qrHistoryEntryPrefab, listContentContainer);
            // Each entry is inserted at the front, so this list holds the entries in reverse cache
            // order; Clear does not depend on the order.
            qrListEntries.Insert(0, listEntry);

            QRHistoryEntry qrHistoryEntry = listEntry.GetComponent<QRHistoryEntry>();
            qrHistoryEntry.Initialize(entry.Name, entry.Content);
        }
    }

    private void Clear()
    {
        foreach (GameObject child in qrListEntries)
        {
            Destroy(child);
        }
        qrListEntries.Clear();
    }

    private void Refresh()
    {
        // Clearing first keeps a rebuild from duplicating entries.
        Clear();
        GenerateFromQRHistory();
    }
}
