// Stand-in for the game's web servers: one loopback HTTP server whose first path segment names the host
// (portal, songs-api, auth, files), serving the songs API, the sign-in API, song files and profile pictures.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

namespace Servers
{
    public class GameHttpServer : IDisposable
    {
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly HttpListener _listener = new HttpListener();
        private readonly int _requestedPort;

        public GameHttpServer(string dataPath, DocumentCollection users, int port = 0)
        {
            DataPath = Path.GetFullPath(dataPath);
            _requestedPort = port;
            Auth = new AuthService(users);
            Songs = new SongsApi(DataPath, Auth);
        }

        public string DataPath { get; }
        public AuthService Auth { get; }
        public SongsApi Songs { get; }

        /// <summary>The port listened on (a free one when constructed with 0), known after Start.</summary>
        public int Port { get; private set; }

        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>The GAME_URL_MAP value that points the game's hosts at this server.</summary>
        public string UrlMap =>
            $"https://songs-api.example={BaseUrl}/songs-api;https://auth.example={BaseUrl}/auth;" +
            $"https://files.example={BaseUrl}/files;https://dance-portal.example={BaseUrl}/portal";

        private string FilesRoot => Path.Combine(DataPath, "files");

        public GameHttpServer Start()
        {
            for (int attempt = 0; ; attempt++)
            {
                Port = _requestedPort != 0 ? _requestedPort : FreePort();
                _listener.Prefixes.Clear();
                _listener.Prefixes.Add(BaseUrl + "/");
                try
                {
                    _listener.Start();
                    break;
                }
                catch (HttpListenerException) when (_requestedPort == 0 && attempt < 5) { }
            }
            _ = AcceptLoopAsync();
            return this;
        }

        public void Dispose() => _listener.Close();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task AcceptLoopAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                _ = Task.Run(() => HandleAsync(context));
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                int slash = path.IndexOf('/');
                string host = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? "" : path.Substring(slash + 1);
                switch (host)
                {
                    case "portal":
                        await WriteAsync(response, 200, "text/plain", Encoding.UTF8.GetBytes("ok"));
                        break;
                    case "songs-api" when rest == "songs.php":
                        var request = context.Request;
                        string body = await ReadTextAsync(request);
                        await WriteJsonAsync(response, 200, Songs.Handle(request.QueryString, request.HttpMethod, body, Bearer(request)));
                        break;
                    case "auth" when rest == "login.php":
                        await HandleAuthAsync(context);
                        break;
                    case "files" when rest == "profiles/image_uploader.php":
                        await UploadPictureAsync(context);
                        break;
                    case "files" when rest == "profiles/image_eraser.php":
                        await ErasePictureAsync(context);
                        break;
                    case "files":
                        await ServeFileAsync(context, rest);
                        break;
                    default:
                        await WriteAsync(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                        break;
                }
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // the client went away
            }
            finally
            {
                try { response.Close(); } catch (ObjectDisposedException) { }
            }
        }

        // ── Sign-in ─────────────────────────────────────────────────────────────

        private async Task HandleAuthAsync(HttpListenerContext context)
        {
            var request = context.Request;
            string action = request.QueryString["action"];
            if (action == "challenge")
            {
                await WriteJsonAsync(context.Response, 200, Auth.Challenge());
                return;
            }
            if (action != "login" && action != "refresh" && action != "validate")
            {
                await WriteJsonAsync(context.Response, 400, new { error = "Unknown action" });
                return;
            }
            if (request.HttpMethod != "POST")
            {
                await WriteJsonAsync(context.Response, 405, new { error = "POST required" });
                return;
            }
            JsonElement json;
            try { json = JsonDocument.Parse(await ReadTextAsync(request)).RootElement; }
            catch (JsonException)
            {
                await WriteJsonAsync(context.Response, 400, new { error = "Invalid JSON body" });
                return;
            }
            string Field(string name) =>
                json.ValueKind == JsonValueKind.Object && json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
            object result = action switch
            {
                "login" => Auth.Login(Field("username"), Field("password"), Field("challenge_id"),
                    json.ValueKind == JsonValueKind.Object && json.TryGetProperty("secret", out var s) && s.TryGetInt32(out int secret) ? secret : -1),
                "refresh" => Auth.Refresh(Field("refresh_token")),
                _ => Auth.Validate(Bearer(request) ?? Field("session_token")),
            };
            await WriteJsonAsync(context.Response, 200, result);
        }

        private static string Bearer(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            return header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        private static bool HasBasicAuth(HttpListenerRequest request) =>
            request.Headers["Authorization"]?.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase) == true;

        // ── Files ───────────────────────────────────────────────────────────────

