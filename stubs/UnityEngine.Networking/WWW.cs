// Stand-in for UnityEngine.WWWForm and the obsolete UnityEngine.WWW (UnityWebRequestWWWModule): a form builds a
// real application/x-www-form-urlencoded or multipart/form-data body; WWW is a GET through UnityWebRequest that a
// coroutine can yield on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mimeType)> fields = new List<(string, byte[], string, string)>();
        readonly string boundary = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 8);
        bool multipart;

        public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded",
        };

        public byte[] data
        {
            get
            {
                if (!multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.data)))));
                using var body = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    Write("--" + boundary + "\r\n");
                    if (f.fileName == null) Write($"Content-Type: text/plain; charset=\"utf-8\"\r\nContent-disposition: form-data; name=\"{f.name}\"\r\n\r\n");
                    else Write($"Content-Type: {f.mimeType}\r\nContent-disposition: form-data; name=\"{f.name}\"; filename=\"{f.fileName}\"\r\n\r\n");
                    body.Write(f.data, 0, f.data.Length);
                    Write("\r\n");
                }
                Write("--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest request;
        public string url { get; }
        public WWW(string url)
        {
            this.url = url;
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }
        public bool isDone => request.isDone;
        public float progress => request.downloadProgress;
        public string error => !request.isDone || request.result == UnityWebRequest.Result.Success ? null : request.error;
        public byte[] bytes => request.isDone ? request.downloadHandler.data ?? Array.Empty<byte>() : Array.Empty<byte>();
        public string text => request.isDone ? request.downloadHandler.text : "";
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        /// <summary>Replaces the texture's contents with the downloaded PNG/JPEG (an 8x8 error image if it is not one).</summary>
        public void LoadImageIntoTexture(Texture2D texture) => texture.LoadImage(bytes);
        public override bool keepWaiting => !request.isDone;
        public void Dispose() => request.Dispose();
    }
}
