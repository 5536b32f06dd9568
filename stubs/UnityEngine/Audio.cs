// Stand-in for Unity's audio module: clips know their file and length (Ogg Vorbis read by NVorbis, WAV by its
// header), sources keep their clip, play state and time, which advances with the player loop. Nothing is heard.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MOD = 12, MPEG = 13, OGGVORBIS = 14, WAV = 20 }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public sealed class AudioClip : Object
    {
        public string FilePath { get; private set; }
        public float length { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 2;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Unloaded;
        /// <summary>
        /// Loading only changes the state, since clips here hold no sample data.
        /// </summary>
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, frequency = frequency, length = (float)lengthSamples / Math.Max(1, frequency), loadState = AudioDataLoadState.Loaded };

        /// <summary>Reads a clip from an audio file (or its bytes); an unreadable file gives a clip of length 0.</summary>
        public static AudioClip FromFile(string path) => FromBytes(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path), path);
        public static AudioClip FromBytes(byte[] data, string name, string path = null)
        {
            var clip = new AudioClip { name = name, FilePath = path, loadState = AudioDataLoadState.Loaded };
            try
            {
                if (data.Length > 12 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F')
                {
                    int pos = 12;
                    int byteRate = 0;
                    while (pos + 8 <= data.Length)
                    {
                        string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
                        int size = BitConverter.ToInt32(data, pos + 4);
                        if (id == "fmt ") { clip.channels = BitConverter.ToInt16(data, pos + 10); clip.frequency = BitConverter.ToInt32(data, pos + 12); byteRate = BitConverter.ToInt32(data, pos + 16); }
                        if (id == "data" && byteRate > 0) { clip.length = (float)size / byteRate; break; }
                        pos += 8 + size + (size & 1);
                    }
                }
                else if (data.Length > 4 && data[0] == 'O' && data[1] == 'g' && data[2] == 'g' && data[3] == 'S')
                {
                    using var reader = new NVorbis.VorbisReader(new MemoryStream(data), true);
                    clip.channels = reader.Channels; clip.frequency = reader.SampleRate; clip.length = (float)reader.TotalTime.TotalSeconds;
                }
            }
            catch (Exception) { clip.loadState = AudioDataLoadState.Failed; }
            return clip;
        }
    }

    public class AudioBehaviour : Behaviour { }

    public class AudioSource : AudioBehaviour
    {
        static readonly List<AudioSource> playing = new List<AudioSource>();
        static AudioSource() { EngineLoop.OnFrame += Tick; }

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        float position;
        bool paused;
        /// <summary>The one-shot clips played on this source, newest last.</summary>
        public readonly List<AudioClip> OneShots = new List<AudioClip>();

        public float time
        {
            get => position;
            set => position = clip != null && clip.length > 0 ? Math.Clamp(value, 0, clip.length) : Math.Max(0, value);
        }

        public void Play() { if (clip == null) return; position = paused ? position : (isPlaying ? 0 : position); paused = false; isPlaying = true; if (!playing.Contains(this)) playing.Add(this); }
        /// <summary>
        /// The delay is ignored and playback starts at once, whereas Unity waits that many samples.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void Stop() { isPlaying = false; paused = false; position = 0; playing.Remove(this); }
        public void Pause() { if (isPlaying) { isPlaying = false; paused = true; playing.Remove(this); } }
        public void UnPause() { if (paused) { paused = false; isPlaying = true; if (!playing.Contains(this)) playing.Add(this); } }
        public void PlayOneShot(AudioClip c) { if (c != null) OneShots.Add(c); }
        public void PlayOneShot(AudioClip c, float volumeScale) => PlayOneShot(c);

        static void Tick()
        {
            foreach (var s in playing.ToArray())
            {
                if (!s || !s.isActiveAndEnabled) { if (!s) playing.Remove(s); continue; }
                // Position advances by the scaled Time.deltaTime, so timeScale slows it, whereas
                // Unity's audio playback ignores timeScale.
                s.position += Time.deltaTime * s.pitch;
                float len = s.clip != null ? s.clip.length : 0;
                if (len > 0 && s.position >= len)
                {
                    if (s.loop) s.position %= len;
                    else { s.isPlaying = false; s.position = 0; playing.Remove(s); }
                }
            }
        }

        internal void OnEnable() { if (playOnAwake && clip != null && !isPlaying) Play(); }
        internal void OnDisable() { if (isPlaying) { Stop(); } }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    /// <summary>The mixer keeps the exposed parameters set on it (in dB).</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        /// <summary>
        /// Any name is accepted and true is returned, whereas Unity returns false for a name the
        /// mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        /// <summary>
        /// A name that was never set gives false here, whereas Unity reports the current value of
        /// an exposed parameter.
        /// </summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