        private async Task ServeFileAsync(HttpListenerContext context, string relative)
        {
            var response = context.Response;
            if (context.Request.HttpMethod != "GET" && context.Request.HttpMethod != "HEAD")
            {
                await WriteAsync(response, 405, "text/plain", Encoding.UTF8.GetBytes("Method not allowed"));
                return;
            }
            bool protectedSongFile = relative.StartsWith("files/songs/") && (relative.EndsWith(".bundle") || relative.EndsWith("_musicpreview.ogg"));
            if (protectedSongFile && !HasBasicAuth(context.Request))
            {
                await WriteAsync(response, 401, "text/plain", Encoding.UTF8.GetBytes("Unauthorized"));
                return;
            }
            string full = Path.GetFullPath(Path.Combine(FilesRoot, relative));
            if (!full.StartsWith(FilesRoot + Path.DirectorySeparatorChar) || !File.Exists(full))
            {
                await WriteAsync(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
                return;
            }
            using var file = File.OpenRead(full);
            response.StatusCode = 200;
            response.ContentType = ContentType(full);
            response.ContentLength64 = file.Length;
            if (context.Request.HttpMethod == "GET") await file.CopyToAsync(response.OutputStream);
        }

        private static string ContentType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".json" => "application/json",
            ".txt" => "text/plain",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".webp" => "image/webp",
            ".ogg" => "audio/ogg",
            ".mp3" => "audio/mpeg",
            ".wav" => "audio/wav",
            ".webm" => "video/webm",
            ".mp4" => "video/mp4",
            ".zip" => "application/zip",
            _ => "application/octet-stream",
        };

        // ── Profile pictures ────────────────────────────────────────────────────

        private string PicturesFolder => Path.Combine(FilesRoot, "profiles", "uploaded_images");

        private async Task UploadPictureAsync(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod != "POST" || !HasBasicAuth(request))
            {
                await WriteJsonAsync(context.Response, request.HttpMethod != "POST" ? 405 : 401, new { success = false, message = "Not allowed" });
                return;
            }
            var image = ReadForm(request, await ReadBytesAsync(request)).FirstOrDefault(p => p.name == "image" && p.fileName != null);
            string fileName = Path.GetFileName(image.fileName ?? "");
            string extension = Path.GetExtension(fileName).ToLowerInvariant();
            if (image.data == null || image.data.Length == 0 || (extension != ".png" && extension != ".jpg" && extension != ".jpeg"))
            {
                await WriteJsonAsync(context.Response, 400, new { success = false, message = "Expected a png or jpg file in the field 'image'" });
                return;
            }
            Directory.CreateDirectory(PicturesFolder);
            await File.WriteAllBytesAsync(Path.Combine(PicturesFolder, fileName), image.data);
            await WriteJsonAsync(context.Response, 200, new { success = true, message = "Image uploaded", file = fileName });
        }

        private async Task ErasePictureAsync(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod != "POST" || !HasBasicAuth(request))
            {
                await WriteJsonAsync(context.Response, request.HttpMethod != "POST" ? 405 : 401, new { success = false, message = "Not allowed" });
                return;
            }
            var field = ReadForm(request, await ReadBytesAsync(request)).FirstOrDefault(p => p.name == "fileName");
            string fileName = Path.GetFileName(field.data == null ? "" : Encoding.UTF8.GetString(field.data));
            string full = Path.Combine(PicturesFolder, fileName);
            if (fileName.Length == 0 || !File.Exists(full))
            {
                await WriteJsonAsync(context.Response, 404, new { success = false, message = "File not found" });
                return;
            }
            File.Delete(full);
            await WriteJsonAsync(context.Response, 200, new { success = true, message = "Image deleted", file = fileName });
        }

        /// <summary>The fields of a multipart/form-data or application/x-www-form-urlencoded body.</summary>
        private static List<(string name, string fileName, byte[] data)> ReadForm(HttpListenerRequest request, byte[] body)
        {
            var fields = new List<(string, string, byte[])>();
            string contentType = request.ContentType ?? "";
            var boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?");
            if (!contentType.StartsWith("multipart/form-data") || !boundary.Success)
            {
                var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
                foreach (string key in form.AllKeys.Where(k => k != null))
                    fields.Add((key, null, Encoding.UTF8.GetBytes(form[key])));
                return fields;
            }
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary.Groups[1].Value);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int pos = body.AsSpan().IndexOf(delimiter);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length + 2; // the delimiter and its CRLF ("--" after the last one)
                if (start > body.Length || body[start - 2] == '-') break;
                int next = body.AsSpan(start).IndexOf(delimiter);
                int headersLength = body.AsSpan(start).IndexOf(headerEnd);
                if (next < 0 || headersLength < 0 || headersLength > next) break;
                string headers = Encoding.UTF8.GetString(body, start, headersLength);
                int dataStart = start + headersLength + 4, dataEnd = start + next - 2; // CRLF before the delimiter
                var name = Regex.Match(headers, "\\bname=\"([^\"]*)\"");
                var fileName = Regex.Match(headers, "\\bfilename=\"([^\"]*)\"");
                fields.Add((name.Groups[1].Value, fileName.Success ? fileName.Groups[1].Value : null, body[dataStart..Math.Max(dataStart, dataEnd)]));
                pos = start + next;
            }
            return fields;
        }

        // ── Plumbing ────────────────────────────────────────────────────────────

        private static async Task<byte[]> ReadBytesAsync(HttpListenerRequest request)
        {
            var buffer = new MemoryStream();
            await request.InputStream.CopyToAsync(buffer);
            return buffer.ToArray();
        }

        private static async Task<string> ReadTextAsync(HttpListenerRequest request) =>
            Encoding.UTF8.GetString(await ReadBytesAsync(request));

        private static Task WriteJsonAsync(HttpListenerResponse response, int status, object value) =>
            WriteAsync(response, status, "application/json", JsonSerializer.SerializeToUtf8Bytes(value, Json));

        private static async Task WriteAsync(HttpListenerResponse response, int status, string contentType, byte[] data)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            await response.OutputStream.WriteAsync(data);
        }
    }
}
