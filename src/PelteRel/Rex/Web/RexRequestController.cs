/*
 * Queues, sends and tracks HTTP calls to the Rex web API inside Unity. HttpGetRequest,
 * HttpPostRequest and HttpPutRequest return a RexWebRequest handle at once, while the
 * UnityWebRequest itself is built by an action that Update runs on the main thread. Login requests
 * are sent immediately. All others wait in a queue that a coroutine drains only after
 * OnRefreshToken has delivered a first token, and only while the user is logged in and the token
 * is unexpired. Each request ends in OnDataFetched, which reaches OnRequestResponse to set the
 * response code, deserialize JSON or pass raw bytes, optionally cache, and invoke the caller's
 * result callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

namespace PelteRel.Rex.Web
{
    /// <summary>
    /// Handle given to callers before its UnityWebRequest exists; until Initialize runs, Cancel
    /// only sets IsCancelled, and the pending main-thread action then returns without sending or
    /// invoking any result callback.
    /// </summary>
    public class RexWebRequest
    {
        public delegate void OnDownloadProgress(float progress);

        public delegate void OnOnDataFetched();

        public delegate string OnRequestRefreshAuthHeader();

        public UnityWebRequest WebRequest { get; private set; }

        public bool IsLoginRequest { get; private set; }

        private OnRequestRefreshAuthHeader OnRequestRefresh { get; set; }

        public OnDownloadProgress OnProgressCallback { get; private set; }

        private OnOnDataFetched OnDataFetchedCallback { get; set; }

        public bool IsInitialized { get; private set; }

        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Cancel acts only while this is still NotFinishedYet, so once Cancel or OnRequestResponse
        /// writes another code, later Cancel calls do nothing.
        /// </summary>
        public RexApiResponseCode ResponseCode { get; set; } = RexApiResponseCode.NotFinishedYet;

        public float Timeout { get; set; }

        public bool IsTimeout
        {
            get
            {
                // Latched: once a timeout has been seen this stays true, even if the timer is
                // reset later.
                if (isTimeOut)
                    return true;

                // No timeout before the first ResetTimeoutTimer call (the field starts at -1), nor
                // when Timeout is zero or negative.
                if (timeOfLastTimeoutReset <= 0 || Timeout <= 0)
                    return false;

                // Example: Timeout 10, last reset at 100.0 s, checked at 110.5 s gives 10.5 > 10,
                // so true.
                isTimeOut = Time.realtimeSinceStartup - timeOfLastTimeoutReset > Timeout;
                return isTimeOut;
            }

            private set => isTimeOut = value;
        }
        private bool isTimeOut = false;

        // nested web request (they are not send by this web request, but they will be cancelled if this request is cancelled)
        private List<RexWebRequest> nestedWebRequests = new List<RexWebRequest>();

        private float timeOfLastTimeoutReset = -1f;

        public RexWebRequest() : this(RexApiResponseCode.NotFinishedYet)
        {
        }

        public RexWebRequest(RexApiResponseCode initialResponseCode)
        {
            ResponseCode = initialResponseCode;
        }

        /// <summary>
        /// Copies callbacks, the login flag and the timeout from the parameters; IsInitialized is
        /// set last, and RefreshAuthHeader and Cancel touch WebRequest only once it is true.
        /// </summary>
        public void Initialize<T>(UnityWebRequest webRequest, RexRequestParameters<T> requestParameters, OnOnDataFetched onDataFetched)
            where T : class
        {
            WebRequest = webRequest;
            OnRequestRefresh = requestParameters.OnRefreshAuthHeaderCallback;
            IsLoginRequest = requestParameters.IsLoginRequest;
            OnProgressCallback = requestParameters.OnProgressCallback;
            OnDataFetchedCallback = onDataFetched;
            Timeout = requestParameters.Timeout;

            IsInitialized = true;
        }

        public void RefreshAuthHeader()
        {
            if (!IsInitialized || IsCancelled)
                return;

            // A fresh header is requested at each send, so a token refreshed while the request
            // waited in the queue is used; a null or empty value leaves the current Authorization
            // header unchanged.
            var header = OnRequestRefresh?.Invoke();
            if (!string.IsNullOrEmpty(header))
            {
                WebRequest.SetRequestHeader("Authorization", header);
            }
        }

        public void Cancel()
        {
            if (ResponseCode != RexApiResponseCode.NotFinishedYet)
                return;

            // Set before aborting so that the send coroutines, which check IsCancelled after the
            // web request completes, do not report a second time.
            IsCancelled = true;

            if (IsInitialized)
            {
                WebRequest.Abort();
                // IsTimeout separates a timeout cancel issued by ProcessRequest from a caller's
                // cancel.
                ResponseCode = IsTimeout ? RexApiResponseCode.RequestTimedOut : RexApiResponseCode.UserCancelled;

                // cancel all nested subrequests
                foreach (var nestedWebRequest in nestedWebRequests)
                {
                    nestedWebRequest.Cancel();
                }

                // Reports at once; OnRequestResponse sees IsCancelled and passes a null result to
                // the result callback.
                OnDataFetched();
            }
        }

        public void ResetTimeoutTimer()
        {
            timeOfLastTimeoutReset = Time.realtimeSinceStartup;
        }

        public void OnDataFetched()
        {
            OnDataFetchedCallback?.Invoke();
        }

        /// <summary>
        /// Nested requests are cancelled only by a Cancel that runs while this request is
        /// initialized and unfinished; a Cancel before initialization leaves them running.
        /// </summary>
        public void AddNestedWebRequest(RexWebRequest request)
        {
            nestedWebRequests.Add(request);
        }
    }

    public class RexRequestController : MonoBehaviour
    {
        /// <summary>
        /// Polling interval for progress and timeout checks: 0.05 s allows at most 20 checks per
        /// second, so a timeout can be noticed up to this much late.
        /// </summary>
        private const float progressCheckDelaySeconds = 0.05f;

        public const string ProjectionPostfix = "{?projection}";

        private Queue<RexWebRequest> requestQueue;

        /// <summary>
        /// Actions are added here from any thread under mainThreadListLock; ExecuteMainThreadTasks
        /// moves them into mainThreadList and runs them.
        /// </summary>
        private List<Action> mainThreadListTemp = new List<Action>();
        private List<Action> mainThreadList = new List<Action>();

        private object actionListTemp;
        private object mainThreadListLock = new object();
        private object mainThreadListLockTmp = new object();

        /// <summary>
        /// Local time after which the token counts as expired; set by OnRefreshToken.
        /// </summary>
        private float currentTokenExpirationTime;
        /// <summary>
        /// Limits RefreshTokenLogin to one call per expiry instead of one per frame; cleared by
        /// OnRefreshToken.
        /// </summary>
        private bool waitingForTokenRefresh;

        /// <summary>
        /// Null until the first token arrives, which ensures only one queue routine is ever
        /// started.
        /// </summary>
        private Coroutine queueProcessingRoutine;

        /// <summary>
        /// Each action is wrapped in a coroutine, and StartCoroutine runs a coroutine up to its
        /// first yield straight away, so the whole action executes when ExecuteMainThreadTasks
        /// reaches it.
        /// </summary>
        private void StartOnMainThread(Action action)
        {
            lock (mainThreadListLock)
            {
                // Unity does not know .EndInvoke()
                mainThreadListTemp.Add(() => StartCoroutine(FromAction(action)));
            }
        }

        /// <summary>
        /// Run on main thread
        /// </summary>
        private void ExecuteMainThreadTasks()
        {
            // TryEnter skips this frame rather than blocking the main thread while another thread
            // is adding work; the pending actions run on a later Update.
            if (Monitor.TryEnter(mainThreadListLock))
            {
                try
                {
                    // Actions are moved out of the pending list before running, and Monitor is
                    // reentrant, so an action that calls StartOnMainThread on this thread adds to
                    // the cleared list and runs next frame.
                    mainThreadList.AddRange(mainThreadListTemp);
                    mainThreadListTemp.Clear();
                    foreach (var action in mainThreadList)
                    {
                        action();
                    }

                    mainThreadList.Clear();
                }
                finally
                {
                    Monitor.Exit(mainThreadListLock);
                }
            }
        }

        private IEnumerator FromAction(Action action)
        {
            // Execute action as coroutine
            action();
            yield return null;
        }

        #region Unity MonoBehaviour Functions

        private void Awake()
        {
            requestQueue = new Queue<RexWebRequest>();
        }

        private void Update()
        {
            ExecuteMainThreadTasks();
        }

        #endregion Unity MonoBehaviour Functions

        private RexWebApiV2 rexWebConnection;
        private JsonSerializerSettings serializerSettings;

        public void Initialize(RexWebApiV2 rexWebConnection)
        {
            // Must be called before any request is sent, since it supplies the login state, token
            // refresh, JSON settings and cache used below.
            this.rexWebConnection = rexWebConnection;

            // Add event to webConnection.ConnectionChecker
            this.rexWebConnection.ConnectionChecker.OnConnectionStatusChanged += OnConnectionStatusChanged;

            serializerSettings = rexWebConnection.JsonSettings;

            // never destroy the request controller (no need to re- initialize it)
            DontDestroyOnLoad(gameObject);
        }

        public void RemoveFromScene()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// False until the connection checker raises its first event; while false, ProcessRequest
        /// reports without sending and OnRequestResponse records NoConnection.
        /// </summary>
        private bool isConnected = false;

        private void OnConnectionStatusChanged(bool isConnected)
        {
            this.isConnected = isConnected;
        }

        private void SendRequest(RexWebRequest webRequest)
        {
            // Login requests skip the token gate and the queue, so they are also not subject to
            // the connection check or timeout in ProcessRequest.
            if (webRequest.IsLoginRequest)
            {
                // Login requests are not added to the queue (no need to wait for a token)
                webRequest.RefreshAuthHeader();
                StartCoroutine(ProcessLoginRequest(webRequest));
                return;
            }

            requestQueue.Enqueue(webRequest);
        }

        private IEnumerator ProcessLoginRequest(RexWebRequest request)
        {
            if (!request.IsLoginRequest)
            {
                Debug.LogError("ProcessLoginRequest() is only possible for login requests (you don't say).");
                yield break;
            }

            // Waits for the whole send; this path has no progress callback and no timeout polling.
            yield return request.WebRequest.SendWebRequest();
            if (!request.IsCancelled) request.OnDataFetched(); // Cancel has already reported
        }

        private IEnumerator RequestQueueProcessingRoutine()
        {
            // request loop
            while (true)
            {
                // no need to process requests, if there are none or if the user is not logged in
                if (requestQueue.Count == 0 || !rexWebConnection.IsLoggedIn)
                {
                    // try again next frame
                    yield return null;
                    continue;
                }

                // refresh the access token if the token is expired
                if (currentTokenExpirationTime <= Time.realtimeSinceStartup)
                {
                    if (!waitingForTokenRefresh)
                    {
                        Debug.Log("Token expired, requesting new one");
                        // Queued requests stay queued until OnRefreshToken sets a new expiry and
                        // clears waitingForTokenRefresh.
                        rexWebConnection.RefreshTokenLogin();
                        waitingForTokenRefresh = true;
                    }

                    // wait until the token is refreshed
                    yield return null;
                    continue;
                }

                // All pending requests are dequeued in one frame, each in its own coroutine, so
                // they run concurrently; the next loop pass finds the queue empty and yields.
                while (requestQueue.Count > 0)
                {
                    StartCoroutine(ProcessRequest(requestQueue.Dequeue()));
                }
            }
        }

        private IEnumerator ProcessRequest(RexWebRequest request)
        {
            if (request.IsCancelled) // Cancel has already reported
                yield break;

            // Requests are reported at once without sending; OnRequestResponse turns this into
            // NoConnection.
            if (!isConnected)
            {
                request.OnDataFetched();
                yield break;
            }

            request.RefreshAuthHeader();
            request.WebRequest.SendWebRequest();
            // The timer starts after the send begins, so Timeout counts from here and from each
            // later progress increase.
            request.ResetTimeoutTimer();

            var lastProgress = 0f;
            var currentProgress = 0f;

            while (!request.WebRequest.isDone)
            {
                // Pause around async operation to reduce cpu load
                yield return new WaitForSeconds(progressCheckDelaySeconds);

                currentProgress = request.WebRequest.downloadProgress;
                // Only a rise of downloadProgress above the last seen value resets the timer and
                // invokes the progress callback; 0.2 followed by 0.2 leaves the timer running.
                if (lastProgress < currentProgress)
                {
                    request.ResetTimeoutTimer(); // download/upload progress -> reset timeout
                    request.OnProgressCallback?.Invoke(currentProgress);
                    lastProgress = currentProgress;
                }

                if (request.IsTimeout)
                {
                    // Cancel aborts, records RequestTimedOut because IsTimeout is latched, and
                    // reports, so nothing more is reported here.
                    request.Cancel();
                    yield break;
                }
            }

            if (!request.IsCancelled) request.OnDataFetched(); // Cancel has already reported
        }

        public void OnRefreshToken(RexAccessTokenV2 token)
        {
            Debug.Log("Got token");
            // Expiry is moved earlier by RequestTimeout: ExpiresIn 3600 and RequestTimeout 30 at
            // time 100 give 3670, not 3700.
            currentTokenExpirationTime = Time.realtimeSinceStartup + token.ExpiresIn - rexWebConnection.RequestTimeout;
            waitingForTokenRefresh = false;

            if (queueProcessingRoutine == null)
            {
                Debug.Log("Got first token, starting routine to process requests");
                queueProcessingRoutine = StartCoroutine(RequestQueueProcessingRoutine());
            }
        }

        public RexWebRequest HttpGetRequest<T>(RexRequestParameters<T> parameters)
            where T : class
        {
            var webRequest = new RexWebRequest();

            StartOnMainThread(() =>
            {
                // request was cancelled -> do nothing
                if (webRequest.IsCancelled)
                    return;

                var request = UnityWebRequest.Get(parameters.Url.Replace(ProjectionPostfix, string.Empty));
                foreach (var field in parameters.HeaderFields)
                {
                    request.SetRequestHeader(field.Key, field.Value);
                }

                // The completion callback closes over this handle and its parameters, so every
                // report ends in OnRequestResponse.
                webRequest.Initialize(request, parameters, () => OnRequestResponse(webRequest, parameters));
                SendRequest(webRequest);
            });

            return webRequest;
        }

        public RexWebRequest HttpPostRequest<T>(RexRequestParameters<T> parameters)
            where T : class
        {
            var webRequest = new RexWebRequest();

            StartOnMainThread(() =>
            {
                // request was cancelled -> do nothing
                if (webRequest.IsCancelled)
                    return;

                var formBody = parameters.FormBody;

                // Thrown inside the main-thread action rather than to the caller, who already
                // holds the handle; Initialize is not reached, so no result callback follows.
                if (formBody == null)
                    throw new ArgumentException("Parameters have to specify a body for post request.");

                var request = UnityWebRequest.Post(parameters.Url.Replace(ProjectionPostfix, string.Empty), formBody);
                foreach (var field in parameters.HeaderFields)
                {
                    request.SetRequestHeader(field.Key, field.Value);
                }

                webRequest.Initialize(request, parameters, () => OnRequestResponse(webRequest, parameters));
                SendRequest(webRequest);
            });

            return webRequest;
        }

        public RexWebRequest HttpPutRequest<T>(RexRequestParameters<T> parameters)
            where T : class
        {
            var webRequest = new RexWebRequest();

            StartOnMainThread(() =>
            {
                // request was cancelled -> do nothing
                if (webRequest.IsCancelled)
                    return;

                var jsonString = parameters.DataBodyString;

                if (jsonString == null)
                    throw new ArgumentException("Parameters have to specify a body for put request.");

                var request = UnityWebRequest.Put(parameters.Url.Replace(ProjectionPostfix, string.Empty), jsonString);
                foreach (var field in parameters.HeaderFields)
                {
                    request.SetRequestHeader(field.Key, field.Value);
                }

                webRequest.Initialize(request, parameters, () => OnRequestResponse(webRequest, parameters));
                SendRequest(webRequest);
            });

            return webRequest;
        }

        private void OnRequestResponse<T>(RexWebRequest rexWebRequest, RexRequestParameters<T> parameters)
            where T : class
        {
            var onResult = parameters.OnResultCallback;
            var webRequest = rexWebRequest.WebRequest;

            // request was cancelled/timed out -> do nothing
            if (rexWebRequest.IsCancelled || rexWebRequest.IsTimeout)
            {
                // After a Cancel, ResponseCode already holds RequestTimedOut or UserCancelled.
                Debug.Log($"Request for {webRequest.url}returned {rexWebRequest.ResponseCode}");
                onResult?.Invoke(rexWebRequest, null);
                return;
            }

            // The HTTP status is read only while connected; any code other than OK ends with a
            // null result.
            var responseCode = isConnected ? Utils.GetResponseCode(webRequest) : RexApiResponseCode.NoConnection;
            rexWebRequest.ResponseCode = responseCode;

            // return if the request was not ok
            if (responseCode != RexApiResponseCode.OK)
            {
                Debug.Log($"Request for {webRequest.url}returned {responseCode}");
                onResult?.Invoke(rexWebRequest, null);
                return;
            }

            T result;
            // IsJson holds for every T except byte[]; successful JSON from non-login requests is
            // also cached under the request URL when caching is enabled.
            if (parameters.IsJson)
            {
                var json = webRequest.downloadHandler.text;
                result = JsonConvert.DeserializeObject<T>(json, serializerSettings);

                // Store successful responses
                if (!parameters.IsLoginRequest && rexWebConnection.JsonFileCachingEnabled)
                {
                    rexWebConnection.JsonFileCache.StoreFileText(webRequest.url, json);
                }
            }
            else
            {
                // convert the result to the wanted type (e.g. byte array)
                result = (T)(object)webRequest.downloadHandler.data;
            }

            onResult?.Invoke(rexWebRequest, result);
        }
    }
}
