// Stand-in for StandaloneFileBrowser (namespace SFB): the native open-file and open-folder panels. There is no
// desktop here: each panel takes the next answer the host's `pick PATH` command or a test queued in
// FileDialogAnswers (shared with SimpleFileBrowser); with none queued the panel is cancelled (an empty array).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions) { Name = filterName; Extensions = filterExtensions; }
    }

    /// <summary>Host-facing: the answers of the next file and folder dialogs, of either plug-in, in order.</summary>
    public static class FileDialogAnswers
    {
        static readonly Queue<string[]> answers = new Queue<string[]>();
        /// <summary>Raised when an answer is queued (an open SimpleFileBrowser dialog takes it).</summary>
        internal static event Action Queued;
        /// <summary>Queues the answer of the next dialog; no paths = the user cancels it.</summary>
        public static void Queue(params string[] paths)
        {
            lock (answers) answers.Enqueue(paths ?? Array.Empty<string>());
            Queued?.Invoke();
        }
        public static int Count { get { lock (answers) return answers.Count; } }
        /// <summary>Takes the next answer; false when none is queued.</summary>
        public static bool TryTake(out string[] paths) { lock (answers) return answers.TryDequeue(out paths); }
        public static void Clear() { lock (answers) answers.Clear(); }
    }

    public static class StandaloneFileBrowser
    {
        /// <summary>Every panel opened, newest last (title and kind), for tests.</summary>
        public static readonly List<string> Opened = new List<string>();

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) =>
            OpenFilePanel(title, directory, string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) }, multiselect);

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            Opened.Add("file: " + title);
            if (!FileDialogAnswers.TryTake(out var paths)) return Array.Empty<string>();
            var allowed = extensions?.SelectMany(e => e.Extensions ?? Array.Empty<string>()).Select(x => x.TrimStart('.').ToLowerInvariant()).ToList();
            var picked = paths.Where(File.Exists)
                .Where(p => allowed == null || allowed.Count == 0 || allowed.Contains("*") || allowed.Contains(Path.GetExtension(p).TrimStart('.').ToLowerInvariant()));
            return (multiselect ? picked : picked.Take(1)).Select(Path.GetFullPath).ToArray();
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            Opened.Add("folder: " + title);
            if (!FileDialogAnswers.TryTake(out var paths)) return Array.Empty<string>();
            var picked = paths.Where(Directory.Exists);
            return (multiselect ? picked : picked.Take(1)).Select(Path.GetFullPath).ToArray();
        }
    }
}
