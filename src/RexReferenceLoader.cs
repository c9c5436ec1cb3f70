/*
 * Loads a project reference tree from the web API and builds it as game objects under the root
 * anchor. A load starts from a QR scan, a deep link or project metadata. Each start resets
 * FixedPlacement, the current project and the cache flag, shows the progress indicator and then
 * requests the reference. OnReferenceFetched creates the top object. FetchProjectFiles and
 * FetchChildReferences then recurse through child references, placing each reference's files in a
 * transform container. Requests are tracked in rexWebRequests so an AR scene reset can cancel
 * them, and the first finished file adds the project to the project list cache.
 */
using System.Collections.Generic;
using System.Linq;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Localization;
using PelteRel.Rex.Utils;
using PelteRel.Rex.Web;
using UnityEngine;

public class RexReferenceLoader : InstancedMonoBehaviour<RexReferenceLoader>
{
    [SerializeField] private GameObject rootAnchorObject;
    [SerializeField] private QRScanController qRScanController;
    [Header("Prefabs")]
    [SerializeField] private GameObject referencePrefab;
    [SerializeField] private GameObject projectFilePrefab;
    [SerializeField] private GameObject fileTransformationContainerPrefab;

    /// <summary>
    /// Index of the "Models" layer, looked up in Start. Every reference, container and file object
    /// created here is put on it; the lookup gives -1 if no such layer exists.
    /// </summary>
    private int modelsLayerValue;
    /// <summary>
    /// Reset to false at the start of each load and set to true by SaveProjectList, so a project is
    /// cached at most once per load. It also decides whether new file objects subscribe to
    /// OnLoadingDone.
    /// </summary>
    private bool alreadyCached;
    /// <summary>
    /// Set only by the metadata-based load, once the root reference arrives. It stays null for link
    /// loads, and SaveProjectList then caches nothing.
    /// </summary>
    private RexProjectMetaDataV2 currentProjectMetaData;
    /// <summary>
    /// Requests kept for cancellation. Child reference requests remove themselves when they
    /// complete; the others stay listed until the next reset.
    /// </summary>
    private readonly List<RexWebRequest> rexWebRequests = new List<RexWebRequest>();
    
    /// <summary>
    /// Mirrors the file transformation flag of the most recent load. It is set before any request
    /// is sent.
    /// </summary>
    public bool FixedPlacement { get; private set; }

    private void Awake()
    {
        // Both QR scans and deep links are routed to the link-based load.
        InitializeInstance();
        EventManager.StartListening(AppStatus.OnDeeplink.GetEventID(), OnDeeplink);
        qRScanController.OnQRCodeScanned += OnQRScanned;
    }

    private void Start()
    {
        // Resolved once here and reused for every object instantiated later.
        modelsLayerValue = LayerMask.NameToLayer("Models");
        EventManager.StartListening(ARScreenEvents.ResetARScene.GetEventID(), OnARSceneReset);
    }

    /// <summary>
    /// Unsubscribes from every event registered in Awake and Start, then releases the singleton
    /// instance.
    /// </summary>
    private void OnDestroy()
    {
        qRScanController.OnQRCodeScanned -= OnQRScanned;
        EventManager.StopListening(AppStatus.OnDeeplink.GetEventID(), OnDeeplink);
        EventManager.StopListening(ARScreenEvents.ResetARScene.GetEventID(), OnARSceneReset);
        DestroyInstance();
    }

    /// <summary>
    /// A scene reset cancels every tracked request, so pending loads of the previous scene are
    /// stopped.
    /// </summary>
    private void OnARSceneReset()
    {
        CancelAllWebRequests();
    }

    private void CancelAllWebRequests()
    {
        // The loop runs over a copy and the list is cleared after it, because a cancelled child
        // request's callback removes its entry and removing while iterating would throw.
        foreach (var rexWebRequest in rexWebRequests.ToArray())
        {
            rexWebRequest.Cancel();
        }

        rexWebRequests.Clear();
    }

    /// <summary>
    /// The scan's own file-transformation flag is passed on, and the load is marked as scanned so a
    /// successful link goes into the QR history. The camera is then set to show models only.
    /// </summary>
    private void OnQRScanned(string referenceLink, bool useFileTransformation)
    {
        LoadReferenceStructure(referenceLink, useFileTransformation, true);
        ModelCamera.Instance.GetComponent<CameraCullingMask>().ShowModelOnly();
    }

