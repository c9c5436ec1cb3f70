/*
 * Turns Lean Touch finger input into rotate, move and scale calls on the selected
 * FileTransformationContainer, and turns short single-finger taps into selection. Selection is set
 * through SetSelectedFileTransformationContainer or OnFileSelect and cleared by
 * DeselectFileTransformationContainer, and each change is broadcast over the event manager. Each
 * Update branches on the number of fingers down: one finger rotates, two are sorted into a drag or
 * a pinch by the static TwoFingerState, and three move the object. Every applied transform
 * restarts a cooldown coroutine during which TapToSelect does nothing, so lifting fingers after a
 * gesture does not also select. Awake must run before any two-finger frame because it hands the
 * configuration to TwoFingerState.
 */
using System;
using System.Collections.Generic;
using Lean.Touch;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Utils;
using UnityEngine;
using UnityEngine.Events;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using static PelteRel.Rex.EventMessaging.EventManager;
using Object = UnityEngine.Object;

public class ObjectTransformationController : InstancedMonoBehaviour<ObjectTransformationController>
{
	/// <summary>
	/// The same ID is listened to for toggle clicks and used to broadcast the current scale mode as
	/// an int.
	/// </summary>
	private static readonly string toggleScaleModeEventID =
		ARScreenEvents.ButtonToggleScaleMode.GetEventID();

	private static readonly string selectContainerEventID =
		ARScreenEvents.OnSelectObjectContainer.GetEventID();

	[SerializeField] private Camera modelCamera;
	[SerializeField] private LeanSelect leanSelect;
	[SerializeField] private ObjectTransformationConfiguration objectTransformationConfig;

	private Coroutine deselectCooldownRoutine;
	/// <summary>
	/// True while the GestureCooldown coroutine is pending; TapToSelect returns early while it is
	/// set.
	/// </summary>
	private bool deselectCooldownActive;

	public FileTransformationContainer SelectedTransformationContainer { get; private set; }

	private bool isInPlacementMode;
	private LeanFinger tapFinger;
	/// <summary>
	/// Counts fingers currently down, only in AR modes; a tap is judged when it returns to zero.
	/// </summary>
	private int fingerDownCount;
	private bool cancelTap;

	/// <summary>
	/// Computed once when the field is initialised and never updated, e.g. 1080x1920 gives 0.5625.
	/// </summary>
	private readonly float aspectRatio = (float) Screen.width / Screen.height;

	private void Awake()
	{
		InitializeInstance();
		StartListening(toggleScaleModeEventID, OnToggleScaleModeClick);
		StartListening(ARScreenEvents.SnappingPlacementActive.GetEventID(),
			(bool placementActive) => { isInPlacementMode = placementActive; });
		StartListening(AppStatus.SidebarMenuIsEnabled.GetEventID(), (bool isMenuEnabled) =>
		{
			if(isMenuEnabled) {
				// Opening the sidebar menu deselects everything through LeanSelect.
				leanSelect.DeselectAll();
			}
		});
		LeanTouch.OnFingerDown += OnFingerDown;
		LeanTouch.OnFingerUp += OnFingerUp;

		// TwoFingerState is static, so this configuration is shared, and CheckForGesture reads its
		// thresholds.
		TwoFingerState.objectTransformationConfig = objectTransformationConfig;
	}

	private void Start()
	{
		// Clearing at startup sends a false selection event so listeners begin in the unselected
		// state.
		DeselectFileTransformationContainer();
	}

	public void SetSelectedFileTransformationContainer(FileTransformationContainer transformationContainer)
	{
		SelectedTransformationContainer = transformationContainer;

		// transformationContainer must not be null, since its ScaleMode is read here; the mode is
		// sent before the selection flag.
		TriggerEventInt(toggleScaleModeEventID,
			(int) SelectedTransformationContainer.ScaleMode);

		TriggerEvent(selectContainerEventID, true);
	}

	public void DeselectFileTransformationContainer()
	{
		SelectedTransformationContainer = null;

		TriggerEvent(selectContainerEventID, false);
	}

	public void OnToggleScaleModeClick()
	{
		if(SelectedTransformationContainer == null) return;

		FileTransformationContainer.ContainerScaleMode newScaleMode =
			SelectedTransformationContainer.ToggleScaleMode();
		TriggerEventInt(toggleScaleModeEventID,
			(int) newScaleMode);
	}

	#region Gestures

