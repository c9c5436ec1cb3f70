// Stands in for UnityEngine.Networking.UnityWebRequest: real HTTP with HttpClient in the background, polled by the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal volatile byte[] bytes;

        public byte[] data => bytes;

        public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest webRequest;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public override bool isDone => webRequest.isDone;

        public override float progress => webRequest.downloadProgress;
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        private readonly string method;
        private readonly HttpContent content;
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private volatile float progressValue;
        private long code;

        public string url { get; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone => done;
        public float downloadProgress => progressValue;
        public long responseCode => Interlocked.Read(ref code);
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }

        private UnityWebRequest(string url, string method, HttpContent content)
        {
            this.url = url;
            this.method = method;
            this.content = content;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", null);

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, "POST", new FormUrlEncodedContent(formData.fields));

        public static UnityWebRequest Put(string uri, string bodyData) =>
            new UnityWebRequest(uri, "PUT", new ByteArrayContent(Encoding.UTF8.GetBytes(bodyData)));

        public void SetRequestHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// Nothing here stops a second send of the same request, whereas Unity throws
        /// InvalidOperationException when a request that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            HttpRequestMessage message;
            try
            {
                var uri = new Uri(url);
                var target = Redirect(uri);
                message = new HttpRequestMessage(new HttpMethod(method), target) { Content = content };
                // Like a hosts-file entry: the server still sees the name the app asked for.
                if (target != uri) message.Headers.Host = uri.Authority;
                foreach (var header in headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && content != null)
                    {
                        content.Headers.Remove(header.Key);
                        content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }
            catch (Exception e)
            {
                Finish(0, null, e.Message, true);
                return new UnityWebRequestAsyncOperation(this);
            }

            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            Task.Run(() => Run(message));
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Abort()
        {
            if (done) return;
            cancel.Cancel();
            Finish(0, null, "Request aborted", true);
        }

        public void Dispose() => Abort();

        private async Task Run(HttpRequestMessage message)
        {
            try
            {
                using (var response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                {
                    long length = response.Content.Headers.ContentLength ?? -1;
                    var buffer = new MemoryStream();
                    var chunk = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                    {
                        buffer.Write(chunk, 0, read);
                        if (length > 0) progressValue = Math.Min(1f, (float)buffer.Length / length);
                    }

                    int status = (int)response.StatusCode;
                    Finish(status, buffer.ToArray(), status >= 400 ? "HTTP/1.1 " + status + " " + response.ReasonPhrase : null, false);
                }
            }
            catch (OperationCanceledException)
            {
                Finish(0, null, done ? error : "Request timeout", true);
            }
            catch (Exception e)
            {
                // Failures other than cancellation report the exception's own message rather than
                // Unity's error strings.
                Finish(0, null, e.GetBaseException().Message, true);
            }
        }

        private void Finish(long status, byte[] body, string errorText, bool networkError)
        {
            lock (cancel)
            {
                if (done) return;
                Interlocked.Exchange(ref code, status);
                downloadHandler.bytes = body;
                error = errorText;
                isNetworkError = networkError;
                if (body != null) progressValue = 1f;
                done = true;
            }
        }

        /// <summary>
        /// UNITY_HOST_OVERRIDES=host=http://127.0.0.1:PORT[,...] sends that host's requests to the
        /// given address, path and query kept.
        /// </summary>
        private static Uri Redirect(Uri uri)
        {
            var overrides = Environment.GetEnvironmentVariable("UNITY_HOST_OVERRIDES");
            if (string.IsNullOrEmpty(overrides)) return uri;
            foreach (var entry in overrides.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0 || !string.Equals(entry.Substring(0, eq), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                var target = new Uri(entry.Substring(eq + 1));
                return new Uri(target.GetLeftPart(UriPartial.Authority) + target.AbsolutePath.TrimEnd('/') + uri.PathAndQuery);
            }
            return uri;
        }
    }
}
