// Settings (sidebar "settings": audio and language, display, interface, storage, credits) and the mashup creator
// (JD Maker panel › "Mashup Creator"), driven through the host's commands as a player would.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using Lean.Localization;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Settings and mashup-creator tests; Restart checks that choices are reloaded from the same
    /// data folder.
    /// </summary>
    public class SettingsTests : GameTest
    {
        /// <summary>
        /// The scene is only started when no host is running, that is on the first call or after
        /// Restart.
        /// </summary>
        string OpenMenu(string sidebarId)
        {
            if (Host == null) Start("GameMenu");
            Run("wait 1");
            // Opens the main menu by event, skipping the title screen.
            MenuEvents.current.DoOpenMenu("main-menu");
            return Run("wait 1\nclick sidebar-" + sidebarId + "\nwait 1\nscreen");
        }

        /// <summary>Quits and starts the game again on the same data folder.</summary>
        void Restart()
        {
            // Engine, tweens and game statics are reset, but the data folder is kept, so the next
            // start reads back what was saved.
            EngineLoop.Reset();
            DG.Tweening.DOTween.Clear();
            typeof(GameTest).GetMethod("ResetGameStatics", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Host = null;
        }

        /// <summary>
        /// Only exceptions whose stack passes through the named classes count; "Class." matches
        /// their method frames.
        /// </summary>
        void NoErrorsIn(params string[] classes) =>
            Assert.DoesNotContain(EngineLoop.Exceptions, e => classes.Any(c => e.StackTrace != null && e.StackTrace.Contains(c + ".")));

        static float Mixer(string name)
        {
            ((AudioMixer)SceneBuilder.Get(Object.FindObjectOfType<MenuOptionsAudioLanguage>(true), "audioMixer")).GetFloat(name, out float db);
            return db;
        }

        [Fact]
        public void VolumeLanguageAndDataFolderHoldAfterRestart()
        {
            Assert.Contains("AudioLanguage/SliderMaster  [slider 1]", OpenMenu("settings"));
            Assert.Contains("TextMaster  \"50%\"", Run("slide SliderMaster 0.5\nscreen"));
            // A slider at 0.5 maps to 20·log10(0.5) ≈ -6.02 dB on the mixer.
            Assert.Equal(-6.02f, Mixer("master"), 2);
            Run("choose DropdownLanguage Spanish");
            Assert.Equal("Fácil", LeanLocalization.GetTranslationText("difficulty-0"));

            string root = Directory.CreateDirectory(Path.Combine(DataPath, "Elsewhere")).FullName;
            string folder = Path.Combine(root, "JDEXE Files");
            // Picking a root makes the data folder "JDEXE Files" inside it.
            string screen = Run("click tab-storage\nwait 1\npick " + root + "\nclick ButtonChangePath\nwait 1\nscreen");
            Assert.Contains("TextFilesPath  \"" + folder + "\"", screen);
            Assert.Contains("\"The file path has been changed correctly.\"", screen);
            Assert.True(Directory.Exists(Path.Combine(folder, "Songs")) && Directory.Exists(Path.Combine(folder, "SongPacks")));   // reloaded from there

            Restart();
            // The new folder is deleted before reopening, so Reload must create Songs and
            // SongPacks again from the saved path.
            Directory.Delete(folder, true);
            screen = OpenMenu("settings");
            Assert.Contains("SliderMaster  [slider 0.5]", screen);
            Assert.Contains("TextMaster  \"50%\"", screen);
            Assert.Equal(-6.02f, Mixer("master"), 2);
            Assert.Contains("DropdownLanguage  [dropdown \"Spanish\"]", screen);
            Assert.Contains("TextFilesPath  \"" + folder + "\"", Run("click tab-storage\nwait 1\nscreen"));
            Assert.Contains("\"The data has been reloaded\"", Run("click ButtonReloadData\nwait 1\nscreen"));
            Assert.True(Directory.Exists(Path.Combine(folder, "Songs")) && Directory.Exists(Path.Combine(folder, "SongPacks")));
            NoErrorsIn("MenuSettings", "MenuOptionsAudioLanguage", "MenuOptionsStorage", "ButtonOptionsComponent");
        }

        [Fact]
        public void DisplayInterfaceAndCreditsChoicesHold()
        {
            OpenMenu("settings");
            Run("click tab-display\nwait 1\nchoose DropdownWindowMode Windowed\nchoose DropdownResolution 1600x900\nchoose DropdownShowFps Yes\n" +
                "choose DropdownMapResolution 480p\nchoose DropdownEffectsQuality Fancy");
            // Pictos start at Yes.
            Assert.Contains("DropdownPictos  [dropdown \"Yes\"]", Run("click tab-interface\nwait 1\nscreen"));   // as the game shows them
            Run("choose DropdownPictos No");
            // The window mode takes effect at once, not only after a restart.
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Contains("Canvas/TextFps  \"FPS\"", Run("screen"));
            Run("click tab-credits\nwait 1\nclick LinkDiscord");
            Assert.Equal("https://discord.example/jdexe", Application.OpenedUrls.Last());

            Restart();
            OpenMenu("settings");
            string screen = Run("click tab-display\nwait 1\nscreen");
            foreach (var shown in new[] { "WindowMode  [dropdown \"Windowed\"]", "Resolution  [dropdown \"1600x900\"]", "ShowFps  [dropdown \"Yes\"]",
                "MapResolution  [dropdown \"480p\"]", "EffectsQuality  [dropdown \"Fancy\"]", "Canvas/TextFps" })
                Assert.Contains(shown, screen);
            Assert.Contains("DropdownPictos  [dropdown \"No\"]", Run("click tab-interface\nwait 1\nscreen"));
            NoErrorsIn("MenuOptionsDisplay", "MenuOptionsInterface", "ButtonLink");
        }

        [Fact]
        public void AVolumeOfZeroSilencesTheMixerInsteadOfMinusInfinity()
        {
            OpenMenu("settings");
            Run("slide SliderMusic 0");
            // 0 would give 20·log10(0) = -∞, so the mixer is set to -80 dB.
            Assert.Equal(-80f, Mixer("music"), 2);
            Restart();
            Assert.Contains("TextMusic  \"0%\"", OpenMenu("settings"));   // and holds after a restart
            Assert.Equal(-80f, Mixer("music"), 2);
        }

        // ----- mashup creator -----

        string OpenCreator()
        {
            OpenMenu("home");
            return Run("click ButtonMashupCreator\nwait 1\nscreen");
        }

        string SaveMetadata(string code, string bpm)
        {
            // Any music file is enough to save metadata; this one is an empty WAV.
            string music = Path.Combine(DataPath, "song.wav");
            File.WriteAllBytes(music, SilentWav());
            return Run($"type InputCodeName {code}\ntype InputSongName Mash Song\ntype InputArtist Mash Artist\ntype InputBpm {bpm}\n" +
                $"pick {music}\nclick ButtonMusicFile\nclick ButtonSaveMetadata\nwait 1\nscreen");
        }

        /// <summary>
        /// A 44-byte PCM WAV header with no samples: mono, 8000 Hz, 8-bit.
        /// </summary>
        static byte[] SilentWav()
        {
            var w = new BinaryWriter(new MemoryStream());
            // 36 is the RIFF size, the 44 bytes minus the 8 of "RIFF" and this field.
            w.Write("RIFF"u8); w.Write(36); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
            // The byte rate 8000 is 8000 Hz × 1 channel × 1 byte, the block align is 1, and the
            // data length is 0.
            w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8); w.Write("data"u8); w.Write(0);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static int Count(string screen, string line) => screen.Split('\n').Count(l => l.Contains(line));

        [Fact]
        public void MashupCreatorSavesMetadataAndProgressWithTheAssignedMoves()
        {
            // Before any metadata is saved, the timeline has nine sections.
            Assert.Equal(9, Count(OpenCreator(), "TimelineSection(Clone)/TextIndex"));
            string screen = SaveMetadata("mymash", "100");
            Assert.Contains("\"Metadata saved\"", screen);
            Assert.Equal(8, Count(screen, "TimelineSection(Clone)/TextIndex"));   // 16 beats at 100 bpm over the 64 s song

            screen = Run("click DialogInfo(Clone)/ButtonConfirm\nclick SectionMoves\nwait 1\nclick MashupMove(Clone)#3\nwait 1\nscreen");
            Assert.Contains("TextMoveName  \"(PREVIEW) Spin Jump\"", screen);
            // Move previews play at the project bpm over 128: 100 / 128 ≈ 0.781.
            Assert.Equal(100f / 128f, Object.FindObjectOfType<MenuMashupCreator>().GetComponentInChildren<UnityEngine.Video.VideoPlayer>().playbackSpeed, 3);
            // Spin Jump (the third move) goes first; hovering the second and pressing Add puts
            // Clap Step next, then the first move is selected too.
            Run("click ButtonSelectMove\nhover MashupMove(Clone)#2\nclick ButtonAdd\nclick MashupMove(Clone)#1\nclick ButtonSelectMove");
            // Erasing the third section leaves two clips.
            screen = Run("hover TimelineSection(Clone)#3\nclick ButtonErase\nwait 1\nscreen");
            Assert.Contains("TextClipName  \"Spin Jump\"", screen);
            Assert.Contains("TextClipName  \"Clap Step\"", screen);
            Assert.Equal(2, Count(screen, "TextClipName"));

            // Saving metadata again over the existing project asks for confirmation.
            Run("click ButtonSaveProgress\nclick SectionMetadata\nwait 1\nclick ButtonSaveMetadata\nwait 1\nclick DialogConfirm(Clone)/ButtonConfirm\nwait 1");
            string folder = Path.Combine(StateDataController.dataPath, "Mashup Projects");
            string project = File.ReadAllText(Path.Combine(folder, "mymash", "mymash_muproject.json"));
            Assert.Contains("\"songName\":\"Mash Song\"", project);
            // Only sections 1 and 2 keep moves after the erase.
            Assert.Contains("\"selectedMoves\":[{\"key\":1,\"value\":\"spinjump\"},{\"key\":2,\"value\":\"clapstep\"}]", project);
            Assert.True(File.Exists(Path.Combine(folder, "mymash", "mymash_music.wav")));
            // The progress file is named after the code name and an 8-character ID from the
            // username.
            string progress = File.ReadAllText(Path.Combine(folder, "mymash_" + StateDataController.UsernameToID(DBManager.username, 8) + ".muproject"));
            Assert.Contains("\"songName\":\"Mash Song\"", progress);
            Assert.Contains("{\"key\":1,\"value\":\"spinjump\"},{\"key\":2,\"value\":\"clapstep\"}", progress);
            NoErrorsIn("MenuMashupCreator", "MashupTimelineSection", "ButtonMashupMove", "ButtonSectionSidebarComponent");
        }

        [Fact]
        public void CodeNameTakesLowercaseLettersAndDigitsAndBpmDigitsOnly()
        {
            OpenCreator();
            // Invalid characters are dropped as typed, and nothing is saved without a music file.
            string screen = Run("type InputCodeName My_Mash 2!\ntype InputBpm 1a2b3c4\nclick ButtonSaveMetadata\nwait 1\nscreen");
            Assert.Contains("InputCodeName  [input \"mymash2\"]", screen);
            // Only digits are kept, and at most three: "1a2b3c4" gives "123".
            Assert.Contains("InputBpm  [input \"123\"]", screen);
            Assert.Contains("\"Select a music file to continue.\"", screen);
            Assert.False(Directory.Exists(Path.Combine(StateDataController.dataPath, "Mashup Projects", "mymash2")));
        }

        [Fact]
        public void EncryptedProgressReadsBack()
        {
            OpenCreator();
            var creator = Object.FindObjectOfType<MenuMashupCreator>();
            // The private encryption fields are set before anything is saved.
            SceneBuilder.Set(creator, "encrypt", true);
            SceneBuilder.Set(creator, "encryptionKey", "k3y");
            SaveMetadata("secret", "90");
            Run("click DialogInfo(Clone)/ButtonConfirm\nclick SectionMoves\nwait 1\nclick MashupMove(Clone)\nclick ButtonSelectMove\nclick ButtonSaveProgress");
            string path = Directory.GetFiles(Path.Combine(StateDataController.dataPath, "Mashup Projects"), "secret_*.muproject").Single();
            // A move name in the encrypted file would mean it was written as plain text.
            Assert.DoesNotContain("armwave", File.ReadAllText(path));
            // Reading back with the same key restores the code name, song name, bpm and move.
            var data = creator.LoadData(path, "k3y");
            Assert.Equal(("secret", "Mash Song", 90, "armwave"), (data.mashupCodeName, data.songName, data.bpm, data.selectedMoves.Single().value));
        }

        [Fact]
        public void PreviewOfAMoveWithoutItsAssetDoesNotThrow()
        {
            OpenCreator();
            // Asks for the preview of a move that has no asset.
            MenuEvents.current.ShowMovePreview("nosuchmove");
            Run("wait 1");
            NoErrorsIn("MenuMashupCreator");
        }
    }
}
