// Stand-in for the download and upload handlers of UnityWebRequest (UnityWebRequestModule, ...TextureModule,
// ...AudioModule): they keep the bytes received; textures are decoded with Texture2D.LoadImage and audio clips
// read with AudioClip.FromBytes, on the main thread when the game asks for them.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] received;
        public bool isDone { get; private set; }
        public byte[] data => received;
        public string text
        {
            get
            {
                if (received == null) return "";
                int skip = received.Length >= 3 && received[0] == 0xEF && received[1] == 0xBB && received[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(received, skip, received.Length - skip);
            }
        }
        internal virtual void Receive(byte[] bytes) { received = bytes; isDone = true; }
        public virtual void Dispose() { }

        /// <summary>The handler of a finished request, as Unity's GetContent checks it.</summary>
        internal static T Checked<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null) throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.result == UnityWebRequest.Result.ConnectionError) throw new InvalidOperationException(www.error);
            return (T)www.downloadHandler;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => Checked<DownloadHandlerBuffer>(www).text;
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D decoded;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored here, unlike Unity, where false gives a texture whose
        /// pixels cannot be read from script.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture
        {
            get
            {
                if (decoded == null && data != null)
                {
                    decoded = new Texture2D(2, 2);
                    decoded.LoadImage(data);
                }
                return decoded;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => Checked<DownloadHandlerTexture>(www).texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string url;
        AudioClip clip;
        /// <summary>
        /// The audioType argument is ignored: the clip is decoded by AudioClip.FromBytes from the
        /// bytes and a name taken from the URL, while Unity uses audioType to choose the decoder.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { this.url = url; }
        public AudioClip audioClip
        {
            get
            {
                if (clip == null && data != null)
                {
                    string local = UnityWebRequest.LocalPath(UrlMap.Apply(url ?? ""));
                    clip = AudioClip.FromBytes(data, Path.GetFileNameWithoutExtension(local ?? (url ?? "").Split('?')[0]), local);
                }
                return clip;
            }
        }
        public static AudioClip GetContent(UnityWebRequest www) => Checked<DownloadHandlerAudioClip>(www).audioClip;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; contentType = "application/octet-stream"; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
        /// <summary>
        /// nonReadable is dropped here, whereas in Unity true makes the texture's pixels unreadable
        /// from script.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType), null);
    }
}
