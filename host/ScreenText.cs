// Prints what the player would see as text: each active object's path with its texts, input values, toggles,
// buttons and sprites. A canvas group faded out is shown as hidden, without its contents. Then the texts OnGUI draws.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Holds no state: each call rebuilds the dump from the live scene objects.
    /// </summary>
    public static class ScreenText
    {
        /// <summary>
        /// Walks from the object up through its parents, inserting each name at the front, so the
        /// result reads root-first, e.g. Canvas/PanelSafety/Text.
        /// </summary>
        public static string PathOf(GameObject go)
        {
            var names = new List<string>();
            for (var t = go.transform; t != null; t = t.parent) names.Insert(0, t.gameObject.name);
            return string.Join("/", names);
        }

        /// <summary>
        /// Runs Print into a string writer, so the same dump can be returned as a string instead of
        /// written to an output.
        /// </summary>
        public static string Capture() { var w = new StringWriter(); Print(w); return w.ToString(); }

        public static void Print(TextWriter o)
        {
            // The header line holds the active scene's name and the game time to two decimals.
            o.WriteLine($"== scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name} (t={Time.time:F2}s)");
            // Inactive roots are skipped whole, which leaves out the inactive [Prefabs] container
            // and the objects kept in it.
            foreach (var root in EngineLoop.Roots().Where(r => r.activeInHierarchy)) Walk(root, o);
            // The texts that DrawGUI returns come after the object tree, each marked (GUI).
            foreach (var text in EngineLoop.DrawGUI()) o.WriteLine($"(GUI)  \"{text}\"");
            o.WriteLine("==");
        }

        static void Walk(GameObject go, TextWriter o)
        {
            // Checked again for every child, so an inactive object ends the walk for its whole
            // subtree.
            if (!go.activeInHierarchy) return;
            var group = go.GetComponent<CanvasGroup>();
            // An alpha under 0.01 counts as faded out: one "(hidden)" line is printed and the
            // children are never visited.
            if (group != null && group.alpha < 0.01f) { o.WriteLine(PathOf(go) + "  (hidden)"); return; }
            var parts = Describe(go).ToList();
            // A visible canvas group always gets "(shown)", so its line prints even when the
            // object has nothing else to describe.
            if (group != null) parts.Insert(0, "(shown)");
            // An object with nothing to describe prints no line, but its children are still
            // walked.
            if (parts.Count > 0) o.WriteLine(PathOf(go) + "  " + string.Join("  ", parts));
            foreach (Transform child in go.transform) Walk(child.gameObject, o);
        }

        static IEnumerable<string> Describe(GameObject go)
        {
            var input = go.GetComponent<TMP_InputField>();
            if (input != null) yield return $"[input \"{input.text}\"]";
            var text = go.GetComponent<TMP_Text>();
            // The text is left out when this object or any parent holds an input field, because
            // the field's value already appears as [input].
            if (text != null && input == null && !string.IsNullOrEmpty(text.text) && go.GetComponentInParent<TMP_InputField>() == null) yield return $"\"{text.text}\"";
            var dropdown = go.GetComponent<TMP_Dropdown>();
            // The index is clamped into range, e.g. a value of 5 with 3 options shows option 2.
            if (dropdown != null && dropdown.options.Count > 0) yield return $"[dropdown \"{dropdown.options[Mathf.Clamp(dropdown.value, 0, dropdown.options.Count - 1)].text}\"]";
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null) yield return toggle.isOn ? "[x]" : "[ ]";
            var slider = go.GetComponent<Slider>();
            if (slider != null) yield return $"[slider {slider.value:0.##}]";
            var button = go.GetComponent<Button>();
            if (button != null) yield return button.interactable ? "[button]" : "[button disabled]";
            var image = go.GetComponent<Image>();
            if (image != null && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name)) yield return $"<{image.sprite.name}>";
        }
    }
}
