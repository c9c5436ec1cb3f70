/*
 * Scans camera frames for a QR code with the expected prefix, asks the web API for the reference
 * behind a newly seen code, and then anchors the scene on the code before raising the scan-success
 * events and OnQRCodeScanned. Update drives this each frame, and the asynchronous request callback
 * talks back to it through requestPending, requestOK and detectedQRContent. Placement only runs
 * once a successful response has been stored for the same content. A coroutine timer sets
 * waitTimeExpired after the current wait time, and from then on HandleQRCode shows the no-plane
 * prompt instead of retrying placement. Listeners registered in Awake toggle the object's active
 * state, the pause flags and the reply to that prompt.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Localization;
using PelteRel.Rex.Utils;
using PelteRel.Rex.Web;
using UnityEngine;

public class QRScanController : MonoBehaviour
{
    public delegate void OnQRCodeScannedDelegate(string content, bool useFileTransformation);

    /// <summary>
    /// Starts with an empty handler so Invoke in InvokeQREvent works with no subscribers.
    /// </summary>
    public event OnQRCodeScannedDelegate OnQRCodeScanned = delegate { };

    //---------------------------------------------

    [SerializeField] private GameObject rootAnchorObject;
    /// <summary>
    /// Seconds of failed placement before the no-plane prompt appears for a freshly requested
    /// reference.
    /// </summary>
    [SerializeField] private float planeDetectWaitTime = 5.0f;
    /// <summary>
    /// Longer timeout used after the user chooses to keep waiting at the prompt.
    /// </summary>
    [SerializeField] private float planeDetectWaitTimeAfterPrompt = 10.0f;
    [SerializeField] private CameraCullingMask cullingMask;
    [Header("Debug Objects")]
    [SerializeField] private GameObject centerObjectPrefab;
    [SerializeField] private GameObject debugObjectPrefab;

    [SerializeField] private string debugLink = string.Empty;

    /// <summary>
    /// Read by Timer when it starts, so a change only affects the next restart of the timeout.
    /// </summary>
    private float currentDetectWaitTime;
    /// <summary>
    /// While true, Update skips scanning so the prompt is not re-triggered.
    /// </summary>
    private bool showingNoPlanePrompt;

    private bool qrDetected = false;

    private GameObject centerObject;

    private List<GameObject> debugObjects = new List<GameObject>();

    private QRImageProvider qrImageProvider;
    private QRScanner qrScanner;

    private bool scannedReferenceHasFileTransform;
    /// <summary>
    /// Kept so that every outstanding reference request can be cancelled when the content changes
    /// or scanning stops.
    /// </summary>
    private List<RexWebRequest> rexWebRequests = new List<RexWebRequest>();
    /// <summary>
    /// Holds only content whose reference request returned OK. It is emptied on failure or when
    /// scanning is disabled, so the next frame sends a fresh request.
    /// </summary>
    private string detectedQRContent = string.Empty;
    private bool requestPending = false;
    private bool requestOK = false;

    private bool waitTimeExpired = false;
    /// <summary>
    /// Shared by the login and sidebar listeners, so whichever event fired last decides.
    /// </summary>
    private bool pause = false;

    private bool firstStartOverlayActive;

    private Coroutine timeoutCoroutine;

    /// <summary>
    /// The same ID is used both to listen for enable/disable and, in InvokeQREvent, to switch
    /// scanning off.
    /// </summary>
    private readonly string startQRScanningEvent = QRScanningEvents.QRScanningSetActive.GetEventID();

    private void Awake()
    {
        currentDetectWaitTime = planeDetectWaitTime;

        // The first-run overlay counts as active until the PlayerPrefs key exists; afterwards the
        // overlay event keeps this flag current.
        firstStartOverlayActive = !PlayerPrefs.HasKey("REXVIEW_NOT_OPENED_FIRST_TIME");

        EventManager.StartListening(startQRScanningEvent, (bool scanningEnabled) =>
        {
            gameObject.SetActive(scanningEnabled);

            if (scanningEnabled)
            {
                cullingMask.TurnOnLayers(new[] { "Models", "Planes" });

                Toast.ShowMessage(Localization.Instance.CurrentLocalization.ToastMessage.ScanningRexTag);
            }
            else
            {
                // Clearing the content makes re-enabling request the reference again, even for the
                // same code.
                CancelAllWebRequests();

                detectedQRContent = string.Empty;
            }
        });

        EventManager.StartListening(LoginEvents.LoginInProgress.GetEventID(), (bool status) => { pause = status; });

        EventManager.StartListening(AppStatus.SidebarMenuIsEnabled.GetEventID(),
            (bool stateEnabled) => { pause = stateEnabled; });
        
        EventManager.StartListening(AppStatus.FirstUserOverlayActive.GetEventID(),
            (bool status) => { firstStartOverlayActive = status; });
        
        EventManager.StartListening(ARScreenEvents.NoPlaneFoundPromptButtonPressed.GetEventID(), (bool waitButtonPressed) =>
        {
            showingNoPlanePrompt = false;

            // Waiting restarts the timer with the longer delay so HandleQRCode retries placement.
            // Declining shows the model unanchored by raising the event with hasFileTransformation
            // false.
            if (waitButtonPressed)
            {
                currentDetectWaitTime = planeDetectWaitTimeAfterPrompt;

                RestartPlaneDetectTimeout();
            }
            else
            {
                Toast.ShowMessage(Localization.Instance.CurrentLocalization.ToastErrors
                    .ShowingModelWithoutAnchor);

                InvokeQREvent(detectedQRContent, false);
            }
        });
    }

    private void OnEnable()
    {
        Debug.Log(name + " enabled");
    }

    private void OnDisable()
    {
        Debug.Log(name + " disabled");

        // Hides an open prompt so it does not outlive the scanner, then drops pending requests.
        if (showingNoPlanePrompt)
        {
            showingNoPlanePrompt = false;

            EventManager.TriggerEvent(ARScreenEvents.NoPlaneFoundPromptEnabled.GetEventID(), false);
        }

        CancelAllWebRequests();
    }

    private void Start()
    {
        qrImageProvider = GetComponent<QRImageProvider>();
        qrScanner = GetComponent<QRScanner>();

        if (BuildSettings.Instance.DisplayQRCodeDebugs)
        {
            InstantiateDebugObjects();
        }

        // Start runs after Awake, so a deeplink launch disables scanning even though the listeners
        // are already registered.
        if (UnityDeeplinkListener.Instance.StartedViaDeeplink)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Creates one center marker and four corner markers, one per result point that
    /// DetectAndValidateCode requires. They are excluded from the anchor's cleanup so they survive
    /// leaving the AR scene.
    /// </summary>
    private void InstantiateDebugObjects()
    {
        centerObject = Instantiate(centerObjectPrefab);
        // Exclude centerObject from deletion on AR exit
        rootAnchorObject.GetComponent<DeleteAllChildrenOnARSceneExit>().ExcludeChildObject(centerObject);
        centerObject.SetActive(false);

        debugObjects.Clear();

        for (int i = 0; i < 4; i++)
        {
            debugObjects.Add(Instantiate(debugObjectPrefab));
            // Exclude debugObjects from deletion on AR exit
            rootAnchorObject.GetComponent<DeleteAllChildrenOnARSceneExit>().ExcludeChildObject(debugObjects[i]);
            debugObjects[i].SetActive(false);
        }
    }

    /// <summary>
    /// Scanning is skipped for a promo login without a connection and when logged out.
    /// </summary>
    private void Update()
    {
        // Wait, if paused, the first start overlay is shown or no usable login is present
        if (pause || firstStartOverlayActive || ((WebApiConnection.Instance.LoginStatus ==
                        WebApiConnection.LoginStates.PromoLoggedIn &&
                        !WebApiConnection.RexApi.ConnectionChecker.IsConnected) ||
                        WebApiConnection.Instance.LoginStatus ==
                    WebApiConnection.LoginStates.LoggedOut))
        {
            return;
        }

        // Scan for QR Code
        Bounds qrBounds;
        string qrContent;
        if (showingNoPlanePrompt || !DetectAndValidateCode(out qrBounds, out qrContent))
        {
            return;
        }

        Debug.Log("QR Code valid");

        // A valid code in view does nothing further until the callback clears requestPending.
        if (requestPending)
        {
            return;
        }

        // A different code cancels earlier requests. After a failed response the content is empty,
        // so the same code is requested again on the next frame.
        if (detectedQRContent != qrContent)
        {
            CancelAllWebRequests();

            Debug.Log("Sending request for the reference to check if a plane is required");

            requestPending = true;
            requestOK = false;

            rexWebRequests.Add(
                WebApiConnection.RexApi.GetReference(qrContent,
                    (rexWebRequest, reference) =>
                    {
                        // The callback captures this frame's qrContent. Only an OK response stores
                        // it, which arms the timer before requestOK lets later frames reach
                        // HandleQRCode.
                        if (rexWebRequest.ResponseCode == RexApiResponseCode.OK)
                        {
                            scannedReferenceHasFileTransform = reference.HasFileTransformation;

                            RestartPlaneDetectTimeout();

                            requestOK = true;
                            detectedQRContent = qrContent;
                        }
                        else if (rexWebRequest.ResponseCode == RexApiResponseCode.Forbidden)
                        {
                            detectedQRContent = string.Empty;

                            Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors
                                .NoPermission);
                        }
                        else
                        {
                            detectedQRContent = string.Empty;

                            Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors
                                .WebRequestError + rexWebRequest.ResponseCode);
                        }

                        // Cleared in every branch so Update can proceed on the next frame.
                        requestPending = false;
                    }
                )
            );
        }
        else if (requestOK)
        {
            Debug.Log("HasFileTransform: " + scannedReferenceHasFileTransform);
            HandleQRCode(qrBounds, qrContent, scannedReferenceHasFileTransform);
        }
    }

    /// <summary>
    /// Stops any running timer first so only one countdown exists. Timer itself resets
    /// waitTimeExpired to false.
    /// </summary>
    private void RestartPlaneDetectTimeout()
    {
        if (timeoutCoroutine != null)
        {
            StopCoroutine(timeoutCoroutine);
        }

        timeoutCoroutine = StartCoroutine(Timer());
    }

    private IEnumerator Timer()
    {
        waitTimeExpired = false;
        yield return new WaitForSeconds(currentDetectWaitTime);
        waitTimeExpired = true;
    }

    /// <summary>
    /// Anchoring is attempted only when AR is supported and either the reference has a file
    /// transform or the user's token may save one; otherwise the event fires straight away. Each
    /// early return leaves scanning on, so placement is retried on the next frame until the timer
    /// expires.
    /// </summary>
    private void HandleQRCode(Bounds qrBounds, string qrContent, bool hasFileTransformation)
    {
        // In non-ar mode continue without plane and file transform permission
        if (ARChecker.ARMode != RexARSupportMode.NoARSupport
            && (hasFileTransformation || WebApiConnection.RexApi.UserAuthToken?.CanSaveFileTransform == true))
        {
            if (waitTimeExpired)
            {
                showingNoPlanePrompt = true;
                EventManager.TriggerEvent(ARScreenEvents.NoPlaneFoundPromptEnabled.GetEventID(), true);
                return;
            }

            if (!ObjectPlacementHandler.Instance.PlaceAnchorOnQRCode(qrBounds.center.x,
                qrBounds.center.y, rootAnchorObject))
            {
                Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.PleaseDetectPlane);
                return;
            }

            // Stops the countdown once anchored. timeoutCoroutine is set here, because the OK
            // callback started it before requestOK became true.
            StopCoroutine(timeoutCoroutine);

            // Try to get QR Rotation. If it fails, just return.
            if (!GetQRCodeRotationAndSetCenterObjectTransform())
            {
                return;
            }
        }

        DebugPrint.PrintHierarchy(rootAnchorObject.transform, "Mesh(");

        InvokeQREvent(qrContent, hasFileTransformation);
    }

    /// <summary>
    /// Places a helper object at the origin of the anchor's first child and turns it so its right
    /// axis matches the code's right vector. FromToRotation is applied on top of the child's own
    /// rotation, giving the helper the code's in-plane orientation. The helper stays in the
    /// hierarchy and, in debug builds, carries the center marker.
    /// </summary>
    private bool GetQRCodeRotationAndSetCenterObjectTransform()
    {
        Vector3 qrVectorRight;
        if (!GetQRVectorRight(out qrVectorRight))
        {
            return false;
        }

        GameObject dummyReferenceObject = new GameObject("QRDummyReferenceObject");
        dummyReferenceObject.transform.parent = rootAnchorObject.transform.GetChild(0);
        dummyReferenceObject.transform.localPosition = Vector3.zero;
        dummyReferenceObject.transform.localRotation = Quaternion.identity;

        dummyReferenceObject.transform.rotation =
            Quaternion.FromToRotation(rootAnchorObject.transform.GetChild(0).right, qrVectorRight) *
            dummyReferenceObject.transform.rotation;

        if (BuildSettings.Instance.DisplayQRCodeDebugs)
        {
            // Unity's bool conversion is false for destroyed objects too, so markers are recreated
            // if they were removed.
            if (!centerObject)
            {
                InstantiateDebugObjects();
            }

            centerObject.transform.parent = dummyReferenceObject.transform;
            centerObject.transform.localPosition = Vector3.zero;
            centerObject.transform.localRotation = Quaternion.identity;

            ShowDebugObjects(dummyReferenceObject);
        }

        return true;
    }

    /// <summary>
    /// Triggering the set-active event with false runs the Awake listener, which deactivates this
    /// object, cancels requests and clears the content before success is announced.
    /// </summary>
    private void InvokeQREvent(string qrContent, bool hasFileTransformation)
    {
        qrDetected = true;
        EventManager.TriggerEvent(startQRScanningEvent, false);

        EventManager.TriggerEvent(QRScanningEvents.QRScanSuccess.GetEventID());

        OnQRCodeScanned.Invoke(qrContent, hasFileTransformation);
    }

    /// <summary>
    /// Returns false without a message when no code is found or it lacks exactly four points. A
    /// decoded code with the wrong prefix shows a toast on every frame it stays in view.
    /// </summary>
    private bool DetectAndValidateCode(out Bounds qrBounds, out string qrContent)
    {
        var qrImage = qrImageProvider.GetQRImage();

        if (!qrScanner.DecodeQRCode(qrImage, out qrBounds, out qrContent))
        {
            return false;
        }

        // Exactly four points are needed: GetQRVectorRight reads indices 1 and 2, and
        // ShowDebugObjects indexes the four markers.
        if (qrScanner.GetLastResultPoints().Count != 4)
        {
            return false;
        }

        if (!Validate(qrContent))
        {
            Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.InvalidRexTag);

            return false;
        }

        return true;
    }

    /// <summary>
    /// The center marker is scaled to 0.1 and tipped 90 degrees about X; each result point places
    /// the marker with the same index.
    /// </summary>
    private void ShowDebugObjects(GameObject parentObject)
    {
        Debug.Log("QR Code Debug enabled");

        centerObject.transform.localPosition = Vector3.zero;
        centerObject.transform.localScale = Vector3.one * 0.1f;
        centerObject.transform.localRotation = Quaternion.Euler(90, 0, 0);
        centerObject.SetActive(true);

        int i = 0;
        foreach (var point in qrScanner.GetLastResultPoints())
        {
            Debug.Log("i = " + i);
            ObjectPlacementHandler.Instance.PlaceHelperObject(point.x, point.y,
                debugObjects[i], parentObject);
            debugObjects[i].SetActive(true);
            i++;
        }
    }

    /// <summary>
    /// Projects points 1 and 2 into the world with temporary objects and takes the normalized
    /// difference. For example, a start at (0,0,0) and an end at (0.2,0,0) give (1,0,0). If either
    /// placement fails, it returns false with a zero vector, and both temporary objects are
    /// destroyed either way.
    /// </summary>
    private bool GetQRVectorRight(out Vector3 qrVectorRight)
    {
        //Second and third result point span the right vector of the code
        var p1 = qrScanner.GetLastResultPoints()[1];
        var p2 = qrScanner.GetLastResultPoints()[2];

        //Create start and end positions for rotation calc
        GameObject debugStart = new GameObject();
        GameObject debugEnd = new GameObject();
        qrVectorRight = Vector3.zero;
        var result = ObjectPlacementHandler.Instance.PlaceHelperObject(p1.x, p1.y, debugStart,
            null);
        result &=
            ObjectPlacementHandler.Instance.PlaceHelperObject(p2.x, p2.y, debugEnd, null);

        if (result)
        {
            qrVectorRight = (debugEnd.transform.position - debugStart.transform.position).normalized;
        }

        Destroy(debugStart);
        Destroy(debugEnd);
        return result;
    }

    /// <summary>
    /// The ordinal comparison makes the prefix check case- and culture-sensitive.
    /// </summary>
    private bool Validate(string content)
    {
        //Check the string for the rex ident prefix
        return content.StartsWith(AppConfiguration.QRPrefix, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Also clears requestPending so Update may send a new request; requestOK is left unchanged.
    /// </summary>
    private void CancelAllWebRequests()
    {
        foreach (var webRequest in rexWebRequests)
        {
            webRequest.Cancel();
        }

        rexWebRequests.Clear();

        requestPending = false;
    }
}
