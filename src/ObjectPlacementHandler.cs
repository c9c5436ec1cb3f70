/*
 * Drives interactive placement of a selected model in the AR scene. Starting placement subscribes
 * to finger-up events and runs a per-frame coroutine that snaps the object to the plane hit at the
 * screen centre and turns it with one-finger drags. A short tap that is not over the GUI commits
 * the placement through ObjectPlacement. Flags such as placingModel, firstPlacement and
 * firstPlaneHitDetected are shared by the coroutine, the touch handler and the event callbacks
 * registered in Awake, and the reset methods return them to their initial values. Whether scale is
 * reset and whether the anchor is replaced depend on QR fixed-anchor state and on the user's
 * permission to save file transforms.
 */
using Lean.Touch;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Utils;
using UnityEngine;
using UnityEngine.Events;
using EventDef = PelteRel.Rex.EventMessaging.EventDefinitions;

public class ObjectPlacementHandler : InstancedMonoBehaviour<ObjectPlacementHandler>
{
    //-----------------------
    #region EventIDs
    private static readonly Vector2 middleOfScreen = new Vector2(Screen.width, Screen.height) * 0.5f;

    /// <summary>
    /// Raised with true after a first commit and with false on resets.
    /// </summary>
    private static readonly string arScreenSetResetButtonEnabledEventID = EventDef.ARScreenEvents.SetResetPlacementButtonEnabled.GetEventID();
    #endregion

    //-----------------------
    #region Inspector
    [SerializeField] Camera modelCamera = null;
    [SerializeField] ObjectTransformationConfiguration objectTransformationConfig = null;

    /// <summary>
    /// Both are fetched in Awake, from the model camera and from this GameObject, and are used
    /// without null checks afterwards.
    /// </summary>
    CameraCullingMask cameraCullingMask;
    ObjectPlacement objectPlacement;
    #endregion

    //-----------------------
    #region Private Variables
    bool firstPlacement = true;

    /// <summary>
    /// Kept from StartFirstTimePlacement. ResetPlacement dereferences it, so a container must have
    /// been stored before that runs.
    /// </summary>
    FileTransformationContainer firstPlacedTransform;

    /// <summary>
    /// Set by a successful QR anchor placement. It makes the place button start with
    /// position-and-rotation updates and no anchor replacement.
    /// </summary>
    bool fixedAnchor = false;
    bool replaceAnchor = false;
    ObjectPlacement.FileTransformationMode fileTransformMode;

    /// <summary>
    /// Guards against a second subscription and coroutine, and it is the loop condition of
    /// PlacementCoroutine.
    /// </summary>
    bool placingModel = false;
    GameObject currentlySelectedObject;

    /// <summary>
    /// Stays false until the coroutine first lands the object on a plane. Before that, each frame
    /// also calls SnappingRotation.
    /// </summary>
    bool firstPlaneHitDetected = false;
    /// <summary>
    /// Set by a rotation drag so that the finger-up ending the drag does not also commit the
    /// placement.
    /// </summary>
    bool performedRotationGesture = false;

    #endregion

    public void Awake()
    {
        InitializeInstance();

        cameraCullingMask = modelCamera.GetComponent<CameraCullingMask>();
        objectPlacement = gameObject.GetComponent<ObjectPlacement>();

        EventManager.StartListening(EventDef.ARScreenEvents.ButtonPlace.GetEventID(), OnButtonPlaceClick);
        EventManager.StartListening(EventDef.ARScreenEvents.ResetARScene.GetEventID(), OnARSceneReset);
        EventManager.StartListening(EventDef.ARScreenEvents.OnSelectObjectContainer.GetEventID(), OnSelectObject);
        EventManager.StartListening(EventDef.ARScreenEvents.ButtonResetPlacement.GetEventID(), ResetPlacement);
    }

    private void OnDestroy()
    {
        // Removed here because placement may still be running when this object is destroyed.
        LeanTouch.OnFingerUp -= OnLeanFingerUp;
        EventManager.StopListening(EventDef.ARScreenEvents.ButtonPlace.GetEventID(), OnButtonPlaceClick);
        EventManager.StopListening(EventDef.ARScreenEvents.ResetARScene.GetEventID(), OnARSceneReset);
        EventManager.StopListening(EventDef.ARScreenEvents.OnSelectObjectContainer.GetEventID(), OnSelectObject);
        EventManager.StopListening(EventDef.ARScreenEvents.ButtonResetPlacement.GetEventID(), ResetPlacement);
    }

    public void StartFirstTimePlacement(FileTransformationContainer transformToPlace)
    {
        // A later container of the same load (a child reference) stays with its parent reference
        // instead of taking over the placement that is running.
        if (placingModel)
        {
            return;
        }

        firstPlacedTransform = transformToPlace;
        currentlySelectedObject = transformToPlace.gameObject;

        // false anchors on the hit plane rather than on a fixed real-world anchor.
        StartSnappingPlacementForSelectedModels(false);
    }

