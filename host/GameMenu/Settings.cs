// The Settings panel (sidebar "settings": MenuSettings with its option tabs) and the mashup creator, which the
// main menu's top bar opens for every player (its "Mashup Creator" button; "Close" goes back).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class GameMenuScene
    {
        static void Settings()
        {
            // The settings panel is taken from Shared, where Shell's Panel registered it, so
            // Settings must run after Shell.
            var settings = ((GameObject)Shared["menuSettings"]).transform;
            var menu = settings.GetComponent<MenuSettings>();
            var tabs = Obj("Tabs", settings);
            // Each tab carries its id as menuId, and each tab gets an outline child it can show
            // when selected.
            foreach (var (id, label) in new[] { ("audio-language", "Audio & Language"), ("display", "Display"), ("interface", "Interface"), ("storage", "Storage"), ("credits", "Credits") })
            {
                var tab = Obj("tab-" + id, tabs.transform, typeof(Button), typeof(ButtonOptionsComponent));
                Label("Text", tab.transform, label);
                Set(tab.GetComponent<ButtonOptionsComponent>(), "menuId", id);
                Set(tab.GetComponent<ButtonOptionsComponent>(), "outlineSelected", Obj("Outline", tab.transform));
            }

            // SettingsPage returns the page's component, which the rest of this block passes to
            // Set and whose transform it uses as a parent.
            var audio = SettingsPage<MenuOptionsAudioLanguage>(menu, "menuAudioLanguage", "AudioLanguage");
            foreach (var (name, label) in new[] { ("Master", "Master volume"), ("Music", "Music volume"), ("SoundEffects", "Sound effects volume") })
            {
                Label("Label" + name, audio.transform, label);
                var slider = Add<Slider>("Slider" + name, audio.transform);
                slider.value = 1;   // as Set*Volume leave it, so that loading a saved 0 is a change
                // The field names are built from the loop's name. For "Master" this gives
                // "sliderMasterVolume" and "textMasterVolume".
                Set(audio, "slider" + name + "Volume", slider);
                Set(audio, "text" + name + "Volume", Label("Text" + name, audio.transform));
            }
            Set(audio, "dropdownLanguage", SettingsDropdown("Language", audio.transform));
            // The new mixer is shared as "audioMixer" and also set on the audio page, so both
            // refer to the same instance.
            Set(audio, "audioMixer", Share(new AudioMixer { name = "Mixer" }, "audioMixer"));

            var display = SettingsPage<MenuOptionsDisplay>(menu, "menuDisplay", "Display");
            // Each pair gives the page's field and the name used for the dropdown's objects. For
            // example, "dropdownFullscreen" gets objects named "LabelWindowMode" and
            // "DropdownWindowMode".
            foreach (var (field, name) in new[] { ("dropdownFullscreen", "WindowMode"), ("dropdownResolution", "Resolution"), ("dropdownRefreshRate", "RefreshRate"),
                ("dropdownShowFps", "ShowFps"), ("dropdownMapResolution", "MapResolution"), ("dropdownEffectsQuality", "EffectsQuality") })
                Set(display, field, SettingsDropdown(name, display.transform));
            // The FPS label hangs from the canvas, not from the display page, and starts hidden.
            var fps = Label("TextFps", canvas, "FPS").gameObject;
            fps.SetActive(false);
            Set(display, "textFps", fps);
            // A 1920×1080 render texture with no depth buffer; the RenderTexture constructor's
            // third argument is the depth bits.
            Set(display, "videoMapTexture", new RenderTexture(1920, 1080, 0) { name = "VideoMap" });

            var ui = SettingsPage<MenuOptionsInterface>(menu, "menuInterface", "Interface");
            Set(ui, "dropdownPictos", SettingsDropdown("Pictos", ui.transform));

            var storage = SettingsPage<MenuOptionsStorage>(menu, "menuStorage", "Storage");
            Set(storage, "textFilesPath", Label("TextFilesPath", storage.transform));
            foreach (var (field, name, label) in new[] { ("buttonChangePath", "ButtonChangePath", "Change folder"), ("buttonOpenFolder", "ButtonOpenFolder", "Open folder"), ("buttonReloadData", "ButtonReloadData", "Reload data") })
                Set(storage, field, SettingsButton(name, storage.transform, label));

            // Credits hangs from the same transform that SettingsPage uses, but carries no page
            // component.
            var credits = Obj("Credits", settings);
            credits.SetActive(false);
            Set(menu, "menuCredits", credits);
            Label("Title", credits.transform, "JDEXE — made by fans, for fans");
            // Each link is a settings button with a ButtonLink added, and the address is set
            // through its urlLink field.
            foreach (var (name, url) in new[] { ("Website", "https://jdexe.example"), ("Discord", "https://discord.example/jdexe") })
                Set(SettingsButton("Link" + name, credits.transform, name).gameObject.AddComponent<ButtonLink>(), "urlLink", url);

            // The mashup creator is built here because it reuses SettingsButton and SettingsInput.
            // It also needs the mainMenu and TopBar that Shell made.
            MashupCreator();
        }

        /// <summary>
        /// Creates the page under the settings panel, hides it, stores it in the MenuSettings field
        /// of that name, and returns its T component.
        /// </summary>
        static T SettingsPage<T>(MenuSettings menu, string field, string name) where T : Component
        {
            var page = Obj(name, menu.transform, typeof(T));
            page.SetActive(false);
            Set(menu, field, page);
            return page.GetComponent<T>();
        }

        /// <summary>
        /// A visible label plus the dropdown itself. The caption child is set as captionText, so
        /// the dropdown has a text for its current choice.
        /// </summary>
        static TMP_Dropdown SettingsDropdown(string name, Transform parent)
        {
            Label("Label" + name, parent, name);
            var dropdown = Add<TMP_Dropdown>("Dropdown" + name, parent);
            dropdown.captionText = Label("Caption", dropdown.transform);
            return dropdown;
        }

        static Button SettingsButton(string name, Transform parent, string label)
        {
            var button = Obj(name, parent, typeof(Button), typeof(AudioSource), typeof(ButtonUI)).GetComponent<Button>();
            Label("Text", button.transform, label);
            return button;
        }

        /// <summary>
        /// The input's textComponent is set to its child label, so the field has a text to show
        /// what is typed.
        /// </summary>
        static TMP_InputField SettingsInput(string name, Transform parent)
        {
            var input = Add<TMP_InputField>(name, parent);
            input.textComponent = Label("Text", input.transform);
            return input;
        }

        /// <summary>The mashup creator, drawn over the main menu: player, metadata/moves/settings sections, timeline.
        /// Nothing in the game's code opens it: the main menu's top bar has its button, as it has Login and Exit.</summary>
        static void MashupCreator()
        {
            // The creator hangs from the main menu and starts hidden; only the two listeners below
            // change that.
            var go = Obj("MenuMashupCreator", mainMenu, typeof(MenuMashupCreator), typeof(AudioSource));
            go.SetActive(false);
            var creator = go.GetComponent<MenuMashupCreator>();
            // canvas.Find("TopBar") relies on Shell having named the bar "TopBar".
            SettingsButton("ButtonMashupCreator", canvas.Find("TopBar"), "Mashup Creator").onClick.AddListener(() => go.SetActive(true));
            SettingsButton("ButtonClose", go.transform, "Close").onClick.AddListener(() => go.SetActive(false));

            // AudioClip.Create takes name, sample count, channels, frequency and stream. 44100 ×
            // 64 = 2,822,400 samples at 44100 Hz makes 64 seconds of silent stereo, which at the
            // 120 BPM set below is 128 beats.
            Set(creator, "song", AudioClip.Create("mashup_song", 44100 * 64, 2, 44100, false));
            Set(creator, "songBpm", 120);
            Set(creator, "audioSource", go.GetComponent<AudioSource>());
            var video = Add<VideoPlayer>("Video", go.transform);
            video.targetTexture = new RenderTexture(640, 360, 0) { name = "MashupPreview" };
            Set(creator, "videoPlayer", video);
            // The object's name is the field's name with its first letter raised, so
            // "textMoveName" becomes "TextMoveName".
            foreach (var field in new[] { "textMoveName", "textMoveDifficulty", "textSongCurrentTime", "textSongLength" })
                Set(creator, field, Label(char.ToUpper(field[0]) + field.Substring(1), go.transform));
            Set(creator, "buttonPlay", SettingsButton("ButtonPlay", go.transform, "Play").gameObject);
            // Play starts visible and Pause hidden, so only one of the two shows at first.
            var pause = SettingsButton("ButtonPause", go.transform, "Pause").gameObject;
            pause.SetActive(false);
            Set(creator, "buttonPause", pause);

            var sections = Obj("Sections", go.transform);
            var tabs = Obj("SectionTabs", go.transform);
            // The page area's name, "mashup-creator", is the same string each section tab below
            // gets as its sectionId.
            Set(sections.AddComponent<MenuTabsController>(), "pageArea", sections.transform);
            Set(sections.GetComponent<MenuTabsController>(), "pageAreaName", "mashup-creator");
            var names = new[] { "Metadata", "Moves", "Settings" };
            for (int i = 0; i < names.Length; i++)
            {
                var tab = Obj("Section" + names[i], tabs.transform, typeof(Button), typeof(AudioSource), typeof(ButtonSectionSidebarComponent));
                var component = tab.GetComponent<ButtonSectionSidebarComponent>();
                Set(component, "sectionId", "mashup-creator");
                Set(component, "tabId", i);
                Set(component, "hasTab", true);
                // Only the first tab, Metadata, starts enabled.
                Set(component, "isEnabled", i == 0);
                Set(component, "textTabName", Label("Text", tab.transform, names[i]));
                Set(component, "imageBackground", Add<Image>("Background", tab.transform));
                // Only the Moves and Settings tabs are stored on the creator, as
                // buttonSectionMoves and buttonSectionSettings.
                if (i > 0) Set(creator, "buttonSection" + names[i], tab);
                // The pages are created in this loop's order, and nothing else hangs from
                // "Sections". That is why GetChild(0), (1) and (2) below are Metadata, Moves and
                // Settings.
                Obj("Page" + names[i], sections.transform);
            }

            var metadata = sections.transform.GetChild(0);
            foreach (var (field, name) in new[] { ("inputCodeName", "InputCodeName"), ("inputSongName", "InputSongName"), ("inputArtist", "InputArtist"), ("inputBpm", "InputBpm") })
                Set(creator, field, SettingsInput(name, metadata));
            var music = Add<Button>("ButtonMusicFile", metadata);
            Set(creator, "buttonMusicFile", music.gameObject);
            Set(creator, "textSelectSound", Label("Text", music.transform));
            Set(creator, "textMusicFileName", Label("TextMusicFileName", metadata));
            Set(creator, "buttonSaveMetadata", SettingsButton("ButtonSaveMetadata", metadata, "Save metadata").gameObject);

            var moves = sections.transform.GetChild(1);
            // The library container gets a RectTransform added after the object is made, as do the
            // timeline parts below.
            Set(creator, "containerMovesLibrary", Obj("MovesLibrary", moves).AddComponent<RectTransform>());
            Set(creator, "buttonSelectMove", SettingsButton("ButtonSelectMove", moves, "Set move").gameObject);
            Set(creator, "buttonSaveProgress", SettingsButton("ButtonSaveProgress", moves, "Save progress").gameObject);

            var info = sections.transform.GetChild(2);
            Set(creator, "textStartOffset", Label("TextStartOffset", info));
            Set(creator, "textSongLengthInSeconds", Label("TextSongLengthInSeconds", info));

            var timeline = Obj("Timeline", go.transform).AddComponent<RectTransform>();
            Set(creator, "barContainer", timeline);
            Set(creator, "fillBar", Obj("FillBar", timeline).AddComponent<RectTransform>());
            var buttons = Obj("TimelineSections", timeline).AddComponent<RectTransform>();
            Set(creator, "containerTimelineButtons", buttons);
            Set(creator, "timelineMarker", Obj("Marker", buttons).AddComponent<RectTransform>());

            var section = Prefab("TimelineSection", typeof(MashupTimelineSection), typeof(RectTransform), typeof(MashupHoverTrigger));
            var s = section.GetComponent<MashupTimelineSection>();
            Set(s, "textIndex", Label("TextIndex", section.transform));
            var add = SettingsButton("ButtonAddMove", section.transform, "+");
            Set(s, "buttonAddMove", add.gameObject);
            // The same button is stored twice: as the buttonAddMove object and as the buttonSelect
            // component.
            Set(s, "buttonSelect", add);
            var clip = Add<Button>("ButtonClip", section.transform);
            Set(s, "moveDataButton", clip.gameObject);
            Set(s, "buttonClip", clip);
            Set(s, "imageMove", Add<Image>("Image", clip.transform));
            Set(s, "textClipName", Label("TextClipName", clip.transform));
            Set(s, "buttonErase", SettingsButton("ButtonErase", section.transform, "Erase").gameObject);
            // MashupHoverTrigger sends these method names to the section's components on pointer
            // enter and exit, so the names must match methods of MashupTimelineSection.
            section.GetComponent<MashupHoverTrigger>().Enter = nameof(MashupTimelineSection.ShowEraseButton);
            section.GetComponent<MashupHoverTrigger>().Exit = nameof(MashupTimelineSection.HideEraseButton);
            Set(creator, "timelineButtonPrefab", section);

            var move = Prefab("MashupMove", typeof(Button), typeof(ButtonMashupMove), typeof(MashupHoverTrigger));
            var m = move.GetComponent<ButtonMashupMove>();
            Set(m, "imageMove", Add<Image>("Image", move.transform));
            Set(m, "textMoveName", Label("TextMoveName", move.transform));
            Set(m, "textMoveDifficulty", Label("TextMoveDifficulty", move.transform));
            Set(m, "buttonAdd", SettingsButton("ButtonAdd", move.transform, "Add").gameObject);
            // The same pattern for a move in the library: hovering shows its erase button, and
            // leaving hides it.
            move.GetComponent<MashupHoverTrigger>().Enter = nameof(ButtonMashupMove.ShowEraseButton);
            move.GetComponent<MashupHoverTrigger>().Exit = nameof(ButtonMashupMove.HideEraseButton);
            Set(creator, "mashupMovePrefab", move);
        }
    }

    /// <summary>What the scene's EventTrigger does on an object: calls a method of its components on pointer enter and exit.</summary>
    public class MashupHoverTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// The method names SendMessage will call. Each must be set before the first pointer event
        /// reaches the object.
        /// </summary>
        public string Enter, Exit;
        /// <summary>
        /// SendMessage calls the named method on every component of this object, so the receiver
        /// can be any component beside the trigger.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData) => SendMessage(Enter);
        public void OnPointerExit(PointerEventData eventData) => SendMessage(Exit);
    }
}