	private void Update()
	{
		if(SelectedTransformationContainer == null) return;

		List<LeanFinger> fingers = LeanTouch.GetFingers();

		// One-finger and three-finger frames reset TwoFingerState so the next two-finger touch is
		// classified again; two-finger frames keep the latched gesture.
		switch(fingers.Count) {
			case 1:
				HandleRotation();
				TwoFingerState.Reset();
				break;
			case 2:
				HandleTwoFingerGestures();
				break;
			case 3:
				// Without AR three fingers move the object in the ground plane; in AR they move it
				// vertically.
				if(ARChecker.ARMode == RexARSupportMode.NoARSupport) {
					HandleTranslation(LeanGesture.GetScaledDelta());
				}
				else {
					HandleTranslationVertical();
				}
				TwoFingerState.Reset();
				break;
			default:
				TwoFingerState.Reset();
				break;
		}
	}

	public void SaveFileTransformation()
	{
		if(SelectedTransformationContainer == null) {
			Toast.ShowError("Must Select a FileTransform to save");
			return;
		}

		SelectedTransformationContainer.SaveTransformToCloud();
	}

	/// <summary>
	/// Accumulates two-finger movement until one kind crosses its threshold, then latches that
	/// gesture until Reset.
	/// </summary>
	private static class TwoFingerState
	{
		public enum TwoFingerGesure {
			None,
			Drag,
			Pinch
		}

		public static TwoFingerGesure currentActiveGesture;
		public static float accumulatedDrag;
		public static float accumulatedPinch;
		public static ObjectTransformationConfiguration objectTransformationConfig = null;

		public static void Reset()
		{
			currentActiveGesture = TwoFingerGesure.None;
			accumulatedDrag = 0;
			accumulatedPinch = 0;
		}

		public static void CheckForGesture(float dragDelta, float pinchDelta)
		{
			accumulatedDrag += dragDelta;
			accumulatedPinch += pinchDelta;

			// Drag is checked first, so it wins if both cross in the same frame. Example:
			// translationThreshold 0.05 and 0.02 per frame crosses on the third frame (0.06).
			if(accumulatedDrag >= objectTransformationConfig.translationThreshold) {
				currentActiveGesture = TwoFingerGesure.Drag;
			}
			else if(accumulatedPinch >= objectTransformationConfig.scaleThreshold) {
				currentActiveGesture = TwoFingerGesure.Pinch;
			}
		}
	}

	private void HandleTwoFingerGestures()
	{
		Vector2 twoFingerDragDelta = LeanGesture.GetScaledDelta();
		// A ratio of 1 means the finger spread did not change, so the pinch delta is its distance
		// from 1, e.g. 0.98 gives 0.02.
		float pinchInput = LeanGesture.GetPinchRatio(0);

		// Measured in viewport units so the drag threshold does not depend on screen resolution.
		float twoFingerDragDeltaMag = Camera.main.ScreenToViewportPoint(LeanGesture.GetScaledDelta()).magnitude;
		float twoFingerPinchDelta = Mathf.Abs(1 - pinchInput);

		// Classification runs only while no gesture is latched; after that every frame applies the
		// latched gesture.
		if(TwoFingerState.currentActiveGesture == TwoFingerState.TwoFingerGesure.None) {
			TwoFingerState.CheckForGesture(twoFingerDragDeltaMag, twoFingerPinchDelta);
		}

		// The mapping is swapped relative to three fingers: without AR a two-finger drag moves
		// vertically with X free, in AR it moves in the ground plane.
		if(TwoFingerState.currentActiveGesture == TwoFingerState.TwoFingerGesure.Drag) {
			if(ARChecker.ARMode == RexARSupportMode.NoARSupport) {
				HandleTranslationVertical(false);
			}
			else {
				HandleTranslation(twoFingerDragDelta);
			}
		}
		else if(TwoFingerState.currentActiveGesture == TwoFingerState.TwoFingerGesure.Pinch) {
			HandleScale(pinchInput);
		}
	}

	private void HandleRotation()
	{
		Vector2 dragDelta = LeanGesture.GetScaledDelta();
		
		// Horizontal delta is stretched by the aspect ratio before any orientation handling.
		dragDelta.x *= aspectRatio;
		
		if(ARChecker.ARMode != RexARSupportMode.NoARSupport) {
			// In AR the delta is turned 90 degrees in landscape, e.g. LandscapeLeft maps (1, 0) to
			// (0, 1).
			switch(DeviceOrientationListener.CurrentDeviceOrientation) {

				case DeviceOrientation.Portrait:
					//leave as is
					break;
				case DeviceOrientation.LandscapeLeft:
					float temp = dragDelta.x;
					dragDelta.x = -1 * dragDelta.y;
					dragDelta.y = temp;
					break;
				case DeviceOrientation.LandscapeRight:
					temp = dragDelta.x;
					dragDelta.x = dragDelta.y;
					dragDelta.y = -1 * temp;
					break;
				default:
					break;
			}
		}

		// Negation and sensitivity are applied before the threshold test, so rotationThreshold
		// compares against the scaled value.
		dragDelta *= -1 * objectTransformationConfig.rotationSensitivity;

		// Drags below the threshold neither rotate nor restart the tap cooldown.
		if(dragDelta.magnitude < objectTransformationConfig.rotationThreshold) {
			return;
		}

		// Without AR both axes rotate freely around the camera position; in AR only the horizontal
		// component is used.
		if(ARChecker.ARMode == RexARSupportMode.NoARSupport) {
			SelectedTransformationContainer.RotateFree(modelCamera.transform.position,
				dragDelta.x, dragDelta.y);
		}
		else {
			SelectedTransformationContainer.Rotate(dragDelta.x);
		}

		ResetDeselectCooldown();
	}

