// Stand-in for Unity's video module: a clip knows its file and length (an MP4's `mvhd` duration, a WebM's EBML
// Duration); the VideoPlayer keeps its clip or url, prepares it (a local file must exist; an http(s) URL, mapped by
// GAME_URL_MAP, must answer a HEAD request), plays, seeks and loops, its time advancing with the loop. Nothing is
// decoded or drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public string originalPath { get; }
        public double length { get; set; }
        public VideoClip(string path) { originalPath = path; name = Path.GetFileNameWithoutExtension(path); length = ReadDuration(path); }

        /// <summary>The duration in seconds of an MP4/MOV or WebM file (0 if it can't be read).</summary>
        internal static double ReadDuration(string path)
        {
            try
            {
                using var f = File.OpenRead(path);
                var head = new byte[(int)Math.Min(f.Length, 1 << 20)];
                f.ReadExactly(head);
                // Only the WebM magic is recognised and every other file is parsed as MP4/MOV, so
                // formats Unity can also import, such as AVI or MPEG, get length 0 here; a WebM
                // Duration lying past the first mebibyte read is missed too.
                return head.Length >= 4 && head[0] == 0x1A && head[1] == 0x45 && head[2] == 0xDF && head[3] == 0xA3 ? WebmDuration(head) : Mp4Duration(f, 0, f.Length, false);
            }
            catch (Exception) { return 0; }
        }

        static double Mp4Duration(Stream f, long start, long end, bool inMoov)
        {
            var b = new byte[20];
            for (long pos = start; pos + 8 <= end;)
            {
                f.Position = pos;
                f.ReadExactly(b, 0, 8);
                long size = BigEndian(b, 0, 4);
                string type = Encoding.ASCII.GetString(b, 4, 4);
                int header = 8;
                if (size == 1) { f.ReadExactly(b, 0, 8); size = BigEndian(b, 0, 8); header = 16; }
                else if (size == 0) size = end - pos;
                if (size < header) return 0;
                if (!inMoov && type == "moov") return Mp4Duration(f, pos + header, pos + size, true);
                if (inMoov && type == "mvhd")
                {
                    f.ReadExactly(b, 0, 1);
                    bool v1 = b[0] == 1;
                    f.Position += 3 + (v1 ? 16 : 8);
                    f.ReadExactly(b, 0, v1 ? 12 : 8);
                    long scale = BigEndian(b, 0, 4), duration = BigEndian(b, 4, v1 ? 8 : 4);
                    return scale > 0 ? (double)duration / scale : 0;
                }
                pos += size;
            }
            return 0;
        }

        static double WebmDuration(byte[] d)
        {
            double duration = -1;
            long scale = 1000000;
            for (int p = 0; p < d.Length;)
            {
                int idLength = VintLength(d[p]);
                if (idLength == 0 || idLength > 4 || p + idLength >= d.Length) break;
                long id = BigEndian(d, p, idLength);
                p += idLength;
                int sizeLength = VintLength(d[p]);
                if (sizeLength == 0 || p + sizeLength > d.Length) break;
                long size = d[p] & (0xFF >> sizeLength);
                for (int i = 1; i < sizeLength; i++) size = (size << 8) | d[p + i];
                p += sizeLength;
                if (id == 0x18538067 || id == 0x1549A966) continue;   // Segment, Info: read their children
                if (id == 0x1F43B675 || size == (1L << (7 * sizeLength)) - 1 || p + size > d.Length) break;   // Cluster or unknown size
                if (id == 0x2AD7B1) scale = BigEndian(d, p, (int)size);
                if (id == 0x4489) duration = size == 4 ? BitConverter.Int32BitsToSingle((int)BigEndian(d, p, 4)) : BitConverter.Int64BitsToDouble(BigEndian(d, p, 8));
                p += (int)size;
            }
            return duration < 0 ? 0 : duration * scale / 1e9;
        }

        static int VintLength(byte b) { for (int i = 0; i < 8; i++) if ((b & (0x80 >> i)) != 0) return i + 1; return 0; }
        static long BigEndian(byte[] b, int offset, int count) { long v = 0; for (int i = 0; i < count; i++) v = (v << 8) | b[offset + i]; return v; }
    }

    public enum VideoSource { VideoClip = 0, Url = 1 }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        static readonly List<VideoPlayer> busy = new List<VideoPlayer>();
        static VideoPlayer() { EngineLoop.OnFrame += Tick; }

        enum Preparation { None, Pending, Ready }
        VideoSource sourceValue;
        string urlValue;
        VideoClip clipValue;
        Preparation preparation;
        int generation, preparedAskedFrame, seekFrame = -1;
        bool resolved;
        string failure;
        double position, duration;

        public event EventHandler prepareCompleted;
        public new event EventHandler started;
        public event EventHandler loopPointReached;
        public event EventHandler seekCompleted;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get => sourceValue; set { if (sourceValue != value) { sourceValue = value; Unprepare(); } } }
        /// <summary>Setting a url (or a clip) also sets the source to it.</summary>
        public string url { get => urlValue; set { sourceValue = VideoSource.Url; if (urlValue != value) { urlValue = value; Unprepare(); } } }
        public VideoClip clip { get => clipValue; set { sourceValue = VideoSource.VideoClip; if (clipValue != value) { clipValue = value; Unprepare(); } } }
        public RenderTexture targetTexture { get; set; }
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool isPrepared => preparation == Preparation.Ready;
        public bool isPlaying { get; private set; }
        public double length => sourceValue == VideoSource.VideoClip ? (clipValue != null ? clipValue.length : 0) : isPrepared ? duration : 0;

        /// <summary>The playback position in seconds; setting it seeks (seekCompleted on the next frame).</summary>
        public double time
        {
            get => position;
            set
            {
                position = length > 0 ? Math.Clamp(value, 0, length) : Math.Max(0, value);
                if (preparation == Preparation.None) return;
                seekFrame = Time.frameCount;
                Track();
            }
        }

        public void Prepare()
        {
            if (preparation != Preparation.None) return;
            int token = ++generation;
            preparation = Preparation.Pending;
            preparedAskedFrame = Time.frameCount;
            resolved = false;
            Track();
            if (sourceValue == VideoSource.VideoClip)
            {
                if (clipValue == null) { preparation = Preparation.None; return; }
                bool exists = clipValue.originalPath != null && File.Exists(clipValue.originalPath);
                Resolve(token, exists ? null : "Cannot read file " + clipValue.originalPath, clipValue.length);
                return;
            }
            if (string.IsNullOrEmpty(urlValue)) { preparation = Preparation.None; return; }
            string target = UrlMap.Apply(urlValue);
            string local = UnityWebRequest.LocalPath(target);
            if (local != null) Resolve(token, File.Exists(local) ? null : "Cannot read file " + local, VideoClip.ReadDuration(local));
            else if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var head = UnityWebRequest.Head(urlValue);
                head.SendWebRequest().completed += _ =>
                {
                    // A remote URL always resolves with 0 seconds, so length stays 0 after
                    // preparation and playback never reaches a loop point or an end; Unity reports
                    // the stream's real length once prepared.
                    Resolve(token, head.result == UnityWebRequest.Result.Success ? null : "Can't play movie [" + urlValue + "]: " + head.error, 0);
                    head.Dispose();
                };
            }
            else Resolve(token, "Can't play movie [" + urlValue + "]", 0);
        }

        public void Play()
        {
            if (preparation == Preparation.None) Prepare();
            if (preparation == Preparation.None || isPlaying) return;
            isPlaying = true;
            Track();
            if (isPrepared) started?.Invoke(this);
        }

        public void Pause()
        {
            if (preparation == Preparation.None) Prepare();
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            position = 0;
            Unprepare();
        }

        void Unprepare()
        {
            generation++;
            preparation = Preparation.None;
            isPlaying = false;
            seekFrame = -1;
        }

        void Resolve(int token, string error, double seconds)
        {
            if (token != generation) return;
            resolved = true;
            failure = error;
            duration = seconds;
        }

        void Track() { if (!busy.Contains(this)) busy.Add(this); }

        static void Tick()
        {
            foreach (var p in busy.ToArray())
            {
                if (p.destroyed) { busy.Remove(p); continue; }
                try { p.Advance(); }
                catch (Exception ex) { EngineLoop.Exceptions.Add(ex); Debug.LogException(ex); }
                if (p.preparation != Preparation.Pending && !p.isPlaying && p.seekFrame < 0) busy.Remove(p);
            }
        }

        void Advance()
        {
            if (preparation == Preparation.Pending && resolved && Time.frameCount > preparedAskedFrame)
            {
                if (failure != null)
                {
                    preparation = Preparation.None;
                    isPlaying = false;
                    errorReceived?.Invoke(this, failure);
                    return;
                }
                preparation = Preparation.Ready;
                if (length > 0) position = Math.Min(position, length);
                prepareCompleted?.Invoke(this);
                if (isPlaying) started?.Invoke(this);
                return;
            }
            if (seekFrame >= 0 && isPrepared && Time.frameCount > seekFrame)
            {
                seekFrame = -1;
                seekCompleted?.Invoke(this);
            }
            if (!isPlaying || !isPrepared || !isActiveAndEnabled) return;
            position += Time.deltaTime * playbackSpeed;
            double end = length;
            if (end > 0 && position >= end)
            {
                if (isLooping) position %= end;
                else { position = end; isPlaying = false; }
                loopPointReached?.Invoke(this);
            }
        }
    }
}
