using System.Collections.Generic;
using UnityEngine;

using GoogleARCore;
using PelteRel.Rex;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Utils;


/// <summary>
/// Shows the plane-detection hint while tracking is lost, or while tracking but with no plane
/// detected yet. The animation replays each time the canvas is enabled.
/// </summary>
[RequireComponent(typeof(CanvasController))]
public class UIDetectPlaneHelpAnimation : MonoBehaviour
    {
        #region Fields And Properties
        
        [SerializeField] 
        private Animator animator = null;
        
        private CanvasController canvasController;
        private bool hasTracking;
        private int numberOfPlanes;
        #endregion

        
        #region Unity Callbacks

        private void Awake()
        {
            canvasController = GetComponent<CanvasController>();
            canvasController.SetCanvasEnabled(false);
            canvasController.OnCanvasEnabled += OnCanvasEnabled;
            
            // The tracking subscription waits until all scenes are loaded. If they already are, it
            // subscribes at once.
            if (SceneLoader.Instance.AllScenesLoaded)
            {
                EventManager.StartListening(ARScreenEvents.TrackingStateChanged.GetEventID(), OnTrackingStateChanged);
            }
            else
            {
                EventManager.StartListening(AppStatus.AllScenesLoaded.GetEventID(), () => {
                    EventManager.StartListening(ARScreenEvents.TrackingStateChanged.GetEventID(), OnTrackingStateChanged);});
            }
        }

        private void OnTrackingStateChanged(bool hasTracking)
        {
            this.hasTracking = hasTracking;
            canvasController.SetCanvasEnabled(!hasTracking);
        }
        
        
        private void Update()
        {
            // Without tracking, OnTrackingStateChanged has already left the canvas enabled, so
            // planes are not counted.
            if (!hasTracking)
            {
                return;
            }
            
            if (ARChecker.ARMode == RexARSupportMode.ARCoreSupported)
            {
                List<DetectedPlane> allAvailablePlanes = new List<DetectedPlane>();
                Session.GetTrackables<DetectedPlane>(allAvailablePlanes, TrackableQueryFilter.All);
                numberOfPlanes = allAvailablePlanes.Count;
            }
            else if (ARChecker.ARMode == RexARSupportMode.ARKitSupported)
            {
                numberOfPlanes = RexARKitDetectedPlaneGenerator.Instance.PlaneCount;
            }

            // In any other AR mode numberOfPlanes keeps its last value. The canvas is set only on a
            // change, so the animation is not restarted every frame.
            if (canvasController.IsCanvasEnabled != (numberOfPlanes <= 0))
            {
                canvasController.SetCanvasEnabled(numberOfPlanes <= 0);
            }
        }
        #endregion


        #region Callbacks
        /// <summary>
        /// Runs on every SetCanvasEnabled call; Update makes one only when the hint is to be shown
        /// or hidden anew, so "Play" is triggered once each time the hint appears.
        /// </summary>
        private void OnCanvasEnabled(bool isEnabled)
        {
            if (isEnabled)
            {
                animator.SetTrigger("Play");
            }
        }
        #endregion
    }
