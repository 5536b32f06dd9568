// Stand-in for SimpleFileBrowser's FileBrowser: the in-game load dialog. It answers with the next path the host's
// `pick PATH` command or a test queued in SFB.FileDialogAnswers (shared with StandaloneFileBrowser), on the next
// frame; if none is queued yet the dialog stays open until one is. An answer without paths cancels it.
using System;
using System.IO;
using System.Linq;
using SFB;
using UnityEngine;

namespace SimpleFileBrowser
{
    public class FileBrowser : MonoBehaviour
    {
        public enum PickMode { Files = 0, Folders = 1, FilesAndFolders = 2 }
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        static OnSuccess successHandler;
        static OnCancel cancelHandler;
        static PickMode mode;
        static bool multiple;

        static FileBrowser() { FileDialogAnswers.Queued += () => { if (IsOpen) AnswerLater(); }; }

        public static bool IsOpen { get; private set; }
        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select")
        {
            if (IsOpen) return false;
            IsOpen = true;
            Success = false;
            successHandler = onSuccess;
            cancelHandler = onCancel;
            mode = pickMode;
            multiple = allowMultiSelection;
            if (FileDialogAnswers.Count > 0) AnswerLater();
            return true;
        }

        /// <summary>The dialog answers at the start of the next frame (posted, so a host thread may queue too).</summary>
        static void AnswerLater()
        {
            if (EngineLoop.Context == null) EngineLoop.Init();
            EngineLoop.Context.Post(_ => Answer(), null);
        }

        static void Answer()
        {
            if (!IsOpen || !FileDialogAnswers.TryTake(out var paths)) return;
            bool Fits(string p) => mode == PickMode.Folders ? Directory.Exists(p) : mode == PickMode.Files ? File.Exists(p) : File.Exists(p) || Directory.Exists(p);
            var picked = paths.Where(Fits).Select(Path.GetFullPath).ToArray();
            if (!multiple) picked = picked.Take(1).ToArray();
            IsOpen = false;
            Success = picked.Length > 0;
            Result = Success ? picked : null;
            if (Success) successHandler?.Invoke(picked);
            else cancelHandler?.Invoke();
        }
    }
}