    public void ResetPlacement()
    {
        firstPlacement = true;
        firstPlaneHitDetected = false;
        // Clearing the snapping state first lets PrepareSnappingPlacement start again from a first
        // placement.
        objectPlacement.ResetSnappingPlacement();

        EventManager.TriggerEvent(arScreenSetResetButtonEnabledEventID, false);

        currentlySelectedObject = firstPlacedTransform.gameObject;
        StartSnappingPlacementForSelectedModels(false);
    }

    #region Object Placement
    /// <summary>
    /// Starts placing the models selected by StartPlacingSelectedModel or Place 
    /// </summary>
    public void StartSnappingPlacementForSelectedModels(bool fixedRealWorldAnchor)
    {
        if (currentlySelectedObject == null)
        {
            Debug.LogError("StartSnappingPlacement called without model selected. This should not be possible");
            return;
        }

        Debug.Log("StartPlacement" + (fixedRealWorldAnchor ? " anchored at fixed point" : " anchoring on hit plane"));

        EventManager.TriggerEvent(EventDef.ARScreenEvents.SnappingPlacementActive.GetEventID(), true);

        // A fixed anchor only updates position and rotation. A user allowed to save transforms
        // keeps the anchor, while anyone else has it replaced on commit. In those two cases, scale
        // is reset on the first placement only.
        if (fixedRealWorldAnchor)
        {
            replaceAnchor = false;
            fileTransformMode = ObjectPlacement.FileTransformationMode.UpdatePositionAndRotation;
        }
        else if (WebApiConnection.RexApi.UserAuthToken?.CanSaveFileTransform == true)
        {
            replaceAnchor = false;
            fileTransformMode = firstPlacement ? ObjectPlacement.FileTransformationMode.UpdateAndResetScale : ObjectPlacement.FileTransformationMode.UpdatePositionAndRotation;
        }
        else
        {
            replaceAnchor = true;
            fileTransformMode = firstPlacement ? ObjectPlacement.FileTransformationMode.UpdateAndResetScale : ObjectPlacement.FileTransformationMode.UpdatePositionAndRotation;
        }

        // Runs even while placement is active, so a reset re-prepares the object on the coroutine
        // that is already running.
        objectPlacement.PrepareSnappingPlacement(currentlySelectedObject, firstPlacement);
        
        // Paired with the unsubscribe in StopPlacingModels; a start while placing (reset placement)
        // keeps the one subscription and coroutine that run.
        if (placingModel)
        {
            return;
        }

        LeanTouch.OnFingerUp += OnLeanFingerUp;

        placingModel = true;

        cameraCullingMask.TurnOnLayers(new[] { "Models", "Planes" });

        StartCoroutine(PlacementCoroutine());
    }

    public void StopPlacingModels()
    {
        placingModel = false;

        objectPlacement.ResetSnappingPlacement();

        LeanTouch.OnFingerUp -= OnLeanFingerUp;

        cameraCullingMask.ShowModelOnly();
    }

    public void OnLeanFingerUp(LeanFinger fingerTouch)
    {
        // Touches that start or end over the GUI are ignored so that button presses do not commit.
        if (fingerTouch.StartedOverGui || fingerTouch.IsOverGui)
        {
            return;
        }

        if (performedRotationGesture)
        {
            performedRotationGesture = false;
            return;
        }

        // Only a tap lasting at most 0.3 seconds commits. Longer presses do nothing.
        if (fingerTouch.Age <= 0.3f)
        {
            PlaceSelectedModels();
        }
    }

    public void PlaceSelectedModels()
    {
        Debug.Log("Place Object");

        // The per-frame preview passes true as the fourth argument, while the commit passes false
        // and also passes replaceAnchor. Placement stops only when this reports success, so a tap
        // with no plane under the centre leaves placement running.
        if (objectPlacement.PlaceObject(currentlySelectedObject, middleOfScreen, fileTransformMode, false, replaceAnchor, false))
        {
            StopPlacingModels();

            // After the first commit the selection is cleared, so a later start needs
            // OnSelectObject to supply an object.
            if (firstPlacement)
            {
                currentlySelectedObject = null;
                firstPlacement = false;

                EventManager.TriggerEvent(arScreenSetResetButtonEnabledEventID, true);
            }
        }
    }

    //--------
    #region Rotation
    void HandleRotationDuringPlacement()
    {
        Vector2 gestureDelta = LeanGesture.GetScaledDelta();

        // Multiplies x by width over height, e.g. by 0.5625 on a 1080x1920 screen.
        gestureDelta.x *= (float)Screen.width / Screen.height;
        
        switch (DeviceOrientationListener.CurrentDeviceOrientation)
        {
            case DeviceOrientation.Portrait:
                /* Do nothing */
                break;

            // LandscapeLeft maps (x, y) to (-y, x) and LandscapeRight maps it to (y, -x), so the
            // drag along the held horizontal ends up in x.
            case DeviceOrientation.LandscapeLeft:
                var tempOrientationHorizontal = gestureDelta.x;
                gestureDelta.x = -1f * gestureDelta.y;
                gestureDelta.y = tempOrientationHorizontal;
                break;
            case DeviceOrientation.LandscapeRight:
                tempOrientationHorizontal = gestureDelta.x;
                gestureDelta.x = gestureDelta.y;
                gestureDelta.y = -1f * tempOrientationHorizontal;
                break;

            default:
                break;
        }

        // Sign and sensitivity are applied before the threshold test, so rotationThreshold is
        // compared against the scaled value.
        gestureDelta *= -1f * objectTransformationConfig.rotationSensitivity;

        if (gestureDelta.magnitude < objectTransformationConfig.rotationThreshold)
        {
            return;
        }

        performedRotationGesture = true; /* allows to not snap after a rotation gesture on release */

        // Only x turns the object. y counts only toward the magnitude test.
        objectPlacement.UpdateRotationDuringPlacement(gestureDelta.x);
    }
    #endregion

