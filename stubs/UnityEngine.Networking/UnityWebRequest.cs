// Stand-in for UnityEngine.Networking.UnityWebRequest (UnityWebRequestModule): real HTTP through HttpClient, and
// local files for file:// URLs and bare absolute paths, on a background task held as outside work
// (EngineLoop.BeginOutside/EndOutside); the answer is applied on the main thread, so isDone flips and `completed`
// fires during a frame. Every URL first goes through UrlMap (the GAME_URL_MAP setting).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>The GAME_URL_MAP setting: `prefix=replacement` pairs separated by `;`, the longest prefix wins.
    /// The game's own code that uses .NET clients (WebClient, MongoClient) applies the same mapping.</summary>
    public static class UrlMap
    {
        static readonly object gate = new object();
        static string parsedFrom;
        static List<(string prefix, string replacement)> pairs = new List<(string, string)>();

        public static string Apply(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            foreach (var (prefix, replacement) in Pairs())
                if (url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return replacement + url.Substring(prefix.Length);
            return url;
        }

        static List<(string, string)> Pairs()
        {
            var raw = Environment.GetEnvironmentVariable("GAME_URL_MAP") ?? "";
            lock (gate)
            {
                // The setting is read again on each Apply, so a change takes effect on the next
                // request, but it is parsed again only when its text differs from the last one
                // parsed.
                if (raw == parsedFrom) return pairs;
                pairs = raw.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Where(p => p.IndexOf('=') > 0)
                    .Select(p => (p.Substring(0, p.IndexOf('=')).Trim(), p.Substring(p.IndexOf('=') + 1).Trim()))
                    .OrderByDescending(p => p.Item1.Length).ToList();
                parsedFrom = raw;
                return pairs;
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false,
            AllowAutoRedirect = true,
            AutomaticDecompression = DecompressionMethods.All,
            ConnectTimeout = TimeSpan.FromSeconds(30),
        }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        UnityWebRequestAsyncOperation operation;
        CancellationTokenSource cancel;

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds before the request is given up (0 = no limit).</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Only 0 until the reply is applied and 1 after it, unlike Unity's UnityWebRequest, which
        /// reports fractional progress while the body downloads.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;

        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), null);
            var headers = formData.headers;
            var body = formData.data;
            if (body.Length > 0) request.uploadHandler = new UploadHandlerRaw(body) { contentType = headers["Content-Type"] };
            foreach (var h in headers) if (h.Key != "Content-Type") request.SetRequestHeader(h.Key, h.Value);
            return request;
        }

        public static string EscapeURL(string s) => s == null ? null : WebUtility.UrlEncode(s);

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders);

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            operation = new UnityWebRequestAsyncOperation(this);
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            if (EngineLoop.Context == null) EngineLoop.Init();
            var context = EngineLoop.Context;
            var job = new Job
            {
                target = UrlMap.Apply(url ?? ""),
                method = method ?? "GET",
                headers = new Dictionary<string, string>(requestHeaders, StringComparer.OrdinalIgnoreCase),
                body = uploadHandler?.data,
                contentType = uploadHandler?.contentType,
                token = cancel.Token,
            };
            EngineLoop.BeginOutside();
            Task.Run(async () =>
            {
                Reply reply;
                try { reply = LocalPath(job.target) is string path ? ReadFile(path, job.method) : await Fetch(job); }
                catch (Exception ex) { reply = Failure(ex, job.token); }
                context.Post(_ => Finish(reply), null);
                EngineLoop.EndOutside();
            });
            return operation;
        }

        /// <summary>Stops a request in flight: it ends at once as a connection error.</summary>
        public void Abort()
        {
            if (operation == null || isDone) return;
            cancel.Cancel();
            Finish(new Reply { result = Result.ConnectionError, error = "Request aborted" });
        }

        public void Dispose()
        {
            if (operation != null && !isDone) cancel.Cancel();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        void Finish(Reply reply)
        {
            if (isDone) return;
            responseCode = reply.code;
            responseHeaders = reply.headers;
            error = reply.error;
            result = reply.result;
            if (reply.body != null) downloadHandler?.Receive(reply.body);
            isDone = true;
            operation.Complete();
        }

        // ----- the background part: nothing below touches the engine -----
        sealed class Job
        {
            public string target, method, contentType;
            public Dictionary<string, string> headers;
            public byte[] body;
            public CancellationToken token;
        }

        sealed class Reply
        {
            public long code;
            public string error;
            public Result result;
            public byte[] body;
            public Dictionary<string, string> headers;
        }

        /// <summary>The local file a file:// URL or a bare absolute path names; null for other URLs.</summary>
        internal static string LocalPath(string target)
        {
            if (target.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                var p = target.Substring(5);
                if (p.StartsWith("//")) p = p.Substring(2);
                if (p.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase)) p = p.Substring(9);
                if (p.Length > 2 && p[0] == '/' && p[2] == ':') p = p.Substring(1);
                if (!File.Exists(p) && File.Exists(Uri.UnescapeDataString(p))) p = Uri.UnescapeDataString(p);
                return p;
            }
            return !target.Contains("://") && Path.IsPathRooted(target) ? target : null;
        }

        static Reply ReadFile(string path, string method)
        {
            if (!File.Exists(path)) return new Reply { result = Result.ConnectionError, error = "Cannot connect to destination host" };
            var body = method == "HEAD" ? null : File.ReadAllBytes(path);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Content-Length"] = new FileInfo(path).Length.ToString() };
            return new Reply { code = 200, result = Result.Success, body = body, headers = headers };
        }

        static async Task<Reply> Fetch(Job job)
        {
            using var message = new HttpRequestMessage(new HttpMethod(job.method), job.target);
            message.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/" + Application.unityVersion + " (UnityWebRequest/1.0)");
            string contentType = job.contentType;
            foreach (var h in job.headers)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) { contentType = h.Value; continue; }
                message.Headers.Remove(h.Key);
                message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (job.body != null) message.Content = new ByteArrayContent(job.body);
            if (contentType != null)
            {
                message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            using var response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead, job.token);
            var body = await response.Content.ReadAsByteArrayAsync(job.token);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
            int code = (int)response.StatusCode;
            var reply = new Reply { code = code, body = job.method == "HEAD" ? null : body, headers = headers, result = Result.Success };
            if (code >= 400)
            {
                reply.result = Result.ProtocolError;
                reply.error = $"HTTP/{response.Version.Major}.{response.Version.Minor} {code} {response.ReasonPhrase ?? response.StatusCode.ToString()}";
            }
            return reply;
        }

        static Reply Failure(Exception ex, CancellationToken token)
        {
            string message = ex switch
            {
                OperationCanceledException when token.IsCancellationRequested => "Request timeout",
                HttpRequestException h when h.HttpRequestError == HttpRequestError.NameResolutionError => "Cannot resolve destination host",
                HttpRequestException h when h.HttpRequestError == HttpRequestError.ConnectionError => "Cannot connect to destination host",
                HttpRequestException h => "Cannot connect to destination host: " + h.Message,
                IOException io => io.Message,
                UnauthorizedAccessException ua => ua.Message,
                _ => "Unknown Error: " + ex.Message,
            };
            return new Reply { result = Result.ConnectionError, error = message };
        }
    }
}
