// The game's scenes, built in code in build-index order (GameScenes): what each Unity scene holds, with the
// serialized references the Inspector would set.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.Register(nameof(GameScenes.Boot), Boot);
            SceneManager.Register(nameof(GameScenes.GameMenu), GameMenu);
            SceneManager.Register("overlay", OverlayScene.Build);
        }

        /// <summary>The boot scene: the safety and save notices, then the fade into the menu scene.</summary>
        static void Boot()
        {
            Shared.Clear();
            var events = Add<TransitionEvents>("TransitionEvents", null);
            var transition = Add<SceneTransition>("SceneTransition", null);
            var fade = Add<Image>("ImageSceneTransition", transition.transform);
            Set(transition, "imageSceneTransition", fade);

            var canvas = Obj("Canvas", null, typeof(Canvas));
            var load = canvas.AddComponent<LoadHandler>();
            Set(load, "panelSafety", Panel("PanelSafety", canvas.transform, "Safety notice"));
            Set(load, "panelSave", Panel("PanelSave", canvas.transform, "Save notice"));
            Set(load, "panelIntro", Panel("PanelIntro", canvas.transform, ""));
            // LoadingScene.LoadScene(int) is called by an Inspector button; no screen of the game shows one.
            canvas.AddComponent<LoadingScene>();
            FillAll(canvas);
        }

        static GameObject Panel(string name, Transform parent, string text)
        {
            var panel = Obj(name, parent, typeof(CanvasGroup));
            if (text.Length > 0) Label("Text", panel.transform, text);
            return panel;
        }

        /// <summary>The menu scene: the event buses and the menus.</summary>
        static void GameMenu() => GameMenuScene.Build();
    }
}