    //--------
    #region Button Events
    public void OnButtonPlaceClick()
    {
        if (!placingModel)
        {
            StartSnappingPlacementForSelectedModels(fixedAnchor);
        }
        else
        {
            StopPlacingModels();
        }
    }

    public void OnARSceneReset()
    {
        ResetPlacementMode();
    }

    public void ResetPlacementMode()
    {
        // Stopping ends the coroutine loop on its next pass. The lines below restore the initial
        // flags and drop the first placed container.
        StopPlacingModels();

        replaceAnchor = false;
        fileTransformMode = ObjectPlacement.FileTransformationMode.KeepTransformation;

        firstPlacement = true;
        fixedAnchor = false;
        firstPlaneHitDetected = false;

        firstPlacedTransform = null;

        EventManager.TriggerEvent(arScreenSetResetButtonEnabledEventID, false);
    }
    #endregion

    //--------
    #region Special Case: Anchor
    /// <summary>
    /// Used for QR Code Tracking: Place model positioned on QR Code with a Hit Test from camera center
    /// </summary>
    /// <param name="screenX"></param>
    /// <param name="screenY"></param>
    /// <param name="anchorParentObject"> Used to attach hit reuslt as child to QR Tracking </param>
    public bool PlaceAnchorOnQRCode(float screenX, float screenY, GameObject anchorParentObject)
    {
        GameObject anchorObject = objectPlacement.PlaceAnchorObjectAtPlaneHit(screenX, screenY);

        if (anchorObject != null)
        {
            anchorObject.transform.parent = anchorParentObject.transform; /* We use the anchor transform as user transform, which makes this model not dependent on other active anchor/qr code transforms */

            fixedAnchor = true;

            //Use every marker as fixed marker if user can not save file transforms
            if (WebApiConnection.RexApi.UserAuthToken?.CanSaveFileTransform != true)
            {
                // A first placement would reset scale and use the update-and-reset mode, so this
                // keeps QR-placed models on position and rotation updates.
                firstPlacement = false;
            }

            return true;
        }

        return false;
    }
    #endregion

    #region Helper Objects
    public bool PlaceHelperObject(float screenX, float screenY, GameObject objectToPlace, GameObject parentObject = null)
    {
        // Parenting happens only after a successful hit, and then only when a parent is given.
        if (objectPlacement.PlaceObjectWithoutFileTransformAtPlaneHit(objectToPlace, screenX, screenY, true))
        {
            if (parentObject != null)
            {
                objectToPlace.transform.parent = parentObject.transform;
            }

            return true;
        }

        return false;
    }
    #endregion
    #endregion

    #region CallbackMethods
    private void OnSelectObject(bool selectedAnObject)
    {
        // A deselection clears the object only while not placing, so the object being placed stays
        // set.
        if (selectedAnObject == true)
        {
            currentlySelectedObject = ObjectTransformationController.Instance.SelectedTransformationContainer.gameObject;
        }
        else if (!placingModel)
        {
            currentlySelectedObject = null;
        }
    }

    private System.Collections.IEnumerator PlacementCoroutine()
    {
        Debug.Log("Start placement coroutine");

        // Checked once per frame, so the loop exits on the iteration after StopPlacingModels
        // clears placingModel.
        while (placingModel)
        {
            //Object Rotation
            if (LeanTouch.GetFingers().Count == 1) /* Only while 1 finger is on the screen allow rotation input */
            {
                HandleRotationDuringPlacement();
            }

            //Model Placement
            if (!firstPlaneHitDetected)
            {
                objectPlacement.SnappingRotation();

                // Once a plane is hit, camera snapping is turned off and later frames skip
                // SnappingRotation while still repositioning each frame.
                firstPlaneHitDetected = objectPlacement.PlaceObject(currentlySelectedObject, middleOfScreen, fileTransformMode, true, false);

                if (firstPlaneHitDetected)
                {
                    objectPlacement.SnapToCameraActive(false);
                }
            }
            else
            {
                objectPlacement.PlaceObject(currentlySelectedObject, middleOfScreen, fileTransformMode, true, false);
            }

            // Makes the loop advance once per rendered frame.
            yield return new WaitForEndOfFrame();
        }

        /* Activate DARScreenControl again */
        EventManager.TriggerEvent(EventDef.ARScreenEvents.SnappingPlacementActive.GetEventID(), false);

        Debug.Log("Stop placement coroutine");
    }
    #endregion
}
