/*
 * On a first launch, shown by a missing PlayerPrefs key, opens a welcome overlay once all scenes
 * are loaded and raises FirstUserOverlayActive with true. Both buttons write the key and close the
 * overlay, so later launches never show it.
 */
using UnityEngine;

using PelteRel.Rex;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;


[RequireComponent(typeof(CanvasController))]
public class OpenedFirstTimeCanvas : MonoBehaviour
	{
		#region Fields And Properties
		private CanvasController canvasController;
		#endregion

		
		#region Unity Callbacks

		private void Awake()
		{
			canvasController = GetComponent<CanvasController>();
			// Read once in Awake and captured by the lambda, so a key written later in this
			// session does not cancel a show that is still pending.
			bool showOverlay = !PlayerPrefs.HasKey("REXVIEW_NOT_OPENED_FIRST_TIME");
			// Hidden until all scenes are loaded; the overlay is shown, if at all, only inside the
			// listener.
			canvasController.SetCanvasEnabled(false);
			
			EventManager.StartListening(AppStatus.AllScenesLoaded.GetEventID(), () => {
				if (showOverlay)
				{
					canvasController.SetCanvasEnabled(true);
					EventManager.TriggerEvent(AppStatus.FirstUserOverlayActive.GetEventID(), true);
				}
			});
		}
#endregion


		#region Public Functions
		public void OnLoadDemoModel()
		{
			DisableAndSavePlayerPref();
			// Loads the first demo link, then switches QR scanning off. OnScanRexTag leaves the
			// scanning state as it is.
			RexReferenceLoader.Instance.LoadReferenceStructure(AppConfiguration.DemoModelLinks[0], false, false);
			EventManager.TriggerEvent(AppStatus.FirstUserOverlayActive.GetEventID(), false);
			EventManager.TriggerEvent(QRScanningEvents.QRScanningSetActive.GetEventID(), false);
		}

		public void OnScanRexTag()
		{
			DisableAndSavePlayerPref();
			EventManager.TriggerEvent(AppStatus.FirstUserOverlayActive.GetEventID(), false);
		}
		#endregion

		
		#region Private Functions

		private void DisableAndSavePlayerPref()
		{
			// Only whether the key exists is checked, so the stored value does not matter.
			PlayerPrefs.SetInt("REXVIEW_NOT_OPENED_FIRST_TIME", 1);
			canvasController.SetCanvasEnabled(false);
		}
		#endregion
	}