    private void OnDeeplink(string referenceLink)
    {
        // Deep links never ask for file transformation, but they are flagged as scanned. They can
        // therefore still be anchored through the token permission and are recorded in the QR
        // history.
        LoadReferenceStructure(referenceLink, false, true);
    }

    /// <summary>
    /// Loads in two requests. The first fetches the project to check the response code and that the
    /// project holds a supported file; only then is the root reference requested and built.
    /// </summary>
    public void LoadReferenceStructure(RexProjectMetaDataV2 projectMetaData, bool useFileTransformation)
    {
        FixedPlacement = useFileTransformation;
        currentProjectMetaData = null;
        alreadyCached = false;    // the first file that loads, needs to save the project list
        
        // show progress indicator while loading reference
        DownloadProgressIndicator.Instance.Activate();
        AddWebRequest(WebApiConnection.RexApi.GetProject(projectMetaData, 
            (projectFileRequest, rexProject) =>
            {
                // check if request code is OK
                if (projectFileRequest.ResponseCode != RexApiResponseCode.OK)
                {
                    // check for specific response codes
                    if (projectFileRequest.ResponseCode == RexApiResponseCode.Forbidden)
                    {
                        Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.NoPermission);
                    }
                    else
                    {
                        Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.FailedGettingProjectInfo);
                    }
                    // Every early return switches the progress indicator off again, since nothing
                    // more will load.
                    DownloadProgressIndicator.Instance.DeActivate();
                    return;
                }
                
                // check if project has at least one supported file
                if (!HasSupportedFiles(rexProject.Embedded.ProjectFiles))
                {
                    // HasSupportedFiles has already shown the NoSupportedFile toast, so only the
                    // indicator is handled here.
                    DownloadProgressIndicator.Instance.DeActivate();
                    return;
                }
            
                // ready to request root reference
                AddWebRequest(WebApiConnection.RexApi.GetRootReference(projectMetaData,
                    (rootReferenceRequest, reference) =>
                    {
                        // show error if not OK and stop
                        OnReferenceFetched(rootReferenceRequest.ResponseCode, reference, useFileTransformation);
                        // Set after OnReferenceFetched has already started the file loads.
                        // SaveProjectList reads this field when a file raises OnLoadingDone.
                        currentProjectMetaData = projectMetaData;

                        // delete project from cache if user is not allowed to access it anymore
                        if (rootReferenceRequest.ResponseCode == RexApiResponseCode.Forbidden ||
                            rootReferenceRequest.ResponseCode == RexApiResponseCode.NotFound ||
                            rootReferenceRequest.ResponseCode == RexApiResponseCode.Unauthorized)
                        {
                            // For Forbidden, NotFound or Unauthorized the project is removed from
                            // the saved project list and the list is saved. OnReferenceFetched has
                            // already shown the error toast by this point.
                            ProjectListLoader.Instance.ProjectListCache.Delete(projectMetaData);
                            ProjectListLoader.Instance.ProjectListCache.Save();
                        }
                        
                    }));
            })); 

    }
    
    /// <summary>
    /// Loads a reference from a link in a single request. Because currentProjectMetaData stays
    /// null, no project list entry is added; a scanned load that succeeds is added to the QR
    /// history instead.
    /// </summary>
    public void LoadReferenceStructure(string referenceLink, bool useFileTransformation,
        bool scannedQRCode = false)
    {
        FixedPlacement = useFileTransformation;
        currentProjectMetaData = null;
        alreadyCached = false;    // the first file that loads, needs to save the project list

        // show progress indicator while loading reference
        DownloadProgressIndicator.Instance.Activate();

        // The callback stops on a non-OK code or when no file is supported. Otherwise it builds
        // the tree with file transformation on if the caller asked for it, or if the load was
        // scanned and the user's token allows saving file transforms. A null token counts as not
        // allowed. Example: a deep link whose token has CanSaveFileTransform true is still built
        // anchored.
        AddWebRequest(WebApiConnection.RexApi.GetReference(referenceLink, (rexWebRequest, reference) =>
        {
            // check if request code is OK
            if (rexWebRequest.ResponseCode != RexApiResponseCode.OK)
            {
                // check for specific response codes
                if (rexWebRequest.ResponseCode == RexApiResponseCode.Forbidden)
                {
                    Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.NoPermission);
                }
                else
                {
                    Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.FailedGettingProjectInfo);
                }
                // delete qrc from cache if user is not allowed to access it anymore
                if (rexWebRequest.ResponseCode == RexApiResponseCode.Forbidden ||
                    rexWebRequest.ResponseCode == RexApiResponseCode.NotFound ||
                    rexWebRequest.ResponseCode == RexApiResponseCode.Unauthorized)
                {
                    // Links that fail with an access or existence error are removed from the QR
                    // history and the history is saved.
                    UIQRHistoryLoader.Instance.QRHistoryCache.Delete(referenceLink);
                    UIQRHistoryLoader.Instance.QRHistoryCache.Save();
                }
                DownloadProgressIndicator.Instance.DeActivate();
                return;
            }
            
            // check if project has at least one supported file
            if (!reference.RootReference && !HasSupportedFiles(reference.Embedded.ProjectFiles))
            {
                // Root references skip the file check. For any other reference without a supported
                // file, the load stops here.
                DownloadProgressIndicator.Instance.DeActivate();
                return;
            }

            // show error if not OK and stop
            OnReferenceFetched(rexWebRequest.ResponseCode, reference, useFileTransformation || 
                                                                      (WebApiConnection.RexApi.UserAuthToken?.CanSaveFileTransform == true && scannedQRCode));

            // if everything was okay and only if the reference was scanned, add it to cache
            if (rexWebRequest.ResponseCode == RexApiResponseCode.OK)
            {
                if (scannedQRCode)
                {
                    // The history entry is keyed by the link. Its name is the reference name,
                    // otherwise the project name, otherwise the current local time; for example,
                    // an unnamed reference in project "Hall" is stored as "Hall".
                    UIQRHistoryLoader.Instance.QRHistoryCache.Add(new ListCacheContent<string>
                        (reference.Name ?? reference.Embedded.Project.Name ?? System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), referenceLink));
                    UIQRHistoryLoader.Instance.QRHistoryCache.Save();
                }
            }
            // delete qrc from cache if user is not allowed to access it anymore
            else if (rexWebRequest.ResponseCode == RexApiResponseCode.Forbidden ||
                     rexWebRequest.ResponseCode == RexApiResponseCode.NotFound ||
                     rexWebRequest.ResponseCode == RexApiResponseCode.Unauthorized)
            {
                UIQRHistoryLoader.Instance.QRHistoryCache.Delete(referenceLink);
                UIQRHistoryLoader.Instance.QRHistoryCache.Save();
            }
            else
            {
                Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.WebRequestError + rexWebRequest.ResponseCode);
            }
        }));
    }

    /// <summary>
    /// Returns true as soon as one file's Type contains any configured supported type as a
    /// substring; files with a null Type are skipped. A null or empty array gives false and also
    /// shows the NoSupportedFile toast, so callers do not show it themselves.
    /// </summary>
    private bool HasSupportedFiles(ProjectFile[] projectFiles)
    {
        // check if project has at least one supported file
        var hasSupportedFile = false;
        if (projectFiles != null)
        {
            // if file is supported, breaking off the search
            foreach (var projectFile in projectFiles)
            {
                if (projectFile.Type == null ||
                    !AppConfiguration.SupportedFileTypes.Any(projectFile.Type.Contains)) continue;
                hasSupportedFile = true;
                break;
            }    
        }

        if (!hasSupportedFile)
        {
            Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.NoSupportedFile);
        }

        return hasSupportedFile;
    }

    /// <summary>
    /// Forbidden and every other non-OK code show a toast and stop here. On OK the top reference
    /// object is created and its files and child references are fetched.
    /// </summary>
    private void OnReferenceFetched(RexApiResponseCode responseCode, RexReferenceV2 reference, bool useFileTransformation)
    {
        // error handling
        if (responseCode == RexApiResponseCode.Forbidden)
        {
            Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.NoPermission);
            return;
        }

        if (responseCode != RexApiResponseCode.OK)
        {
            Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.WebRequestError + responseCode);
            Debug.Log("Failed getting reference, response: " + responseCode);
            return;
        }

        // instantiate reference object as child of anchor or as sibling
        GameObject referenceObject;
        // Anchored placement needs both the flag and AR support. In NoARSupport mode the reference
        // becomes a plain child of the root anchor instead.
        if (useFileTransformation && ARChecker.ARMode != RexARSupportMode.NoARSupport)
        {
            // Expects the root anchor's first child to be the anchor, and the anchor's first child
            // to be the scanned QR marker. The reference copies the marker's local pose before the
            // marker is destroyed.
            var anchor = rootAnchorObject.transform.GetChild(0);
            referenceObject = Object.Instantiate(referencePrefab, anchor, false);
            
            var scanner_QRCode = anchor.GetChild(0);
            referenceObject.transform.localPosition = scanner_QRCode.localPosition;
            referenceObject.transform.localRotation = scanner_QRCode.localRotation;
            
            
            if (BuildSettings.Instance.DisplayQRCodeDebugs)
            {
                foreach (Transform child in scanner_QRCode)
                {
                    Debug.Log(child.gameObject.name);
                }
                // With QR debug display on, the marker's children are moved onto the reference
                // before the marker is destroyed. The loop runs backwards because each reparenting
                // shrinks childCount.
                for (var i = scanner_QRCode.childCount - 1; i >= 0; i--)
                {
                    scanner_QRCode.GetChild(i).parent = referenceObject.transform;
                }
            }

            Object.Destroy(scanner_QRCode.gameObject);
            // The anchor is recorded only in this anchored branch and stays unset otherwise.
            referenceObject.GetComponent<RexReferenceObject>().AnchorObject = anchor.gameObject;
        }
        else
        {
            referenceObject = Object.Instantiate(referencePrefab, rootAnchorObject.transform, false);
        }

        referenceObject.layer = modelsLayerValue;
        // Objects are named "Name [Key]", for example "Hall [42]".
        referenceObject.name = reference.Name + " [" + reference.Key + "]";
        RexReferenceObject rexReferenceObj = referenceObject.GetComponent<RexReferenceObject>();
        rexReferenceObj.RexReference = reference;

        // Top-level files follow the caller's flag, while files of child references always pass
        // true.
        FetchProjectFiles(rexReferenceObj, reference.Embedded.ProjectFiles, useFileTransformation);
        FetchChildReferences(rexReferenceObj, reference.Embedded.ChildReferences);
        DebugPrint.PrintHierarchy(rootAnchorObject.transform, "Mesh(");
    }

    

    /// <summary>
    /// Recursive: each child reference gets its own request and, on success, its own object, files
    /// and further children. A failed child is only logged, and its whole subtree is skipped.
    /// </summary>
    private void FetchChildReferences(RexReferenceObject parentReference,
        RexReferenceMetaDataV2[] childReferences)
    {
        // error handling
        if (childReferences == null)
        {
            return;
        }

        foreach (var childReference in childReferences)
        {
            AddWebRequest(WebApiConnection.RexApi.GetReference(childReference, 
                (rexWebRequest, reference) =>
                {
                    // The request drops itself from the tracked list as soon as it completes,
                    // whatever the response.
                    rexWebRequests.Remove(rexWebRequest);
                    if (rexWebRequest.ResponseCode != RexApiResponseCode.OK)
                    {
                        Debug.Log("Failed to get reference for " + childReference.Key);
                        return;
                    }
                    
                    // instantiate reference game object
                    GameObject referenceObject = Object.Instantiate(referencePrefab, parentReference.transform, false);
                    referenceObject.layer = modelsLayerValue;

                    // user relative transformation within parent to calculate local transform (in world space)
                    if (reference.RelativeTransformation == null)
                    {
                        // Without a relative transformation, the child sits at its parent's origin
                        // with no rotation.
                        referenceObject.transform.localPosition = Vector3.zero;
                        referenceObject.transform.localRotation = Quaternion.identity;
                    }
                    else
                    {
                        referenceObject.transform.localPosition = reference.RelativeTransformation.Position.ToVector3();
                        referenceObject.transform.localRotation = reference.RelativeTransformation.Rotation.ToQuaternion();
                    }

                    referenceObject.name = reference.Name + " [" + reference.Key + "]";
                    RexReferenceObject rexReferenceObj = referenceObject.GetComponent<RexReferenceObject>();   
                    // Child files always request file transformation. FetchProjectFiles still
                    // drops it when the reference has none or AR is unsupported.
                    rexReferenceObj.RexReference = reference;

                    // get project files and child references
                    FetchProjectFiles(rexReferenceObj, reference.Embedded.ProjectFiles, true);
                    FetchChildReferences(rexReferenceObj, reference.Embedded.ChildReferences);
                }));
        }
    }

    /// <summary>
    /// Builds one transform container per reference and sets its pose. It then adds one file object
    /// per project file and only after that starts the loads.
    /// </summary>
    private void FetchProjectFiles(RexReferenceObject parentReference,
        ProjectFile[] projectFiles, bool useFileTransformation)
    {
        // error handling
        if (projectFiles == null)
        {
            return;
        }
        
        Debug.Log("Creating Container");
        // instantiate container object, which wraps all project files in reference
        GameObject containerObject = Object.Instantiate(fileTransformationContainerPrefab, parentReference.transform, false);
        containerObject.layer = modelsLayerValue;
        FileTransformationContainer fileTransformationContainer = containerObject.GetComponent<FileTransformationContainer>();

        // set initial position depending on local transform setting in r3x
        // if no file transformation in r3x, set locally to zero
        if (!parentReference.RexReference.HasFileTransformation || !useFileTransformation || ARChecker.ARMode == RexARSupportMode.NoARSupport)
        {
            // Identity pose unless the reference has a file transformation, it was requested, and
            // AR is supported. For example, a NoARSupport device always gets identity placement.
            containerObject.transform.localPosition = Vector3.zero;
            containerObject.transform.localRotation = Quaternion.identity;
            containerObject.transform.localScale = Vector3.one;
        }
        // if file transformation exists, set local transform (in world space) to scan position
        else
        {
            containerObject.transform.localPosition = parentReference.RexReference.FileTransformation.Position.ToVector3();
            containerObject.transform.localRotation = parentReference.RexReference.FileTransformation.Rotation.ToQuaternion();
            // Scale is handed to the container's InitializeScale rather than written to localScale
            // here.
            containerObject.GetComponent<FileTransformationContainer>()
                .InitializeScale(parentReference.RexReference.FileTransformation.Scale);
        }

        // create sibling project file instance for each existing file
        foreach (var projectFile in projectFiles)
        {
            GameObject projectFileObj = Object.Instantiate(projectFilePrefab, containerObject.transform, false);
            projectFileObj.layer = modelsLayerValue;
            projectFileObj.name = projectFile.Name;

            RexProjectFileObject fileObject = projectFileObj.GetComponent<RexProjectFileObject>();
            // Only file objects created before anything is cached subscribe, and SaveProjectList
            // checks the flag again, so the project list is saved at most once per load.
            if (!alreadyCached)
            {
                fileObject.OnLoadingDone += SaveProjectList;
            }

            fileObject.ProjectFile = projectFile;
            fileObject.FileTransformationContainer = fileTransformationContainer;
        }
        // The file list is built from the container before any file starts loading.
        fileTransformationContainer.GenerateProjectFileList();

        // Loaded only now, as a file that fails at once (offline) reports to the container's list.
        foreach (var fileObject in fileTransformationContainer.ProjectFileList)
        {
            fileObject.LoadObjectFile();
        }
    }

    // this function only gets triggered once, to cache the project, not each file
    private void SaveProjectList(RexProjectFileObject fileObject)
    {
        if (alreadyCached)
        {
            return;
        }

        // The flag is set before the null check. After a link-based load, which has no metadata,
        // later calls therefore also stop without caching anything.
        alreadyCached = true;
        
        if (currentProjectMetaData != null)
        {
            ProjectListLoader.Instance.ProjectListCache.Add(new ListCacheContent<RexProjectMetaDataV2>(currentProjectMetaData.Name, currentProjectMetaData));
            ProjectListLoader.Instance.ProjectListCache.Save();    
        }
    }

    /// <summary>
    /// Every top-level and child request passes through here, so CancelAllWebRequests can reach it.
    /// </summary>
    private void AddWebRequest(RexWebRequest rexWebRequest)
    {
        rexWebRequests.Add(rexWebRequest);
    }
}