	private void HandleTranslation(Vector2 screenDelta)
	{
		// Maps a screen delta onto the ground plane along the camera's heading, keeps only its
		// direction, sets its length from the viewport delta, then clamps it per frame.
		Vector2 viewportDelta = Camera.main.ScreenToViewportPoint(screenDelta);
		Vector3 normalVector = Vector3.forward;
		Vector3 endTranslation = Vector3.zero;

		DeviceOrientation orientation = DeviceOrientationListener.CurrentDeviceOrientation;
		if(ARChecker.ARMode == RexARSupportMode.NoARSupport) {
			// Without AR the portrait mapping is used whatever the device reports.
			orientation = DeviceOrientation.Portrait;
		}

		switch(orientation) {

			case DeviceOrientation.Portrait:
				// Cross of camera right and world up gives the camera's forward flattened onto the
				// ground; (1,0,0) x (0,1,0) = (0,0,1).
				normalVector = Vector3.Cross(modelCamera.transform.right, Vector3.up);
				endTranslation = new Vector3(viewportDelta.x / aspectRatio, 0, viewportDelta.y);
				break;
			case DeviceOrientation.LandscapeLeft:
				normalVector = Vector3.Cross(modelCamera.transform.up, Vector3.up);
				endTranslation = new Vector3(viewportDelta.y, 0, -1 * viewportDelta.x / aspectRatio);
				break;
			case DeviceOrientation.LandscapeRight:
				normalVector = Vector3.Cross(-1 * modelCamera.transform.up, Vector3.up);
				endTranslation = new Vector3(-1 * viewportDelta.y, 0, viewportDelta.x / aspectRatio);
				break;
			default:
				break;
		}

		// Rotating from world forward to the flattened camera forward turns screen directions into
		// world directions for this camera heading.
		Quaternion rot = Quaternion.FromToRotation(Vector3.forward, normalVector);
		Vector3 worldTranslation = (rot * endTranslation).normalized;
		// Whichever of y or z has the larger magnitude becomes the forward component, so the
		// result lies in the ground plane with y = 0.
		float yValue = Mathf.Abs(worldTranslation.y) > Mathf.Abs(worldTranslation.z)
			? worldTranslation.y
			: worldTranslation.z;
		Vector3 worldTranslationProj = new Vector3(worldTranslation.x, 0, yValue) *
		                               viewportDelta.magnitude;
		// the direction is normalized already, because it only uses x and z (if camera is flat)
		// so I am correcting it afterwards
		worldTranslationProj *= objectTransformationConfig.translationSensitivity;

		// prevent objects from flying away to far when framerate drops
		float maximalTranslation =
			objectTransformationConfig.maximalTranslationPerSecond * Time.deltaTime;
		// Example: maximalTranslationPerSecond 2 at deltaTime 0.02 allows 0.04, so a 0.1 step is
		// scaled down to 0.04.
		if(worldTranslationProj.magnitude > maximalTranslation) {
			worldTranslationProj *= maximalTranslation / worldTranslationProj.magnitude;
		}

		SelectedTransformationContainer.Translate(worldTranslationProj);

		ResetDeselectCooldown();
	}

