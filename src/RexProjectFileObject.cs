/*
 * Downloads one project file, converts the data into GameObjects parented under itself, and
 * reports success or failure to its FileTransformationContainer. Each of the download-error,
 * conversion-failure and success paths makes exactly one report. A successfully loaded file is
 * hidden straight away, and the container shows all files together once every file has reported.
 * Changing IsRendererEnabled toggles the tracked mesh renderers and makes the container recompute
 * its bounds. An AR scene reset cancels the pending download and all conversions.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using PelteRel.Rex.Web;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.RexFileReader;
using PelteRel.Rex.Localization;

public class RexProjectFileObject : MonoBehaviour
{
    public enum ProjectFileLoadingStatus
    {
        Loading,
        Success,
        Failed
    }

    public delegate void OnLoadingDoneDelegate(RexProjectFileObject rexProjectFileObject);
    /// <summary>
    /// Initialized with an empty delegate, so it is never null even with no subscribers.
    /// </summary>
    public event OnLoadingDoneDelegate OnLoadingDone = delegate { };

    public ProjectFile ProjectFile { get; set; }
    public FileTransformationContainer FileTransformationContainer { get; set; }

    private List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
    private bool isRendererEnabled = true;
    private bool boundsInitialized = false;
    private RexWebRequest webRequest;

    public ProjectFileLoadingStatus ProjectFileStatus { get; private set; }
    public bool IsLoadedSuccessfully { get { return ProjectFileStatus == ProjectFileLoadingStatus.Success; } }

    public bool IsRendererEnabled
    {
        get
        {
            return isRendererEnabled;
        }

        set
        {
            // Returning on an unchanged value avoids a redundant bounds rebuild; the setter needs
            // FileTransformationContainer to be assigned.
            if (isRendererEnabled == value)
            {
                return;
            }

            isRendererEnabled = value;
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.enabled = isRendererEnabled;
            }

            FileTransformationContainer.UpdateBounds();
        }
    }

    public Bounds FileBounds { get; private set; }

    private void Start()
    {
        EventManager.StartListening(ARScreenEvents.ResetARScene.GetEventID(), OnARSceneReset);
    }

    private void OnDestroy()
    {
        EventManager.StopListening(ARScreenEvents.ResetARScene.GetEventID(), OnARSceneReset);
    }

    #region FileLoading

    public void LoadObjectFile()
    {
        // Files with no type, or with an unsupported type, return before any progress indicator,
        // download or report to the container.
        if (ProjectFile.Type == null || !AppConfiguration.SupportedFileTypes.Any(ProjectFile.Type.Contains))
        {
            return;
        }

        DownloadProgressIndicator.Instance.DownloadStarted(projectFileObject: this);

        // Recorded before downloading so a conversion failure can tell cached data from freshly
        // downloaded data.
        bool fileInCache = WebApiConnection.RexApi.ProjectFileCache.IsFileCached(ProjectFile.Links.FileDownload.Href);
        webRequest = WebApiConnection.RexApi.DownloadFile(ProjectFile.Links.FileDownload.Href,
        (rexWebRequest, data) =>
        {
            Debug.Log("Got " + data?.Length + " bytes");

            DownloadProgressIndicator.Instance.DownloadFinished(projectFileObject: this);

            // A failed download counts as a failed file, so the container's completion check still
            // fires.
            if (rexWebRequest.ResponseCode == RexApiResponseCode.NoConnection)
            {
                // No connection shows an extra toast and then falls through to the failure path
                // below.
                Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.FileNotCached);
            }

            if (rexWebRequest.ResponseCode != RexApiResponseCode.OK)
            {
                Debug.Log("Failed to download REX file.");
                ProjectFileStatus = ProjectFileLoadingStatus.Failed;
                FileTransformationContainer.OnFileLoadingDone(false, this);
                return;
            }
            
            RexConverter.Instance.ConvertFromRex(data, delegate (bool success, LoadedObjects loadedObjects)
            {
                if (success == false)
                {
                    if (fileInCache)
                    {
                        Debug.Log("Failed to convert cached REX file, deleting project file cache");
                        Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.FailedToConvertCachedRexFile);

                        // Cached data that fails to convert clears the entire project file cache,
                        // not only this file's entry.
                        WebApiConnection.RexApi.ProjectFileCache.ClearCache();
                    }
                    else
                    {
                        Debug.Log("Failed to convert REX file");
                        Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.FailedToConvertRexFile);
                    }

                    ProjectFileStatus = ProjectFileLoadingStatus.Failed;
                    FileTransformationContainer.OnFileLoadingDone(false, this);
                    return;
                }

                Debug.Log("REX File Converted successfuly");
                foreach (GameObject viewableFile in loadedObjects.AllGameObjects)
                {
                    // The Models layer is applied to the object and all of its descendants.
                    viewableFile.layer = LayerMask.NameToLayer("Models");
                    viewableFile.transform.SetParent(transform, false);
                    viewableFile.transform.localPosition = Vector3.zero;
                    viewableFile.transform.localRotation = Quaternion.identity;
                    SetLayerOfChildren(viewableFile, viewableFile.layer);

                    viewableFile.SetActive(true);
                    // Every MeshRenderer under each object is tracked, so IsRendererEnabled
                    // toggles all of them.
                    meshRenderers.AddRange(viewableFile.GetComponentsInChildren<MeshRenderer>());
                }

                // Bounds and Success status are set before hiding, so the UpdateBounds triggered
                // by hiding skips this file; it reappears when the container re-enables all files.
                FileBounds = loadedObjects.Bounds;
                ProjectFileStatus = ProjectFileLoadingStatus.Success;
                OnLoadingDone?.Invoke(this);
                IsRendererEnabled = false;
                FileTransformationContainer.OnFileLoadingDone(true, this);
            });
        },
        (progress) =>
        {
            DownloadProgressIndicator.Instance.UpdateProgress(projectFileObject: this, progress);
        });
    }

    #endregion

    private void OnARSceneReset()
	{
        if (webRequest != null)
        {
            webRequest.Cancel();
        }

        // Cancels every conversion the converter is running, not only this file's.
        RexConverter.Instance.CancelAllConversions();
	}

    private void SetLayerOfChildren(GameObject rexObject, int layer)
    {
        // GetComponentsInChildren includes the root's own Transform, so the root is relabeled too.
        foreach (Transform t in rexObject.GetComponentsInChildren<Transform>())
        {
            t.gameObject.layer = layer;
        }
    }
}
