// Stand-in for UnityEngine.AssetBundle (AssetBundleModule): a `.bundle` file is read as a zip archive of named
// assets. An asset is found by its name (the entry's file name without extension, in any folder, case-insensitive;
// or its full entry path) and made as its extension calls for: TextAsset (.json/.txt/.bytes), Texture2D or Sprite
// (.png/.jpg/.jpeg), AudioClip (.ogg/.wav/.mp3), VideoClip (.mp4/.webm/.mov, extracted to a cache folder under
// Application.temporaryCachePath so the clip has a file path). A bundle keeps the assets it made until unloaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine.Video;

namespace UnityEngine
{
    public class AssetBundleRequest : ResourceRequest
    {
        public Object[] allAssets { get; internal set; } = Array.Empty<Object>();
    }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        static readonly string[] textExt = { ".json", ".txt", ".bytes" };
        static readonly string[] imageExt = { ".png", ".jpg", ".jpeg" };
        static readonly string[] audioExt = { ".ogg", ".wav", ".mp3" };
        static readonly string[] videoExt = { ".mp4", ".webm", ".mov" };

        readonly string path;
        readonly List<string> entries;
        readonly Dictionary<string, Object> made = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        AssetBundle(string path, List<string> entries) { this.path = path; this.entries = entries; name = Path.GetFileName(path); }

        /// <summary>Opens a bundle; null (with an error logged, as Unity) if the file is missing, is not a bundle,
        /// or is already loaded.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.GetFullPath(path);
            if (loaded.Any(b => b.path == full))
            {
                Debug.LogError($"The AssetBundle '{path}' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            if (!File.Exists(full))
            {
                Debug.LogError($"Unable to open archive file: {path}");
                return null;
            }
            List<string> names;
            try
            {
                using var zip = ZipFile.OpenRead(full);
                names = zip.Entries.Where(e => e.Name.Length > 0).Select(e => e.FullName).ToList();
            }
            catch (Exception)
            {
                Debug.LogError($"Failed to read data for the AssetBundle '{Path.GetFileName(path)}'.");
                return null;
            }
            var bundle = new AssetBundle(full, names);
            loaded.Add(bundle);
            return bundle;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in loaded.ToArray()) b.Unload(unloadAllObjects);
        }

        /// <summary>Unloads the bundle; with true, the assets it made are destroyed too (their references turn null).</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in made.Values) DestroyImmediate(a);
            made.Clear();
            loaded.Remove(this);
            destroyed = true;
        }

        public bool Contains(string name) => Find(name, typeof(Object)) != null;

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The input asset name cannot be null or empty.");
            if (destroyed) { Debug.LogError($"The AssetBundle '{this.name}' has been unloaded."); return null; }
            string entry = Find(name, type);
            if (entry == null) return null;
            bool sprite = type == typeof(Sprite);
            string key = entry + (sprite ? "|sprite" : "");
            if (made.TryGetValue(key, out var hit) && hit) return hit;
            var asset = sprite ? MakeSprite(entry) : Make(entry);
            if (asset != null) made[key] = asset;
            return asset;
        }

        /// <summary>Loads the asset at the start of the next frame, as a request a coroutine can yield on or code can await.</summary>
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest();
            int frame = Time.frameCount;
            Action tick = null;
            tick = () =>
            {
                if (Time.frameCount <= frame) return;
                EngineLoop.OnBeginFrame -= tick;
                try
                {
                    request.asset = LoadAsset(name, typeof(T));
                    request.allAssets = request.asset != null ? new[] { request.asset } : Array.Empty<Object>();
                    request.Complete();
                }
                catch (Exception ex) { EngineLoop.Exceptions.Add(ex); Debug.LogException(ex); }
            };
            EngineLoop.OnBeginFrame += tick;
            return request;
        }

        string Find(string name, Type type)
        {
            foreach (var e in entries)
            {
                string file = Path.GetFileName(e);
                bool named = e.Equals(name, StringComparison.OrdinalIgnoreCase) || file.Equals(name, StringComparison.OrdinalIgnoreCase)
                             || Path.GetFileNameWithoutExtension(file).Equals(name, StringComparison.OrdinalIgnoreCase);
                if (named && KindOf(e) is Type kind && (type.IsAssignableFrom(kind) || (type == typeof(Sprite) && kind == typeof(Texture2D)))) return e;
            }
            return null;
        }

        static Type KindOf(string entry)
        {
            string ext = Path.GetExtension(entry).ToLowerInvariant();
            if (textExt.Contains(ext)) return typeof(TextAsset);
            if (imageExt.Contains(ext)) return typeof(Texture2D);
            if (audioExt.Contains(ext)) return typeof(AudioClip);
            if (videoExt.Contains(ext)) return typeof(VideoClip);
            return null;
        }

        byte[] Read(string entry)
        {
            using var zip = ZipFile.OpenRead(path);
            using var s = zip.GetEntry(entry).Open();
            using var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        Sprite MakeSprite(string entry)
        {
            var tex = LoadAsset(entry, typeof(Texture2D)) as Texture2D;
            if (tex == null) return null;
            // The sprite always covers the whole texture, with a centred pivot and default pixels
            // per unit and no border. A real bundle gives the sprite as it was imported, with its
            // own rect, pivot, pixels per unit and border.
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            sprite.name = tex.name;
            return sprite;
        }

        Object Make(string entry)
        {
            string baseName = Path.GetFileNameWithoutExtension(entry);
            var kind = KindOf(entry);
            if (kind == typeof(TextAsset)) return new TextAsset(Read(entry), baseName);
            if (kind == typeof(Texture2D))
            {
                var tex = new Texture2D(2, 2) { name = baseName };
                tex.LoadImage(Read(entry));
                return tex;
            }
            if (kind == typeof(AudioClip)) return AudioClip.FromBytes(Read(entry), baseName);
            if (kind == typeof(VideoClip))
            {
                string dir = Path.Combine(Application.temporaryCachePath, "AssetBundles", name);
                Directory.CreateDirectory(dir);
                string file = Path.Combine(dir, Path.GetFileName(entry));
                using (var zip = ZipFile.OpenRead(path))
                {
                    var e = zip.GetEntry(entry);
                    if (!File.Exists(file) || new FileInfo(file).Length != e.Length) e.ExtractToFile(file, true);
                }
                return new VideoClip(file);
            }
            return null;
        }
    }
}