	/// <summary>
	/// Same pipeline as HandleTranslation but without camera rotation, putting the swipe into world
	/// y; X moves only when lockAxisX is false.
	/// </summary>
	private void HandleTranslationVertical(bool lockAxisX = true)
	{
		Vector2 screenDelta = LeanGesture.GetScaledDelta();
		Vector2 viewportDelta = Camera.main.ScreenToViewportPoint(screenDelta);
		Vector3 endTranslation = Vector3.zero;
		
		DeviceOrientation orientation = DeviceOrientationListener.CurrentDeviceOrientation;
		if(ARChecker.ARMode == RexARSupportMode.NoARSupport) {
			orientation = DeviceOrientation.Portrait;
		}

		switch(orientation) {

			case DeviceOrientation.Portrait:
				endTranslation = new Vector3(viewportDelta.x / aspectRatio, 0, viewportDelta.y);
				break;
			case DeviceOrientation.LandscapeLeft:
				endTranslation = new Vector3(viewportDelta.y, 0, viewportDelta.x / aspectRatio);
				break;
			case DeviceOrientation.LandscapeRight:
				endTranslation = new Vector3(-1 * viewportDelta.y, 0, -1 * viewportDelta.x / aspectRatio);
				break;
			default:
				break;
		}

		// endTranslation.y is always 0, so the test below always picks the z component as the
		// vertical amount.
		Vector3 worldTranslation = endTranslation.normalized;
		float yValue = Mathf.Abs(worldTranslation.y) > Mathf.Abs(worldTranslation.z)
			? worldTranslation.y
			: worldTranslation.z;
		Vector3 worldTranslationProj =
			new Vector3(lockAxisX ? 0 : worldTranslation.x, yValue, 0) * viewportDelta.magnitude;
		// the direction is normalized already, because it only uses x and z (if camera is flat)
		// so I am correcting it afterwards
		worldTranslationProj *= objectTransformationConfig.translationSensitivity;

		// prevent objects from flying away to far when framerate drops
		float maximalTranslation =
			objectTransformationConfig.maximalTranslationPerSecond * Time.deltaTime;
		if(worldTranslationProj.magnitude > maximalTranslation) {
			worldTranslationProj *= maximalTranslation / worldTranslationProj.magnitude;
		}

		SelectedTransformationContainer.Translate(worldTranslationProj);

		ResetDeselectCooldown();
	}

	private void HandleScale(float pinchInput)
	{
		// Example: scaleSensitivity 1 and pinchInput 0.9 give a modifier of 1.1; a ratio of
		// exactly 1 gives 1.
		float scaleModifier =
			1 + objectTransformationConfig.scaleSensitivity * (1 - pinchInput);

		SelectedTransformationContainer.Scale(scaleModifier);
		
		ResetDeselectCooldown();
	}
	#endregion

	#region Selection
	
	private void OnFingerDown(LeanFinger finger)
	{
		// Without AR these callbacks do nothing, so taps are not detected here.
		if(ARChecker.ARMode == RexARSupportMode.NoARSupport) return;
		
		fingerDownCount++;

		if(fingerDownCount == 1) {
			tapFinger = finger;
		}

		// A second finger cancels the tap until every finger is lifted.
		if(fingerDownCount > 1) {
			cancelTap = true;
			tapFinger = null;
			return;
		}
	}

	private void OnFingerUp(LeanFinger finger)
	{
		if(ARChecker.ARMode == RexARSupportMode.NoARSupport) return;
		
		fingerDownCount--;

		if(fingerDownCount == 0) {
			// A tap needs a single finger released no more than 0.3 seconds after it went down.
			if(cancelTap == false && tapFinger.Age <= 0.3f) {
				TapToSelect(tapFinger);
			}

			// Cleared so the next touch sequence starts fresh.
			cancelTap = false;
			tapFinger = null;
		}
	}

	public void TapToSelect(LeanFinger finger)
	{
		// Taps are ignored during placement mode, during the post-gesture cooldown, or when the
		// finger began or ended over GUI.
		if(isInPlacementMode || deselectCooldownActive || finger.IsOverGui || finger.StartedOverGui) return;

		leanSelect.SelectScreenPosition(finger);
	}

	/// <summary>
	/// Blocks tap selection for the configured cooldown time after a transform gesture.
	/// </summary>
	private void ResetDeselectCooldown()
	{
		// Stopping the pending timer keeps one coroutine running, so the cooldown counts from the
		// last transform frame.
		if(deselectCooldownRoutine != null) StopCoroutine(deselectCooldownRoutine);

		deselectCooldownRoutine = StartCoroutine(GestureCooldown());
		deselectCooldownActive = true;
	}

	/// <summary>
	/// Resets the deselectCooldown bool once the cooldown time has passed.
	/// </summary>
	private System.Collections.IEnumerator GestureCooldown()
	{
		yield return new WaitForSeconds(objectTransformationConfig.deselectCooldownTime);
		deselectCooldownActive = false;
	}

	public void OnFileSelect(LeanFinger finger, FileTransformationContainer container)
	{
		Debug.Log("OnFileSelect");

		// Fingers that touched GUI do not change the selection.
		if(finger.StartedOverGui || finger.IsOverGui) {
			Debug.Log("Selected over Gui");
			return;
		}

		SetSelectedFileTransformationContainer(container);
	}

	#endregion
}
