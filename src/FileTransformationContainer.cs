/*
 * Groups the loaded project files under one object and moves, rotates and scales them as a single
 * unit around a pivot derived from their combined bounds. Each child file reports its load result
 * through OnFileLoadingDone. Once every file in the list has reported, the container becomes
 * transformable if at least one file succeeded, shows the renderers, and then either places itself
 * or starts placement. UpdateBounds merges the visible file bounds and then rebuilds the pivot,
 * the selection indicator and six thin box colliders around them. Scaling keeps the pivot fixed in
 * world space, and the current transform can be saved relative to the parent reference object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lean.Touch;
using UnityEngine;
using PelteRel.Rex.Web;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Localization;

public class FileTransformationContainer : MonoBehaviour
{
    public enum ContainerScaleMode
    {
        FreeScale,
        RealScale
    }

    /// <summary>
    /// Resolved in Start with GetComponentInParent, which also checks this object itself.
    /// </summary>
    public RexReferenceObject RexReference { get; private set; }
    public ContainerScaleMode ScaleMode { get; private set; }

    public ReadOnlyCollection<RexProjectFileObject> ProjectFileList
    {
        get { return projectFileList.AsReadOnly(); }
    }

    public Vector3 CenterPosition
    {
        get { return bottomCenterPivot.transform.position; }
    }

    [SerializeField] private CanvasController freeScaleIndicator;
    [SerializeField] private GameObject selectedIndicatorPrefab;
    [SerializeField] private GameObject pivotIndicatorPrefab;

    [Header("Selection Colliders")]
    [SerializeField] private BoxCollider bottomCollider;
    [SerializeField] private BoxCollider topCollider;
    [SerializeField] private BoxCollider leftCollider;
    [SerializeField] private BoxCollider rightCollider;
    [SerializeField] private BoxCollider frontCollider;
    [SerializeField] private BoxCollider backCollider;
    private const float colliderThickness = 0.05f;

    private MeshRenderer selectedIndicator;
    private Bounds fileBounds;
    private Transform bottomCenterPivot;
    /// <summary>
    /// The last free-mode scale after size limiting, restored when ToggleScaleMode switches back
    /// from RealScale.
    /// </summary>
    private float savedFreeScale = 1f;
    /// <summary>
    /// Stays false until all files have reported and at least one succeeded; every transform method
    /// except ToggleScaleMode returns early while it is false.
    /// </summary>
    private bool transformable;
    /// <summary>
    /// Makes SetWorldRotation recompute the pivot only on its first call.
    /// </summary>
    private bool isPivotReset = false;
    /// <summary>
    /// Together with the failure count, compared against projectFileList.Count to detect when
    /// loading has finished.
    /// </summary>
    private int numberOfFilesSuccessfullyLoaded = 0;
    private int numberOfFilesFailedToLoad = 0;
    private List<RexProjectFileObject> projectFileList = new List<RexProjectFileObject>();

    /// <summary>
    /// Kept current by the listener registered in Awake; SetWorldPosition only animates while
    /// tracking is available.
    /// </summary>
    private bool hasTracking;
    private Coroutine translationDampRoutine;

    private static readonly string onViewableFileLoadedEventID = ARScreenEvents.OnViewableFilesLoaded.GetEventID();

    private void Awake()
    {
        EventManager.StartListening(ARScreenEvents.TrackingStateChanged.GetEventID(), (bool hasTracking) =>
        {
            this.hasTracking = hasTracking;
        });
    }

    private void Start()
    {
        RexReference = gameObject.GetComponentInParent<RexReferenceObject>();

        if (ARChecker.ARMode == RexARSupportMode.NoARSupport)
        {
            freeScaleIndicator.SetCanvasEnabled(false);
        }
    }

    public void GenerateProjectFileList()
    {
        // Includes inactive children; must run before files report, because completion is detected
        // by comparing report counts with this list's size.
        GetComponentsInChildren(true, projectFileList);
    }

    public void SetAllFileRenderersActive(bool isActive)
    {
        foreach (RexProjectFileObject projectFile in projectFileList)
        {
            projectFile.IsRendererEnabled = isActive;
        }
    }

    public void OnFileLoadingDone(bool success, RexProjectFileObject projectFileObject)
    {
        if (success)
        {
            numberOfFilesSuccessfullyLoaded++;
        }
        else
        {
            numberOfFilesFailedToLoad++;
        }

        CheckIfFileLoadingDone();
    }

    private void CheckIfFileLoadingDone()
    {
        // Example: three files with two successes and one failure give 3, which equals the list
        // count and finishes loading.
        int numberOfFilesDonePreparing = numberOfFilesSuccessfullyLoaded + numberOfFilesFailedToLoad;

        if (numberOfFilesDonePreparing == projectFileList.Count)
        {
            LoadingIndicatorWobble.Instance.SetEnabled(isEnabled: false);

            // If every file failed, the container stays untransformable and no loaded event is
            // sent.
            if (numberOfFilesSuccessfullyLoaded == 0)
            {
                transformable = false;
            }
            else
            {
                transformable = true;

                // Each renderer change calls UpdateBounds through the file's setter, so the bounds
                // include all files before sizing and placement below.
                SetAllFileRenderersActive(true);

                if (ARChecker.ARMode == RexARSupportMode.NoARSupport)
                {
                    // Without AR support, the container is sized so its largest axis is 0.5 m and
                    // placed in front of the view without damping; in this mode the pivot sits at
                    // the bounds center rather than the bottom.
                    SetPhysicalSize(0.5f);
                    SetWorldPosition(new Vector3(0f, -0.1f, 1.5f), false, false);
                }
                else if (!RexReferenceLoader.Instance.FixedPlacement)
                {
                    ObjectPlacementHandler.Instance.StartFirstTimePlacement(this);
                }

                if (ARChecker.ARMode == RexARSupportMode.NoARSupport)
                {
                    ObjectTransformationController.Instance.SetSelectedFileTransformationContainer(this);
                }

                EventManager.TriggerEvent(onViewableFileLoadedEventID);
            }
        }
    }

    public void UpdateBounds()
    {
        // Starting from the first qualifying file's bounds keeps the default zero bounds at the
        // origin out of Encapsulate; if no file qualifies, the previous fileBounds is kept.
        bool first = true;
        foreach (RexProjectFileObject rexProjectFile in projectFileList)
        {
            if (!rexProjectFile.IsLoadedSuccessfully || !rexProjectFile.IsRendererEnabled)
            {
                continue;
            }

            if (first)
            {
                fileBounds = rexProjectFile.FileBounds;
                first = false;
            }
            else
            {
                fileBounds.Encapsulate(rexProjectFile.FileBounds);
            }
        }

        UpdateBottomCenterPivot();
        UpdateSelectionColliders();
    }

    private void UpdateSelectionColliders()
    {
        // The indicator is created once and stays hidden until a selection enables it.
        if (selectedIndicator == null)
        {
            GameObject selectedIndicatorObject = Instantiate(selectedIndicatorPrefab, transform);
            selectedIndicator = selectedIndicatorObject.GetComponent<MeshRenderer>();

            if (ARChecker.ARMode == RexARSupportMode.NoARSupport)
            {
                selectedIndicatorObject.SetActive(false);
            }

            selectedIndicator.enabled = false;
        }

        // Each collider is centered on one face of the bounds in local space. Example: center
        // (0,1,0) and extents (2,1,0.5) put the bottom collider at (0,0,0) with size (4,0.05,1).
        Vector3 halfSizeX = new Vector3(fileBounds.extents.x, 0f, 0f);
        Vector3 halfSizeY = new Vector3(0f, fileBounds.extents.y, 0f);
        Vector3 halfSizeZ = new Vector3(0f, 0f, fileBounds.extents.z);

        Vector3 sideColliderSize = new Vector3(colliderThickness, fileBounds.size.y, fileBounds.size.z);
        Vector3 topBottomColliderSize = new Vector3(fileBounds.size.x, colliderThickness, fileBounds.size.z);
        Vector3 frontBackColliderSize = new Vector3(fileBounds.size.x, fileBounds.size.y, colliderThickness);

        bottomCollider.center = fileBounds.center - halfSizeY;
        bottomCollider.size = topBottomColliderSize;
        bottomCollider.enabled = true;

        topCollider.center = fileBounds.center + halfSizeY;
        topCollider.size = topBottomColliderSize;
        topCollider.enabled = true;

        leftCollider.center = fileBounds.center - halfSizeX;
        leftCollider.size = sideColliderSize;
        leftCollider.enabled = true;

        rightCollider.center = fileBounds.center + halfSizeX;
        rightCollider.size = sideColliderSize;
        rightCollider.enabled = true;

        frontCollider.center = fileBounds.center - halfSizeZ;
        frontCollider.size = frontBackColliderSize;
        frontCollider.enabled = true;

        backCollider.center = fileBounds.center + halfSizeZ;
        backCollider.size = frontBackColliderSize;
        backCollider.enabled = true;

        // The padding scales with the bounds: size (4,2,1) has an extents magnitude of about 2.29,
        // so about 0.115 is added on each axis.
        selectedIndicator.transform.localScale = fileBounds.size + (Vector3.one * colliderThickness) * fileBounds.extents.magnitude;
        // Places the indicator at the bounds center in world space, using only the x scale.
        selectedIndicator.transform.position = transform.position + transform.rotation * (transform.localScale.x * fileBounds.center);
    }

    private void UpdateBottomCenterPivot()
    {
        if (bottomCenterPivot == null)
        {
            // Created once, as the first child of the container.
            GameObject pivotObject = new GameObject("[(+)] (BOTTOM Center Pivot)");
            if (BuildSettings.Instance.DisplayFileTransformPivot)
            {
                Instantiate(pivotIndicatorPrefab, pivotObject.transform, false);
            }

            bottomCenterPivot = pivotObject.transform;
            bottomCenterPivot.SetParent(transform, false);
            bottomCenterPivot.SetAsFirstSibling();
        }

        float localScale = transform.localScale.x;

        // World position of the bounds center is rotation × center × x scale. In AR it is then
        // lowered by the downward extents so the pivot sits at the bottom.
        bottomCenterPivot.position = transform.position + transform.rotation * fileBounds.center * localScale;
        if (ARChecker.ARMode != RexARSupportMode.NoARSupport) {
          bottomCenterPivot.position += GetExtentsRotatedDown(localScale);
        }
        UpdateFreeScaleIndicatorPosition();
    }

    private Vector3 GetExtentsRotatedDown(float scale)
    {
        // Keeps only the vertical part of the rotated, scaled extents and forces it to be
        // non-positive. Example: identity rotation, extents (1,0.5,2) and scale 2 give (0,-1,0).
        Vector3 extentsRotatedDown = transform.rotation * fileBounds.extents * scale;
        extentsRotatedDown.x = 0;
        extentsRotatedDown.z = 0;

        if (extentsRotatedDown.y > 0)
        {
            extentsRotatedDown.y *= -1;
        }

        return extentsRotatedDown;
    }

    #region Selection Related Methods

    public void OnFileTransformationContainerSelect(LeanFinger finger)
    {
        // selectedIndicator exists only after UpdateBounds has run at least once.
        selectedIndicator.enabled = true;
        ObjectTransformationController.Instance.OnFileSelect(finger, this);
    }

    public void OnDeselect()
    {
        selectedIndicator.enabled = false;
        ObjectTransformationController.Instance.DeselectFileTransformationContainer();
    }

    #endregion

    #region Transformation Methods

    public void SetWorldPosition(Vector3 worldPosition, bool isVerticalPlane, bool smoothDamp = true)
    {
        // Requests for vertical planes are ignored.
        if (!transformable || isVerticalPlane)
        {
            return;
        }

        // A damping still running from an earlier call would pull the container back to its
        // older target.
        if (translationDampRoutine != null)
        {
            StopCoroutine(translationDampRoutine);
        }

        // Damping requires the object to be active in the hierarchy, because a coroutine cannot
        // start on an inactive object.
        if (smoothDamp && hasTracking && gameObject.activeInHierarchy)
        {
            // Aims the container origin so that the pivot lands on worldPosition, using the
            // pivot's local offset rotated and scaled into world space.
            translationDampRoutine = StartCoroutine(TranslationDamp(worldPosition - transform.rotation * bottomCenterPivot.localPosition * transform.localScale.x));
        }
        else
        {
            Translate(worldPosition - bottomCenterPivot.position);
        }
    }

    public void SetPhysicalSize(float sizeMeters)
    {
        if (!transformable)
        {
            return;
        }

        // Example: a largest axis of 2 m and sizeMeters 0.5 give a factor of 0.25; Scale ignores
        // it in RealScale mode.
        Scale(sizeMeters / GetMaxContainerAxisSize());
    }

    public void SetWorldRotation(Quaternion worldRotation)
    {
        if (!transformable)
        {
            return;
        }

        // The pivot's world position is captured first, and the final translate puts the pivot
        // back there after rotating.
        Vector3 oldPivotPos = bottomCenterPivot.position;
        transform.rotation = worldRotation;

        if (!isPivotReset)
        {
            // The bottom offset depends on rotation, so the pivot is recomputed under the new
            // rotation, but only the first time.
            UpdateBottomCenterPivot();
            isPivotReset = true;
        }

        Translate(oldPivotPos - bottomCenterPivot.position);
    }

    public void Translate(Vector3 translation)
    {
        if (!transformable)
        {
            return;
        }

        transform.Translate(translation, Space.World);
    }

    public void Rotate(float degrees)
    {
        if (!transformable)
        {
            return;
        }

        // Spins about world up through the pivot, so the pivot stays in place.
        transform.RotateAround(bottomCenterPivot.position, Vector3.up, degrees);
    }

    public void RotateFree(Vector3 cameraPosition, float degreesX, float degreesY)
    {
        if (!transformable)
        {
            return;
        }

        // A horizontal axis perpendicular to the camera's line of sight, so vertical drags tilt
        // the model toward or away from the camera.
        var localRightVectorFromCameraPOV = Vector3.Cross((bottomCenterPivot.position - cameraPosition).normalized, Vector3.up);
        transform.RotateAround(bottomCenterPivot.position, Vector3.up, degreesX);
        transform.RotateAround(bottomCenterPivot.position, localRightVectorFromCameraPOV, degreesY);
    }

    public void Scale(float factor)
    {
        if (!transformable || ScaleMode != ContainerScaleMode.FreeScale)
        {
            return;
        }

        // Multiplies the current uniform scale; savedFreeScale is read after
        // SetAbsoluteScaleAroundPivot, so it reflects any minimum-size limit.
        float newScale = transform.localScale.x * factor;
        SetAbsoluteScaleAroundPivot(newScale);

        savedFreeScale = transform.localScale.x;
        UpdateFreeScaleIndicatorPosition();
    }

    public void InitializeScale(float freeScale)
    {
        // Exactly 1.0 selects real scale; any other value selects free scale and is remembered for
        // toggling.
        if (freeScale == 1.0f)
        {
            transform.localScale = Vector3.one;
            ScaleMode = ContainerScaleMode.RealScale;

            if (ARChecker.ARMode != RexARSupportMode.NoARSupport)
            {
                freeScaleIndicator.SetCanvasEnabled(false);
            }
        }
        else
        {
            transform.localScale = freeScale * Vector3.one;
            savedFreeScale = freeScale;
            ScaleMode = ContainerScaleMode.FreeScale;
            freeScaleIndicator.SetCanvasEnabled(true);
        }
    }

    /// <summary>
    /// Switching to RealScale sets scale 1; switching back restores savedFreeScale. Both keep the
    /// pivot in place, and neither checks transformable.
    /// </summary>
    public ContainerScaleMode ToggleScaleMode()
    {
        switch (ScaleMode)
        {
            case ContainerScaleMode.FreeScale:
                ScaleMode = ContainerScaleMode.RealScale;
                SetAbsoluteScaleAroundPivot(1.0f);

                if (ARChecker.ARMode != RexARSupportMode.NoARSupport)
                {
                    freeScaleIndicator.SetCanvasEnabled(false);
                }
                break;
            case ContainerScaleMode.RealScale:
                ScaleMode = ContainerScaleMode.FreeScale;
                SetAbsoluteScaleAroundPivot(savedFreeScale);
                freeScaleIndicator.SetCanvasEnabled(true);
                break;
        }

        return ScaleMode;
    }

    private void UpdateFreeScaleIndicatorPosition()
    {
        float localScale = transform.localScale.x;
        // The indicator is scaled by the inverse of the container scale.
        float freeScaleIndicatorScale = 1f / localScale;

        Vector3 extentsRotatedDown = GetExtentsRotatedDown(localScale);

        // Bounds center plus twice the downward extents, which is one extent below the bottom
        // pivot.
        freeScaleIndicator.transform.position = transform.position + transform.rotation * fileBounds.center * localScale + 2f * extentsRotatedDown;
        freeScaleIndicator.transform.localScale = Vector3.one * freeScaleIndicatorScale;
    }

    private IEnumerator TranslationDamp(Vector3 targetPosition)
    {
        Vector3 translationDampVelocity = Vector3.zero;
        float timeSinceDampStart = 0f;

        float distanceToCover = (targetPosition - transform.position).magnitude;
        // Example: 0.5 m to cover gives 0.15 s; any distance of 1 m or more gives 0.3 s; zero
        // distance snaps on the first frame.
        float smoothTime = Mathf.Min(distanceToCover, 1f) * 0.3f;

        while (true)
        {
            transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref translationDampVelocity, smoothTime);

            timeSinceDampStart += Time.deltaTime;
            // SmoothDamp only approaches the target, so once smoothTime has elapsed the position
            // is snapped onto it.
            if (timeSinceDampStart >= smoothTime)
            {
                transform.position = targetPosition;
                yield break;
            }

            yield return null;
        }
    }

    #endregion

    #region Scale Related Methods

    private void SetAbsoluteScaleAroundPivot(float newScale)
    {
        // Measured before scaling so the world shift below returns the pivot to this spot.
        Vector3 originalPivotPosition = bottomCenterPivot.position;

        transform.localScale = Vector3.one * newScale;
        // Runs before the shift is measured, so a clamped scale still keeps the pivot fixed.
        LimitSizeIfRequired();

        transform.Translate(-1f * (bottomCenterPivot.position - originalPivotPosition), Space.World);

        UpdateFreeScaleIndicatorPosition();
    }

    private void LimitSizeIfRequired()
    {
        float maxAxisSize = GetMaxContainerAxisSize();
        // Enforces a 1 cm minimum on the largest axis. Example: 0.005 m doubles the scale, giving
        // 0.01 m.
        if (maxAxisSize < 0.01f)
        {
            transform.localScale *= 0.01f / maxAxisSize;
        }
    }

    private float GetMaxContainerAxisSize()
    {
        // World-space size, assuming uniform scale taken from x.
        Vector3 containerSize = fileBounds.size * transform.localScale.x;
        return Mathf.Max(containerSize.x, containerSize.y, containerSize.z);
    }

    #endregion

    #region  Cloud Databse Methods

    public void SaveTransformToCloud()
    {
        // Position is expressed in the reference object's rotated frame, ignoring its scale;
        // rotation is the local Euler angles and scale the x component.
        Vector3 newPosition = Quaternion.Inverse(RexReference.transform.rotation) * (transform.position - RexReference.transform.position);
        Vector3 newRotation = transform.localRotation.eulerAngles;
        float newScale = transform.localScale.x;

        RexReferenceV2 updatedRexReference = RexReference.RexReference;
        updatedRexReference.SetFileTransformation(newPosition, newRotation, newScale);
        WebApiConnection.RexApi.PutReferenceFileTransform(updatedRexReference, (request, remoteReference) =>
        {
            Toast.ShowMessage("PUT request: " + request.ResponseCode);
        });
    }

    #endregion
}
