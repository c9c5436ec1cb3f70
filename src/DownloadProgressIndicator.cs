/*
 * Shows one fill bar for all downloads that are running. Each file keeps its own progress value,
 * and the fill is their sum divided by the number of DownloadStarted calls. The bar appears on
 * QRScanSuccess. It is hidden and reset on ResetARScene, and again once every started download has
 * finished; at that point LoadingIndicatorWobble is turned on. Files must go through
 * DownloadStarted first, because progress and finish calls for files missing from the map are
 * ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex;
using PelteRel.Rex.Utils;


[RequireComponent(typeof(CanvasController))]
public class DownloadProgressIndicator : InstancedMonoBehaviour<DownloadProgressIndicator>
{
    #region Fields And Properties

    /// <summary>
    /// Counts calls, not distinct files. A file started twice counts twice but has only one entry
    /// in the map.
    /// </summary>
    private int downloadsStarted;
    private int downloadsFinished;
    
    [SerializeField] 
    private Image progressImage = null;
    private CanvasController canvasController;
    
    private Dictionary<RexProjectFileObject, float> downloadProgressMapping = new Dictionary<RexProjectFileObject, float>();
    #endregion
    
    
    #region Unity Callbacks

    private void Awake()
    {
        InitializeInstance();
        canvasController = GetComponent<CanvasController>();
        // Starts hidden with the counters at zero. progressImage must be assigned in the Inspector
        // for this to work.
        DeActivate();

        EventManager.StartListening(ARScreenEvents.ResetARScene.GetEventID(), DeActivate);
        EventManager.StartListening(QRScanningEvents.QRScanSuccess.GetEventID(), Activate);
    }
    #endregion


    #region Public Functions

    public void Activate()
    {
        canvasController.SetCanvasEnabled(true);
    }
    
    public void DeActivate()
    {
        canvasController.SetCanvasEnabled(false);
        downloadProgressMapping.Clear();
        downloadsStarted = 0;
        downloadsFinished = 0;
        progressImage.fillAmount = 0.0f;
    }

    public void DownloadStarted(RexProjectFileObject projectFileObject)
    {
        // Starting a file that is already known sets its progress back to zero.
        downloadProgressMapping[projectFileObject] = 0.0f;
        ++downloadsStarted;
        RefreshProgressIndicator();
    }
    
    public void DownloadFinished(RexProjectFileObject projectFileObject)
    {
        if (!downloadProgressMapping.ContainsKey(projectFileObject))
        {
            return;
        }

        downloadProgressMapping[projectFileObject] = 1.0f;
        ++downloadsFinished;

        // Example: with 3 started, the third finish resets the map and the counters. The refresh
        // that follows then sees zero started and leaves the fill at 0.
        if (downloadsStarted == downloadsFinished)
        {
            DeActivate();
            LoadingIndicatorWobble.Instance.SetEnabled(true);
        }
        
        RefreshProgressIndicator();
    }

    /// <summary>
    /// progress is a fraction from 0 to 1 for this file. Files unknown to the map, such as those
    /// after a reset, are skipped.
    /// </summary>
    public void UpdateProgress(RexProjectFileObject projectFileObject, float progress)
    {
        if (!downloadProgressMapping.ContainsKey(projectFileObject))
        {
            return;
        }

        downloadProgressMapping[projectFileObject] = progress;
        RefreshProgressIndicator();
    }

    private void RefreshProgressIndicator()
    {
        float sumProgress = 0;
        foreach (float progress in downloadProgressMapping.Values)
        {
            sumProgress += progress;
        }

        // Files at 0.5 and 1.0 with 2 started give a fill of 1.5 / 2 = 0.75. The zero guard avoids
        // dividing by zero after a reset.
        progressImage.fillAmount = downloadsStarted > 0 ? (sumProgress / downloadsStarted) : 0.0f;
    }
    #endregion
}
