using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelteRel.Rex.Web
{
    /// <summary>
    /// Parameters that include all information that is relevant to a web request.
    /// </summary>
    /// <typeparam name="T">The expected result of the request</typeparam>
    public class RexRequestParameters<T> where T : class
    {
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// URL of the request
        /// </value>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        /// <value>
        /// Maximum duration of the request (no progress for this duration in seconds once started)
        /// </value>
        public float Timeout { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this request is for login purpose.
        /// </summary>
        /// <value>
        /// <c>true</c> if this request is login request; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoginRequest { get; set; }

        /// <summary>
        /// Gets or sets the list that holds all header fields for this request
        /// </summary>
        /// <value>
        /// List of all header fields for this request.
        /// </value>
        public List<KeyValuePair<string, string>> HeaderFields { get; set; }

        /// <summary>
        /// Gets or sets the form body.
        /// (specify weather this is a post request)
        /// </summary>
        /// <value>
        /// The form body.
        /// </value>
        public WWWForm FormBody { get; set; }

        /// <summary>
        /// Gets or sets the data body.
        /// (specify weather this is a put request)
        /// </summary>
        /// <value>
        /// The data body.
        /// </value>
        public string DataBodyString { get; set; }

        /// <summary>
        /// Gets a value indicating whether this response is a json response.
        /// </summary>
        /// <value>
        /// <c>true</c> if the response is a json string; otherwise, <c>false</c>.
        /// </value>
        public bool IsJson => typeof(T) != typeof(byte[]);

        /// <summary>
        /// Gets or sets the callback that is invoked when the request is finished.
        /// </summary>
        public RexRequestResult<T> OnResultCallback { get; set; }

        /// <summary>
        /// Gets or sets the callback that is used to inform the client about request progress
        /// </summary>
        public RexWebRequest.OnDownloadProgress OnProgressCallback { get; set; }

        /// <summary>
        /// Gets or sets the callback that is used to refresh the access token (if necessary)
        /// </summary>
        public RexWebRequest.OnRequestRefreshAuthHeader OnRefreshAuthHeaderCallback { get; set; }
    }
}
