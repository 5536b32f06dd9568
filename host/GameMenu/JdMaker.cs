// The JD Maker panel (MenuJDMaker): project windows, the sidebar tabs and their menus (Files & Assets with the
// importer, Song Data, Timing with gold-move and pictogram timelines, Movements with beat/clip prefabs per coach),
// one shared video player with its transport.
using System;
using System.Collections.Generic;
using System.Linq;
using Coffee.UIEffects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class GameMenuScene
    {
        /// <summary>
        /// Builds the JD Maker under the menu kept in Shared, and the order matters. The shared
        /// video, music and time slider come first because the Files, Timing and Movements menus
        /// take them. Song Data comes before Files and Movements, which reuse its coach count
        /// dropdown and BPM field. Timing comes before Movements, which reuses three of its inputs.
        /// The sidebar's tab manager is added last, once all four menus exist.
        /// </summary>
        static void JdMaker()
        {
            var menu = ((GameObject)Shared["menuJdMaker"]).transform;
            var maker = menu.GetComponent<MenuJDMaker>();
            // Node makes an object with the given components and sets it active or inactive;
            // windows and menus pass false so they start hidden.
            GameObject Node(string name, Transform parent, bool active = true, params Type[] types)
            {
                var go = Obj(name, parent, types);
                go.SetActive(active);
                return go;
            }
            // Btn adds the button type (Button unless another is given) and an AudioSource, then
            // fetches that same type and casts it to Button. The type must therefore be Button or
            // derive from it.
            Button Btn(string name, Transform parent, string label, Type type = null)
            {
                var b = (Button)Obj(name, parent, type ?? typeof(Button), typeof(AudioSource)).GetComponent(type ?? typeof(Button));
                Label("Text", b.transform, label);
                // A MultiTargetButton gets an empty extraTargets array.
                if (b is MultiTargetButton m) m.extraTargets = new Graphic[0];
                return b;
            }
            // Tab is a Btn with a ButtonTab whose isEnabled says whether the tab starts usable.
            // GetComponentInChildren finds the "Text" label that Btn added, which is the only text
            // under the button at that point; the Background image is added afterwards.
            Button Tab(string name, Transform parent, string label, bool enabled)
            {
                var b = Btn(name, parent, label);
                var tab = b.gameObject.AddComponent<ButtonTab>();
                Set(tab, "isEnabled", enabled);
                Set(tab, "textTabName", b.GetComponentInChildren<TextMeshProUGUI>());
                Set(tab, "imageBackground", Add<Image>("Background", b.transform));
                return b;
            }
            // Field makes a TMP input whose text component is a new label, with a starting text
            // that is empty unless given.
            TMP_InputField Field(string name, Transform parent, string text = "")
            {
                var input = Add<TMP_InputField>(name, parent);
                input.textComponent = Label("Text", input.transform);
                input.text = text;
                return input;
            }
            // Choice fills a dropdown's options in the given order, so option index i is
            // options[i].
            TMP_Dropdown Choice(string name, Transform parent, params string[] options)
            {
                var d = Add<TMP_Dropdown>(name, parent);
                d.options = options.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
                return d;
            }
            // Area makes a rect of the given width and a height of 100; every track, ruler and
            // timeline in this menu is 1000 wide.
            RectTransform Area(string name, Transform parent, float width)
            {
                var rt = (RectTransform)Obj(name, parent).transform;
                rt.sizeDelta = new Vector2(width, 100);
                return rt;
            }
            // Icon makes a sprite over a new 4 by 4 texture with a centered pivot; only the name
            // tells icons apart.
            Sprite Icon(string name)
            {
                var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
                s.name = name;
                return s;
            }
            // Tabs fills the manager's menu pairs in the given order and returns the manager, so
            // it can be passed straight to Set.
            MenuTabsManager Tabs(MenuTabsManager tabs, params (Button button, GameObject menu)[] pairs)
            {
                tabs.menuPairs = pairs.Select(p => new MenuTabsManager.MenuButtonPair { button = p.button, menu = p.menu }).ToList();
                return tabs;
            }

            // Shared player: the video, its music and the transport (Space, play/pause, timeline slider).
            var video = Obj("Video", menu, typeof(VideoPlayer)).GetComponent<VideoPlayer>();
            // The music source is a child of the video object.
            var music = Add<AudioSource>("Music", video.transform);
            var transport = Obj("Transport", menu, typeof(JDMakerVideoPlayer)).GetComponent<JDMakerVideoPlayer>();
            var timeSlider = Add<Slider>("TimeSlider", transport.transform);
            // The trigger forwards pointer down and up on the slider to the transport, which is
            // set here before any pointer event can arrive.
            timeSlider.gameObject.AddComponent<TimeSliderTrigger>().transport = transport;
            Set(transport, "videoPlayer", video);
            Set(transport, "musicPlayer", music);
            Set(transport, "timeSlider", timeSlider);
            Set(transport, "playPauseButton", Btn("ButtonPlayPause", transport.transform, "Play/Pause"));
            // The two time labels are public fields, so they are set directly.
            transport.timeLabelElapsed = Label("TimeElapsed", transport.transform);
            transport.timeLabelTotal = Label("TimeTotal", transport.transform);
            // The maker gets the same video and music as the transport.
            Set(maker, "videoPlayer", video);
            Set(maker, "musicPlayer", music);

            // Sidebar and project windows.
            var sidebar = Obj("Sidebar", menu).transform;
            // The project tabs below start with isEnabled false, unlike the section and side tabs
            // further down.
            Set(maker, "textSongCodename", Label("TextSongCodename", sidebar));
            Set(maker, "buttonCreateProject", Btn("ButtonCreateProject", sidebar, "Create Project"));
            Set(maker, "buttonLoadProject", Btn("ButtonLoadProject", sidebar, "Open Project"));
            var lyrics = Tab("ButtonLyrics", sidebar, "Lyrics", false);
            Set(maker, "buttonLyrics", lyrics);
            Set(maker, "buttonOpenProjectFolder", Tab("ButtonOpenProjectFolder", sidebar, "Project Folder", false).gameObject);
            var assetsTab = Tab("ButtonAssets", sidebar, "Files & Assets", false);
            var songDataTab = Tab("ButtonSongData", sidebar, "Song Data", false);
            var timingTab = Tab("ButtonTimeSettings", sidebar, "Timing", false);
            var trackingTab = Tab("ButtonTracking", sidebar, "Movements", false);
            // Only the assets and song data tabs go to the maker; the timing and movements tabs go
            // to the files menu further down.
            Set(maker, "buttonAssets", assetsTab.gameObject);
            Set(maker, "buttonSongData", songDataTab.gameObject);
            Set(maker, "textTimeBeat", Label("TextTimeBeat", sidebar));
            // JDInfo is looked up again by name on the next line through menu.Find, which searches
            // only menu's direct children; Node made it one of them.
            Label("Text", Node("JDInfo", menu).transform, "Create a project or open one");
            Set(maker, "menuJDInfo", menu.Find("JDInfo").gameObject);

            // The window panel starts hidden, and so does each window inside it.
            var windows = Node("PanelWindows", menu, false).transform;
            Set(maker, "panelWindows", windows.gameObject);
            var directory = Node("WindowCreateDirectory", windows, false).transform;
            Set(maker, "windowCreateDirectory", directory.gameObject);
            Set(maker, "inputDirectoryRoot", Field("InputDirectoryRoot", directory));
            Set(maker, "buttonSelectRoot", Btn("ButtonSelectRoot", directory, "Select Folder"));
            Set(maker, "buttonDirectoryNext", Btn("ButtonDirectoryNext", directory, "Next"));
            Set(maker, "buttonDirectoryClose", Btn("ButtonDirectoryClose", directory, "Close"));
            Set(maker, "textDirectoryError", Label("TextDirectoryError", directory));
            var codename = Node("WindowSongCodename", windows, false).transform;
            Set(maker, "windowSongCodename", codename.gameObject);
            Set(maker, "inputSongCodename", Field("InputSongCodename", codename));
            Set(maker, "buttonCodenameCreate", Btn("ButtonCodenameCreate", codename, "Create"));
            Set(maker, "buttonCodenameBack", Btn("ButtonCodenameBack", codename, "Back"));
            Set(maker, "buttonCodenameClose", Btn("ButtonCodenameClose", codename, "Close"));
            Set(maker, "textSongCodenameError", Label("TextSongCodenameError", codename));

            // Song Data tab.
            var songData = Node("SongData", menu, false, typeof(JdMakerSongData)).GetComponent<JdMakerSongData>();
            // Six options, "1" to "6", so index i stands for i + 1 coaches. This one dropdown is
            // also given to the importer and to Movements.
            var coachesCount = Choice("DropdownCoachesCount", songData.transform, "1", "2", "3", "4", "5", "6");
            // The BPM field is also handed to Movements.
            var bpm = Field("InputBpm", songData.transform);
            Set(songData, "menuJDMaker", maker);
            Set(songData, "inputSongName", Field("InputSongName", songData.transform));
            Set(songData, "inputArtist", Field("InputArtist", songData.transform));
            Set(songData, "inputBpm", bpm);
            Set(songData, "inputDifficulty", Field("InputDifficulty", songData.transform));
            Set(songData, "dropdownCoachesCount", coachesCount);
            Set(songData, "buttonSave", Btn("ButtonSave", songData.transform, "Save Song Data"));
            Set(maker, "menuSongData", songData);

            // Files & Assets tab with the importer.
            var files = Node("FilesAndAssets", menu, false, typeof(JdMakerFilesAndAssets)).GetComponent<JdMakerFilesAndAssets>();
            // Each label is named after its field with the first letter raised, so textSongdata
            // gives TextSongdata.
            foreach (var f in new[] { "textSongdata", "textData", "textLyrics", "textBackground", "textCover", "textCoverBlur", "textTitle", "textCovercoach", "textMusic", "textMusicPreview", "textVideo", "textVideoPreview", "textPictograms" })
                Set(files, f, Label(char.ToUpper(f[0]) + f.Substring(1), files.transform));
            // Two holders, MotiondataHolder and CoachHolder, each get six labels numbered 0 to 5,
            // matching the dropdown's six coach counts.
            foreach (var (field, prefix) in new[] { ("motiondataHolder", "Motiondata"), ("coachesHolder", "Coach") })
            {
                var holder = Obj(prefix + "Holder", files.transform).transform;
                for (int i = 0; i < 6; i++) Label(prefix + i, holder);
                Set(files, field, holder);
            }
            Set(files, "buttonImportFiles", Btn("ButtonImportFiles", files.transform, "Import Files"));
            Set(files, "buttonRefresh", Btn("ButtonRefresh", files.transform, "Refresh"));
            Set(files, "menuJdMaker", maker);
            // One preview object carries both JdMakerButtonSong and ButtonSongCover, and the
            // children below go to both: their images to the first and their objects to the
            // second.
            var preview = Obj("SongPreview", files.transform, typeof(JdMakerButtonSong), typeof(ButtonSongCover));
            var cover = preview.GetComponent<ButtonSongCover>();
            var song = preview.GetComponent<JdMakerButtonSong>();
            Set(song, "coverImage", Add<Image>("Cover", preview.transform));
            Set(song, "blurImage", Add<Image>("CoverBlur", preview.transform));
            // transform.Find works here only because CoverBlur was added just above; the same
            // holds for the later lookups of CoverCoach, Gradient and TitleHolder.
            Set(cover, "coverBlurObject", song.transform.Find("CoverBlur").gameObject);
            Set(cover, "coachObject", Obj("CoverCoach", preview.transform));
            Set(song, "coachImage", Add<Image>("Image", preview.transform.Find("CoverCoach")));
            Set(song, "gradientColor", Add<Image>("Gradient", preview.transform));
            Set(cover, "gradientObject", preview.transform.Find("Gradient").gameObject);
            Set(cover, "lightObject", Obj("Light", preview.transform, typeof(Image)));
            Set(song, "songTitleCoverHolder", Obj("TitleHolder", preview.transform));
            Set(song, "songTitleCover", Label("Title", preview.transform.Find("TitleHolder")));
            Set(files, "buttonSongPreview", song);
            Set(files, "imageBackground", Add<Image>("ImageBackground", files.transform));
            Set(files, "holderCoachImages", Obj("CoachImages", files.transform).transform);
            // One coach image sits ready under CoachImages.
            Add<Image>("CoachImage", files.transform.Find("CoachImages"));
            // The files menu holds the timing, movements and lyrics tabs.
            Set(files, "buttonTimeSettings", timingTab.gameObject);
            Set(files, "buttonTracking", trackingTab.gameObject);
            Set(files, "buttonLyrics", lyrics.gameObject);
            Set(files, "videoPlayer", video);
            Set(files, "musicPlayer", music);
            Set(maker, "menuFilesAndAssets", files);

            // The importer starts hidden inside Files & Assets.
            var import = Node("ImportFiles", files.transform, false, typeof(ImportFilesMenu)).GetComponent<ImportFilesMenu>();
            // Each import button is a MultiTargetButton named from its label with the spaces
            // removed, so Cover Blur gives ButtonCoverBlur.
            foreach (var (field, label) in new[] { ("buttonBackground", "Background"), ("buttonCover", "Cover"), ("buttonCoverBlur", "Cover Blur"), ("buttonCoverCoach", "Cover Coach"), ("buttonTitle", "Title"),
                ("buttonMusic", "Music"), ("buttonMusicPreview", "Music Preview"), ("buttonVideo", "Video"), ("buttonVideoPreview", "Video Preview") })
                Set(import, field, Btn("Button" + label.Replace(" ", ""), import.transform, label, typeof(MultiTargetButton)).gameObject);
            // Six coach buttons: ButtonCoach0 is labeled Coach 1, and so on up to ButtonCoach5,
            // labeled Coach 6.
            Set(import, "coachButtons", Enumerable.Range(0, 6).Select(i => Btn("ButtonCoach" + i, import.transform, "Coach " + (i + 1), typeof(MultiTargetButton)).gameObject).ToArray());
            // The importer shares the Song Data coach count dropdown.
            Set(import, "dropdownCoachesCount", coachesCount);
            Set(files, "menuImportFiles", import.gameObject);

            // Timing tab: sections (timing, gold moves, pictograms), each with its timeline.
            // (The section and side tabs sit on the tab's own object, ahead of it, so they are awake when it enables.)
            var timing = Node("Timing", menu, false, typeof(MenuTabsManager), typeof(MenuTabsManager), typeof(AudioSource), typeof(JdMakerTimingData)).GetComponent<JdMakerTimingData>();
            // GetComponents returns the two tab managers in the order they were added: [0] serves
            // the section tabs and [1] the picto side tabs.
            var timingTabs = timing.GetComponents<MenuTabsManager>();
            var sectionTabs = Obj("Sections", timing.transform).transform;
            var times = Obj("SectionTiming", timing.transform).transform;
            // The inputs are kept by field name so the maker and Movements can be handed the very
            // same fields.
            var inputs = new Dictionary<string, TMP_InputField>();
            // All five timing fields start at "0".
            foreach (var (field, name) in new[] { ("offsetInputField", "InputSongOffset"), ("starttimeInputField", "InputVideoStart"), ("choreoStartInputField", "InputChoreoStart"), ("choreoEndInputField", "InputChoreoEnd"), ("songEndInputField", "InputSongEnd") })
                Set(timing, field, inputs[field] = Field(name, times, "0"));
            // Slider names raise the first letter, so sliderChoreoStart gives SliderChoreoStart.
            foreach (var s in new[] { "sliderChoreoStart", "sliderChoreoEnd", "sliderSongEnd" }) Set(timing, s, Add<Slider>(char.ToUpper(s[0]) + s.Substring(1), times));
            Set(timing, "toggleBeatSound", Add<Toggle>("ToggleMetronome", times));
            Set(timing, "sampleHud", Add<CanvasGroup>("SampleHud", times));
            Set(timing, "sampleTransition", Add<CanvasGroup>("SampleTransition", times));
            Set(maker, "inputVideoStartTime", inputs["starttimeInputField"]);
            Set(maker, "inputSongOffset", inputs["offsetInputField"]);
            Set(timing, "buttonSave", Btn("ButtonSaveData", timing.transform, "Save"));
            Set(timing, "buttonSaveEncrypted", Btn("ButtonSaveEncrypted", timing.transform, "Save + Encrypted"));
            Set(timing, "videoPlayer", video);
            // Both timelines are bound to the transport's single shared time slider.
            Set(timing, "sliderGoldMovesTimeline", timeSlider);
            Set(timing, "sliderPictosTimeline", timeSlider);
            // Two tick templates, one plain and one with a Time label; Movements reuses both.
            var tick1 = Prefab("Tick1");
            var tick5 = Prefab("Tick5");
            Label("Time", tick5.transform);
            timing.tick1Prefab = tick1;
            timing.tick5Prefab = tick5;

            var gold = Obj("SectionGoldMoves", timing.transform).transform;
            // The gold-move knob template, which gets its two sprites next.
            var goldKnob = Prefab("GoldMoveKnob", typeof(Image), typeof(SliderKnobGoldMove));
            Set(goldKnob.GetComponent<SliderKnobGoldMove>(), "spritePrepare", Icon("prepare"));
            Set(goldKnob.GetComponent<SliderKnobGoldMove>(), "spriteExplode", Icon("explode"));
            // The gold-move timeline gets a 1000-wide track and the knob template.
            var goldSlider = Obj("GoldMovesTimeline", gold, typeof(SliderMultiKnob)).GetComponent<SliderMultiKnob>();
            goldSlider.track = Area("Track", goldSlider.transform, 1000);
            goldSlider.knobPrefab = goldKnob;
            Set(timing, "sliderGoldMoves", goldSlider);
            // The Add Gold Move button is wired straight to the timing data.
            Btn("ButtonAddGoldMove", gold, "Add Gold Move").onClick.AddListener(timing.AddGoldMove);
            // The gold-move cues hide themselves: the first after a time, the second at its clip's end.
            var prepare = Node("GoldMovePrepare", gold, false, typeof(DisableObjectWithTimer));
            // The prepare cue's DisableObjectWithTimer is set to 1 second.
            Set(prepare.GetComponent<DisableObjectWithTimer>(), "timerSeconds", 1f);
            Set(timing, "goldMovePrepare", prepare);
            var explode = Node("GoldMoveExplode", gold, false, typeof(AudioSource), typeof(DeactivateObject));
            // The explode cue's clip event at 1 calls DisableObject.
            explode.AddComponent<ClipEvents>().events.Add((1f, explode.GetComponent<DeactivateObject>().DisableObject));
            Set(timing, "goldMoveExplode", explode);
            // The gold moves menu starts hidden and points back to the timing data.
            var goldMenu = Node("GoldMovesMenu", gold, false, typeof(GoldMovesMenu)).GetComponent<GoldMovesMenu>();
            Set(goldMenu, "textTime", Label("TextTime", goldMenu.transform));
            Set(goldMenu, "buttonPrepare", Btn("ButtonPrepare", goldMenu.transform, "Prepare"));
            Set(goldMenu, "buttonExplode", Btn("ButtonExplode", goldMenu.transform, "Explode"));
            Set(goldMenu, "buttonRemoveGoldMove", Btn("ButtonRemove", goldMenu.transform, "Remove"));
            Set(goldMenu, "menuTiming", timing);
            Set(timing, "submenuGoldMoves", goldMenu.gameObject);

            var pictos = Obj("SectionPictograms", timing.transform).transform;
            // One knob template serves both pictogram sides.
            var pictoKnob = Prefab("PictoKnob", typeof(Image), typeof(UIEffect), typeof(SliderKnobPicto));
            // Side makes a multi-knob slider with a 1000-wide track and the shared knob.
            SliderMultiKnobPictos Side(string name)
            {
                var side = Obj(name, pictos, typeof(SliderMultiKnobPictos)).GetComponent<SliderMultiKnobPictos>();
                side.track = Area("Track", side.transform, 1000);
                side.knobPrefab = pictoKnob;
                return side;
            }
            var left = Side("PictosLeft");
            var right = Side("PictosRight");
            // The right side goes into the plain sliderPictos field, and the left side has a field
            // of its own.
            Set(timing, "sliderPictos", right);
            Set(timing, "sliderPictosLeft", left);
            var buttonLeft = Tab("ButtonLeft", pictos, "Left", true);
            var buttonRight = Tab("ButtonRight", pictos, "Right", true);
            // The side tabs pass "left" or "right" to SetPictoSide.
            buttonLeft.onClick.AddListener(() => timing.SetPictoSide("left"));
            buttonRight.onClick.AddListener(() => timing.SetPictoSide("right"));
            // The second tab manager pairs each side tab with its slider.
            Set(timing, "tabsPictoSide", Tabs(timingTabs[1], (buttonLeft, left.gameObject), (buttonRight, right.gameObject)));
            // The pictogram button template, with its Image child handed over as pictoSprite.
            var pictoButton = Prefab("Pictogram", typeof(Button), typeof(ButtonPictogram));
            Set(pictoButton.GetComponent<ButtonPictogram>(), "pictoSprite", Add<Image>("Image", pictoButton.transform));
            Set(timing, "prefabPictogram", pictoButton);
            Set(timing, "pictoGrid", Obj("PictoGrid", pictos));
            Set(timing, "inputPictoFinder", Field("InputPictoFinder", pictos));
            // The current pictogram image starts hidden.
            Set(timing, "imageCurrentPictogram", Node("CurrentPictogram", pictos, false, typeof(Image)));
            // The pictograms menu starts hidden and points back to the timing data.
            var pictoMenu = Node("PictogramsMenu", pictos, false, typeof(PictogramsMenu)).GetComponent<PictogramsMenu>();
            Set(pictoMenu, "textTime", Label("TextTime", pictoMenu.transform));
            Set(pictoMenu, "buttonReplace", Btn("ButtonReplace", pictoMenu.transform, "Replace"));
            Set(pictoMenu, "buttonRemovePictogram", Btn("ButtonRemove", pictoMenu.transform, "Remove"));
            Set(pictoMenu, "menuTiming", timing);
            Set(timing, "submenuPictograms", pictoMenu.gameObject);
            // A PictogramPreview object with PictogramControllerCreation, which is not handed to
            // any field here.
            Obj("PictogramPreview", pictos, typeof(PictogramControllerCreation));
            // Two rulers, both named Ruler, one under each timeline section.
            timing.rulerPanels = new[] { Area("Ruler", gold, 1000), Area("Ruler", pictos, 1000) };

            // Each section tab calls EnableMenu with its own id: "timing", "gold_moves" or
            // "pictograms". The lambda captures that element's own s. The pairs come out in the
            // same order, so sections[1] is gold moves and sections[2] is pictograms.
            var sections = new[] { ("ButtonSectionTiming", "Timing", times, "timing"), ("ButtonSectionGoldMoves", "Gold Moves", gold, "gold_moves"), ("ButtonSectionPictograms", "Pictograms", pictos, "pictograms") }
                .Select(s => { var b = Tab(s.Item1, sectionTabs, s.Item2, true); b.onClick.AddListener(() => timing.EnableMenu(s.Item4)); return (b, s.Item3.gameObject); }).ToArray();
            Set(timing, "buttonGoldMoves", sections[1].b);
            Set(timing, "buttonPictograms", sections[2].b);
            // The first tab manager pairs the three section tabs with their sections.
            Set(timing, "tabsSections", Tabs(timingTabs[0], sections));
            Set(files, "menuTimings", timing);

            // Movements tab: beat grid, a timeline per coach, the clip prefabs and the options menu.
            var moves = Node("Movements", menu, false, typeof(MenuTabsManager), typeof(JDMakerMovements)).GetComponent<JDMakerMovements>();
            // Movements reuses the BPM field, the coach count dropdown and the offset, choreo
            // start and choreo end fields, so one field serves both menus.
            Set(moves, "inputBpm", bpm);
            Set(moves, "dropdownCoachesCount", coachesCount);
            Set(moves, "inputStartTime", inputs["offsetInputField"]);
            Set(moves, "inputChoreoStartTime", inputs["choreoStartInputField"]);
            Set(moves, "inputChoreoEndTime", inputs["choreoEndInputField"]);
            Set(moves, "videoPlayer", video);
            Set(moves, "sliderTimeline", timeSlider);
            // The beats and ruler areas, each 1000 wide.
            moves.timelineContainer = Area("Beats", moves.transform, 1000);
            moves.rulerPanel = Area("Ruler", moves.transform, 1000);
            moves.tick1Prefab = tick1;
            moves.tick5Prefab = tick5;
            // The beat template, with a "+" add button.
            var beat = Prefab("Beat", typeof(MovementBeatHandler));
            Set(beat.GetComponent<MovementBeatHandler>(), "buttonAdd", Btn("ButtonAdd", beat.transform, "+"));
            moves.beatPrefab = beat;
            var clip = Prefab("Clip", typeof(Image), typeof(MultiTargetButton), typeof(MovementClipHandler));
            // The clip template's MultiTargetButton is not made through Btn, so its extraTargets
            // is set to an empty array here.
            clip.GetComponent<MultiTargetButton>().extraTargets = new Graphic[0];
            var handler = clip.GetComponent<MovementClipHandler>();
            // The left resize handle is built first, then the right.
            foreach (var (field, isRight) in new[] { ("resizeHandlerLeft", false), ("resizeHandlerRight", true) })
                Set(handler, field, Obj(isRight ? "ResizeRight" : "ResizeLeft", clip.transform, typeof(Image), typeof(MovementClipResizeHandler)).GetComponent<MovementClipResizeHandler>());
            // These labels are named exactly like their fields, for example textTime.
            foreach (var f in new[] { "textTime", "textMotion", "textPunch" }) Set(handler, f, Label(f, clip.transform));
            Set(handler, "outline", Add<Image>("Outline", clip.transform));
            moves.clipPrefab = clip;
            var timelines = Obj("Timelines", moves.transform).transform;
            var coachTabs = Obj("Coaches", moves.transform).transform;
            // Six coach timelines, Coach0 to Coach5, each carrying MovementClipsData.
            var clipsData = Enumerable.Range(0, 6).Select(i => { var t = Area("Coach" + i, timelines, 1000); t.gameObject.AddComponent<MovementClipsData>(); return t.gameObject; }).ToArray();
            var coachButtons = Enumerable.Range(0, 6).Select(i => Tab("ButtonCoach" + i, coachTabs, "Coach " + (i + 1), true)).ToArray();
            Set(moves, "clipsData", clipsData);
            Set(moves, "buttonsCoaches", coachButtons);
            // Zip pairs coach tab i with timeline i, giving six pairs for the Movements tab
            // manager.
            Set(moves, "tabsCoaches", Tabs(moves.GetComponent<MenuTabsManager>(), coachButtons.Zip(clipsData).ToArray()));
            var options = Node("MovementOptions", moves.transform, false, typeof(MovementOptionsMenu)).GetComponent<MovementOptionsMenu>();
            // Six option buttons, each set on the field named from its type, from buttonNormal to
            // buttonDelete.
            foreach (var type in new[] { "Normal", "Gold", "Finish", "Shake", "Freestyle", "Delete" })
                Set(options, "button" + type, Btn("Button" + type, options.transform, type).gameObject);
            Set(moves, "submenuMovements", options.gameObject);
            Set(moves, "buttonCopy", Btn("ButtonCopy", moves.transform, "Copy").gameObject);
            Set(moves, "buttonPaste", Btn("ButtonPaste", moves.transform, "Paste").gameObject);
            Set(moves, "buttonTemplate", Btn("ButtonTemplate", moves.transform, "Template"));
            Set(moves, "saveData", Btn("ButtonSaveMotion", moves.transform, "Save"));
            Set(moves, "saveDataEncrypted", Btn("ButtonSaveMotionEncrypted", moves.transform, "Save + Encrypted"));
            Set(moves, "buttonStartRecording", Btn("ButtonRecord", moves.transform, "Record"));
            // Device options in index order are 0 Phone and 1 Joy-Con; the preview options are 0
            // Fullscreen and 1 Window.
            Set(moves, "deviceType", Choice("DropdownDevice", moves.transform, "Phone", "Joy-Con"));
            Set(moves, "playerPreviewType", Choice("DropdownPreview", moves.transform, "Fullscreen", "Window"));
            // Two blank icons, check and crossmark, told apart only by name.
            Set(moves, "spriteCheck", Icon("check"));
            Set(moves, "spriteCrossmark", Icon("crossmark"));
            var pictogram = Prefab("PictogramPreview", typeof(Image), typeof(Pictogram));
            Set(moves, "pictogram", pictogram);
            // Two preview players; only PlayerWindow gets a ResizeHandle, and it targets the
            // window's own rect.
            foreach (var (field, player, name) in new[] { ("videoPlayerWindow", "playerWindow", "PlayerWindow"), ("videoPlayerFullscreen", "playerFullscreen", "PlayerFullscreen") })
            {
                var go = Obj(name, moves.transform, typeof(VideoPlayerPreview));
                if (name == "PlayerWindow") Add<ResizeHandle>("ResizeHandle", go.transform).targetWindow = (RectTransform)go.transform;
                Set(moves, field, go);
                Set(moves, player, go.GetComponent<VideoPlayerPreview>());
            }

            // The sidebar's manager pairs each project tab with its menu. It is added last, once
            // all four menus exist.
            Tabs(sidebar.gameObject.AddComponent<MenuTabsManager>(), (assetsTab, files.gameObject), (songDataTab, songData.gameObject), (timingTab, timing.gameObject), (trackingTab, moves.gameObject));
            // MenuGroupController's jdMakerTracking holds only the Movements object.
            menu.gameObject.AddComponent<MenuGroupController>().jdMakerTracking = new[] { moves.gameObject };
        }
    }

    /// <summary>What the scene's EventTrigger on the time slider does: pointer down and up reach the transport (scrubbing seeks).</summary>
    public class TimeSliderTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Set when the component is added to the time slider; it must be set before any pointer
        /// event reaches this component.
        /// </summary>
        public JDMakerVideoPlayer transport;
        /// <summary>
        /// Pointer down and up on the slider go straight to the transport's own handlers.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) => transport.OnPointerDown();
        public void OnPointerUp(PointerEventData eventData) => transport.OnPointerUp();
    }
}
