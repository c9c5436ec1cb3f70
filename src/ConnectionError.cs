/*
 * Turns the attached Image on whenever the connection checker reports no connection, and off when
 * the connection returns. Start applies the current state at once. The subscription to status
 * changes is added only when the AllScenesLoaded event fires. OnDestroy removes that subscription
 * again.
 */
using PelteRel.Rex;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using PelteRel.Rex.Localization;
using PelteRel.Rex.Web;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Image))]
public class ConnectionError : MonoBehaviour
    {
        #region Fields And Properties
        
        [SerializeField] 
        private CanvasController overlay = null;
        
        private Image disconnectedIndicator;
        private bool firstTime;
        private bool previouslyConnected = true;
        /// <summary>
        /// Looked up on every access, so each use reads the checker that the API holds at that
        /// moment.
        /// </summary>
        private static RexConnectionChecker ConnectionChecker => WebApiConnection.RexApi.ConnectionChecker;
        #endregion
        
        
        #region Unity Callbacks

        private void Awake()
        {
            disconnectedIndicator = GetComponent<Image>();
        }
        
        private void Start()
        {
            // The subscription waits for AllScenesLoaded, while the next lines set the indicator
            // right away from the current status.
            EventManager.StartListening(AppStatus.AllScenesLoaded.GetEventID(), () => 
                ConnectionChecker.OnConnectionStatusChanged += OnConnectionStatusChanged);
            
            // Makes the first toast decision stay silent if the app is already connected.
            firstTime = true;
            OnConnectionStatusChanged(ConnectionChecker.IsConnected);
        }

        private void OnDestroy()
        {
            ConnectionChecker.OnConnectionStatusChanged -= OnConnectionStatusChanged;
        }
        #endregion


        #region Callbacks

        private void OnConnectionStatusChanged(bool isConnected)
        {
            disconnectedIndicator.enabled = !isConnected;
            // Kept so the toast logic can tell a reconnect from an ongoing connected state.
            previouslyConnected = isConnected;
        }
        #endregion
        
        #region Private Functions

        /// <summary>
        /// First call while connected shows nothing. A NotInitialized status shows nothing. A
        /// connected status after a disconnected one shows the reconnected message. Every other
        /// case shows the connection-lost error.
        /// </summary>
        private void ShowConnectionStatusToast(RexConnectionChecker.Status status)
        {
            if (firstTime)
            {
                firstTime = false;
                
                if (ConnectionChecker.IsConnected)
                {
                    return;
                }
            }

            if (status == RexConnectionChecker.Status.NotInitialized)
            {
                return;
            }
        
            if (ConnectionChecker.IsConnected && !previouslyConnected)
            {
                Toast.ShowMessage(Localization.Instance.CurrentLocalization.ToastMessage.InternetReconnected);
            }
            else
            {
                Toast.ShowError(Localization.Instance.CurrentLocalization.ToastErrors.InternetConnectionLost);
            }
        }
        #endregion
    }
