/*
 * Drives the JD Maker menu end to end, as a user would, through the host's command runner
 * (`click`, `type`, `pick`, `wait`, `key`, `screen`) plus direct pointer events. Each test opens
 * the maker, writes or creates a project folder under the test's data path, and opens it. It then
 * edits song data, assets, timing, gold moves, pictograms or movement clips, saves, and checks the
 * files written to disk and the text of the `screen` dump. The helpers share one rule: every
 * project is the folder `mysong` under `Root`, and its files are named after that codename, so
 * `Code` builds every asset path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>JD Maker: chart projects and their assets, timing with gold moves and pictograms, movement clips.</summary>
    public class JdMakerTests : GameTest
    {
        /// <summary>
        /// Projects live in a folder of their own inside the per-test data path, so they are
        /// removed with it in `Dispose`.
        /// </summary>
        string Root => Path.Combine(DataPath, "projects");
        /// <summary>
        /// Every asset file is the codename followed by a suffix, e.g. `Code("_video.mp4")` is
        /// `projects/mysong/mysong_video.mp4`.
        /// </summary>
        string Code(string file) => Path.Combine(Root, "mysong", "mysong" + file);

        /// <summary>A 10 s MP4 (only its `mvhd` duration is read; nothing is decoded).</summary>
        static byte[] Mp4()
        {
            // Three nested boxes with big-endian 32-bit sizes: `ftyp` (8 bytes) at 0, then `moov`
            // (36 bytes) at 8 holding `mvhd` (28 bytes) at 16, which ends exactly at the array's
            // 44 bytes.
            var b = new byte[44];
            // Only the low byte of each box size is written; all three sizes are under 256, so the
            // three zero bytes above it complete the big-endian value.
            void Box(int at, int size, string type) { b[at + 3] = (byte)size; for (int i = 0; i < 4; i++) b[at + 4 + i] = (byte)type[i]; }
            Box(0, 8, "ftyp");
            Box(8, 36, "moov");
            Box(16, 28, "mvhd");
            b[39] = 1;    // timescale
            b[43] = 10;   // duration
            return b;
        }

        /// <summary>
        /// The role is set after `Start`, and the sidebar click comes last; the non-VIP test shows
        /// that the sidebar click is where the role is checked.
        /// </summary>
        void OpenJdMaker(string role = "vip")
        {
            Start("GameMenu");
            DBManager.playerType = role;
            ((GameObject)SceneBuilder.Shared["menuController"]).SetActive(true);
            Directory.CreateDirectory(Root);
            // The first `wait 1` lets the menu scene settle before the click; the second lets the
            // maker menu open before the test goes on.
            Run("wait 1\nclick sidebar-jd-maker\nwait 1");
        }

        /// <summary>A project folder as a chart maker keeps it: song data (120 bpm), video, music, pictograms.</summary>
        void WriteProject(int coaches = 1, string data = null)
        {
            // Creating `pictograms` also creates the project folder, so the file writes below have
            // a parent; one test deletes this folder again afterwards.
            Directory.CreateDirectory(Path.Combine(Root, "mysong", "pictograms"));
            // At 120 bpm one beat is 60 / 120 = 0.5 s, the value that the transport, gold-move and
            // movement tests rely on.
            File.WriteAllText(Path.Combine(Root, "mysong", "songdata.json"), SongFiles.SongData("mysong", coaches));
            File.WriteAllBytes(Code("_video.mp4"), Mp4());
            // The music is 64 zero bytes; the tests only check that the file is found and a clip
            // is assigned, not that it sounds.
            File.WriteAllBytes(Code("_music.wav"), new byte[64]);
            foreach (var picto in new[] { "clap", "wave" }) File.WriteAllBytes(Path.Combine(Root, "mysong", "pictograms", picto + ".png"), SongFiles.Png(8, 8));
            // Without `data`, the project has no data file, and the maker starts from empty
            // timelines.
            if (data != null) File.WriteAllText(Code("_data.json"), data);
        }

        /// <summary>
        /// Returns the `screen` dump taken after loading, so callers can assert on messages such as
        /// the one for a folder without a project.
        /// </summary>
        string OpenProject(string folder = "mysong") => Run("pick " + Path.Combine(Root, folder) + "\nclick ButtonLoadProject\nwait 1\nscreen");

        /// <summary>
        /// Sends a right-button click straight to the object's click handlers, which is how the
        /// context menus for knobs and clips are opened.
        /// </summary>
        static void RightClick(GameObject go) =>
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);

        static Transform Find(string path) => GameHost.Find(path).transform;

        /// <summary>Plays the video (Space) for some seconds, then pauses it (Space).</summary>
        void Play(float seconds) => Run("key Space\nwait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\nkey Space");

        /// <summary>
        /// Only exceptions whose text names a maker-related type fail the test; exceptions that
        /// `EngineLoop` collected from other parts of the game are ignored.
        /// </summary>
        void AssertNoJdMakerExceptions() =>
            Assert.DoesNotContain(EngineLoop.Exceptions, e => System.Text.RegularExpressions.Regex.IsMatch(e.ToString(), "JdMaker|JDMaker|ImportFiles|Slider|Movement|Picto|GoldMove|ButtonTab|MenuTabsManager"));

        /// <summary>
        /// A ready-made data file: choreography from 1 s to 9 s, song end at 9.5 s, gold moves
        /// prepare at 3 s and explode at 4 s, clap on the right at 2 s and wave on the left at 5 s.
        /// </summary>
        const string Data = "{\"song\":[{\"videoStartTime\":0,\"songOffset\":0,\"choreoStartTime\":1,\"choreoEndTime\":9,\"songEndTime\":9.5}]," +
            "\"goldMoves\":[{\"animationType\":\"prepare\",\"pitch\":1,\"time\":3},{\"animationType\":\"explode\",\"pitch\":1,\"time\":4}]," +
            "\"pictograms\":[{\"pictogramName\":\"clap\",\"time\":2}],\"pictogramsLeft\":[{\"pictogramName\":\"wave\",\"time\":5}]}";

        // ----- job 28: projects and assets -----

        [Fact]
        public void CreatedProjectImportsCoverMusicAndCoachImagesAndListsThemInFilesAndAssets()
        {
            OpenJdMaker();
            var source = Path.Combine(DataPath, "source");
            Directory.CreateDirectory(source);
            File.WriteAllBytes(Path.Combine(source, "cover.png"), SongFiles.Png(64, 36));
            File.WriteAllBytes(Path.Combine(source, "coach.png"), SongFiles.Png(32, 32));
            File.WriteAllBytes(Path.Combine(source, "song.wav"), new byte[64]);

            // Creating a project is a chain: pick the root, confirm it, type a codename, then
            // create, which writes `mysong` under `Root`.
            Run($"click ButtonCreateProject\npick {Root}\nclick ButtonSelectRoot\ntype InputSongCodename mysong\nclick ButtonCodenameCreate\nwait 1");
            Run("click ButtonSongData");
            PointerInput.Choose(GameHost.Find("DropdownCoachesCount"), "3");
            // Each import picks a source file first, then clicks the slot button that copies it
            // into the project under its codename name.
            Run($"click ButtonAssets\nclick ButtonImportFiles\npick {source}/cover.png\nclick ButtonCover\nwait 1\npick {source}/song.wav\nclick ButtonMusic\nwait 1");
            Run($"pick {source}/coach.png\nclick ButtonCoach2\nwait 1\nclick ButtonRefresh\nwait 1");

            string screen = Run("screen");
            // The cover is imported from a PNG but listed as `mysong_cover.jpg`, so the import
            // converts it rather than copying it.
            Assert.Contains("mysong_cover.jpg: <color=green>OK</color>", screen);
            Assert.Contains("mysong_music.wav: <color=green>OK</color>", screen);
            Assert.Contains("mysong_coach_2.png: <color=green>OK</color>", screen);
            Assert.Contains("mysong_title.(.png) : <color=red>Not found</color>", screen);
            // `ButtonCoach2` opens the dialog titled "Coach 3" and writes `mysong_coach_2.png`, so
            // the slot buttons and file names count from 0 while the dialog title counts from 1.
            Assert.Equal("file: Import Coach 3", SFB.StandaloneFileBrowser.Opened.Last());
            var cover = new Texture2D(2, 2);
            cover.LoadImage(File.ReadAllBytes(Code("_cover.jpg")));
            // The 64×36 source is resized to 1280×720 on import; the preview cover below shows
            // that same 1280-wide texture.
            Assert.Equal((1280, 720), (cover.width, cover.height));
            Assert.NotNull(Find("Video/Music").GetComponent<AudioSource>().clip);
            Assert.Equal(1280, Find("SongPreview/Cover").GetComponent<Image>().sprite.texture.width);
            var coachImages = Find("FilesAndAssets/CoachImages");
            // With three coaches, the first two slots keep their default sprite, and only the
            // third, index 2, holds the imported image, whose sprite has an empty name.
            Assert.Equal(new[] { "default_coach_0", "default_coach_0", "" }, Enumerable.Range(0, 3).Select(i => coachImages.GetChild(i).GetComponent<Image>().sprite.name));
            Assert.Equal(1024, coachImages.GetChild(2).GetComponent<Image>().sprite.texture.width);
            AssertNoJdMakerExceptions();
        }

        [Theory]
        [InlineData("{\"songdata\":[")]
        [InlineData("{\"songdata\":[]}")]
        public void SongPreviewFinishesLoadingWhenTheRefreshedSongdataIsBrokenOrEmpty(string songdata)
        {
            // The project is opened first, so the refresh below replaces a valid song preview with
            // a broken or empty one.
            OpenJdMaker();
            WriteProject();
            OpenProject();
            int loaded = 0;
            // Subscribed after the project is opened, so only loads triggered by the refresh are
            // counted.
            MenuEvents.current.onLoadNextSong += () => loaded++;
            File.WriteAllText(Path.Combine(Root, "mysong", "songdata.json"), songdata);
            Run("click ButtonRefresh\nwait 1");

            // Exactly one load must follow the refresh, for both truncated JSON and an empty
            // `songdata` list.
            Assert.Equal(1, loaded);
            AssertNoJdMakerExceptions();
        }

        [Fact]
        public void SongDataTabSavesTheSongdataTheProjectReadsBack()
        {
            OpenJdMaker();
            Run($"click ButtonCreateProject\npick {Root}\nclick ButtonSelectRoot\ntype InputSongCodename mysong\nclick ButtonCodenameCreate\nwait 1");
            // The typed bpm of 96 gives a beat of 60 / 96 = 0.625 s, the value asserted for
            // `TextTimeBeat` below.
            Run("click ButtonSongData\ntype InputSongName My Song\ntype InputArtist Me\ntype InputBpm 96");
            PointerInput.Choose(GameHost.Find("DropdownCoachesCount"), "2");
            // Saving shows a confirmation dialog; the refresh on the assets tab then re-reads the
            // new `songdata.json`.
            Run("click ButtonSave\nwait 1\nclick ButtonConfirm\nclick ButtonAssets\nclick ButtonRefresh\nwait 1");

            var song = JsonUtility.FromJson<BundleSongsReader.SongList>(File.ReadAllText(Path.Combine(Root, "mysong", "songdata.json"))).songdata[0];
            Assert.Equal(("mysong", "My Song", "Me", 96, 2), (song.songCodeName, song.songName, song.artist, song.bpm, song.players));
            string screen = Run("screen");
            Assert.Contains("songdata.json: <color=green>OK</color>", screen);
            Assert.Contains("Motiondata1  \"mysong_motiondata_1.json: <color=red>Not found</color>\"", screen);
            Assert.Contains("TextTimeBeat  \"0.625 seconds\"", screen);
            Assert.Contains("SongPreview/TitleHolder/Title  \"My Song\"", screen);
            AssertNoJdMakerExceptions();
        }

        [Fact]
        public void AProjectWithoutSongdataOpenedAfterAnotherSavesItsOwnCoachCount()
        {
            OpenJdMaker();
            WriteProject(coaches: 3);
            Directory.CreateDirectory(Path.Combine(Root, "other"));
            // Opening the three-coach project first loads a coach count of 3; `other` has no
            // songdata of its own.
            OpenProject();
            OpenProject("other");
            // Saves `other` straight away, without touching the coach dropdown.
            Run("click ButtonSongData\nclick ButtonSave\nwait 1\nclick ButtonConfirm");

            var song = JsonUtility.FromJson<BundleSongsReader.SongList>(File.ReadAllText(Path.Combine(Root, "other", "songdata.json"))).songdata[0];
            // The save writes one player, not the three left over from the previous project.
            Assert.Equal(1, song.players);
        }

        [Fact]
        public void NonVipPlayerStaysOutOfTheJdMakerFromEitherSidebar()
        {
            // With the "normal" role, the main sidebar click must not open the maker.
            OpenJdMaker("normal");
            Assert.DoesNotContain("MenuJDMaker", Run("screen"));
            // The compact sidebar is a second entry point, and the role check must hold there too.
            MenuEvents.current.DoEnableSidebar("compact");   // as a song's page does
            string screen = Run("click ButtonConfirm\nwait 1\nclick SidebarCompact/sidebar-jd-maker\nwait 1\nscreen");
            Assert.Contains("DialogInfo(Clone)/Message  \"This menu is exclusive for VIP members", screen);
            Assert.DoesNotContain("MenuJDMaker", screen);
            // The maker exists in the canvas but stays inactive, which
            // `GetComponentsInChildren(true)` can still find.
            Assert.False(GameObject.Find("Canvas").GetComponentsInChildren<MenuJDMaker>(true).Single().gameObject.activeSelf);
        }

        [Fact]
        public void CodenameIsCleanedAndBadOrTakenNamesAreRefused()
        {
            OpenJdMaker();
            Directory.CreateDirectory(Path.Combine(Root, "taken"));
            Directory.CreateDirectory(Path.Combine(Root, "My Song"));
            Run("click ButtonCreateProject\ntype InputDirectoryRoot " + Path.Combine(Root, "missing") + "\nclick ButtonDirectoryNext");
            Assert.Contains("Selected Directory does not exist", Run("screen"));
            // The typed text is lowercased, and the space, dash and "!" are dropped, leaving
            // "mysong2".
            Run($"pick {Root}\nclick ButtonSelectRoot\ntype InputSongCodename My Song-2!");
            Assert.Contains("InputSongCodename  [input \"mysong2\"]", Run("screen"));
            // A name with nothing left after cleaning disables the create button.
            Run("type InputSongCodename !?");
            Assert.Contains("ButtonCodenameCreate  [button disabled]", Run("screen"));
            // `taken` already exists under the root, so creation is refused with a message instead
            // of reusing the folder.
            Run("type InputSongCodename taken\nclick ButtonCodenameCreate");
            Assert.Contains("Project with this codename already exists in the same path", Run("screen"));
            Run("click ButtonCodenameClose");
            Assert.Contains("No project was found in the selected folder", OpenProject("My Song"));
            // After all the refusals, only the two folders made by the test exist, so no rejected
            // name created a folder.
            Assert.Equal(new[] { "taken", "My Song" }.OrderBy(n => n), Directory.GetDirectories(Root).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void TransportPlaysPausesWithSpaceAndBeatsFollowTheBpm()
        {
            OpenJdMaker();
            WriteProject();
            OpenProject();
            var beats = new List<int>();
            // `onBeat` passes the beat index, which the assertion below expects to cycle through
            // four counts.
            GameEvents.current.onBeat += beats.Add;
            // Plays from 0 s to 2.1 s; in the 10 s video that is a slider value of 2.1 / 10 =
            // 0.21.
            Play(2.1f);
            string screen = Run("wait 1\nscreen");
            // The extra `wait 1` happens while paused, so position and slider stay where the pause
            // left them.
            Assert.Contains("TimeSlider  [slider 0.21]", screen);
            Assert.Contains("TimeElapsed  \"00:02.1", screen);
            Assert.Contains("TextTimeBeat  \"0.5 seconds\"", screen);
            // Five beats at 0.5 s spacing fit into 2.1 s of play, and the index wraps from 3 back
            // to 0.
            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, beats);
        }

        // ----- job 29: timing, gold moves, pictograms -----

        [Fact]
        public void TimingGoldMovesAndPictogramsAreSavedToTheDataFileAndAnEncryptedCopy()
        {
            OpenJdMaker();
            WriteProject();
            OpenProject();
            // Choreography times are typed as minutes:seconds.milliseconds, which is the format
            // the data file is checked against below (1.5 and 9).
            Run("click ButtonTimeSettings\nwait 1\ntype InputChoreoStart 00:01.500\ntype InputChoreoEnd 00:09.000\nclick ButtonSectionGoldMoves");
            // The playhead is at 2 s for the first gold move, then at 2 + 3 = 5 s for the second.
            Play(2);
            Run("click ButtonAddGoldMove");
            Play(3);
            // The second knob, index 1, is the move at 5 s; its menu shows that time, and
            // `ButtonPrepare` changes its type from the default `explode` to `prepare`.
            Run("click ButtonAddGoldMove");
            var knobs = Find("GoldMovesTimeline/Track");
            RightClick(knobs.GetChild(1).gameObject);
            Assert.Contains("GoldMovesMenu/TextTime  \"Time: 00:05.0", Run("wait 1\nscreen"));
            Run("click ButtonPrepare");

            Run("click ButtonSectionPictograms\nwait 1");
            var grid = Find("PictoGrid");
            // The playhead is still at 5 s, so grid picture 0 (clap) is placed at 5 s on the right
            // track.
            PointerInput.Click(grid.GetChild(0).gameObject);
            Play(1);
            PointerInput.Click(grid.GetChild(1).gameObject);
            // After one more second of play, wave goes on the right track at 6 s; `ButtonLeft`
            // switches the track, so the next click places wave on the left track at 6 s as well.
            Run("click ButtonLeft");
            PointerInput.Click(grid.GetChild(1).gameObject);
            // The encrypted save writes both the plain data file and a copy in `Encrypted Files`.
            Run("click ButtonSaveEncrypted\nwait 1");

            var data = JObject.Parse(File.ReadAllText(Code("_data.json")));
            Assert.Equal(1.5f, (float)data["song"][0]["choreoStartTime"]);
            Assert.Equal(9f, (float)data["song"][0]["choreoEndTime"]);
            Assert.Equal(new[] { "explode", "prepare" }, data["goldMoves"].Select(g => (string)g["animationType"]));
            Assert.Equal(new[] { 2.0, 5.0 }, data["goldMoves"].Select(g => System.Math.Round((double)g["time"], 1)));
            // Times are rounded because playback stops near, not exactly on, the whole second.
            Assert.Equal(new[] { "clap@5", "wave@6" }, data["pictograms"].Select(p => p["pictogramName"] + "@" + System.Math.Round((double)p["time"])));
            Assert.Equal("wave@6", data["pictogramsLeft"].Select(p => p["pictogramName"] + "@" + System.Math.Round((double)p["time"])).Single());
            string encrypted = File.ReadAllText(Path.Combine(Root, "mysong", "Encrypted Files", "mysong_data.json"));
            // `EncryptDecryptJson` turns the encrypted copy back into the plain file's exact text,
            // so the same function serves both directions.
            Assert.Equal(File.ReadAllText(Code("_data.json")), StateDataController.EncryptDecryptJson(encrypted));
            Assert.Contains("Data file exported successfully!", Run("screen"));
            AssertNoJdMakerExceptions();
        }

        [Fact]
        public void DataFileLoadsBackIntoTheTimelinesAndKnobsCanBeRetypedAndRemoved()
        {
            OpenJdMaker();
            WriteProject(data: Data);
            OpenProject();
            string screen = Run("click ButtonTimeSettings\nwait 1\nscreen");
            Assert.Contains("InputChoreoStart  [input \"00:01.000\"]", screen);
            Assert.Contains("InputSongEnd  [input \"00:09.500\"]", screen);
            Assert.Contains("mysong_data.json: <color=green>OK</color>", Run("click ButtonAssets\nscreen"));
            Run("click ButtonTimeSettings\nclick ButtonSectionGoldMoves\nwait 1");
            var knobs = Find("GoldMovesTimeline/Track");
            // Knobs are created in the data file's order, and each knob's sprite is named after
            // its animation type.
            Assert.Equal(new[] { "prepare", "explode" }, Enumerable.Range(0, knobs.childCount).Select(i => knobs.GetChild(i).GetComponent<Image>().sprite.name));

            // The new explode move at 7 s is appended after the two loaded ones, so child 0 is
            // still the prepare move at 3 s.
            Object.FindObjectOfType<JdMakerTimingData>().AddGoldMoveAtTime("explode", 7f);
            // Removing child 0 removes prepare@3, leaving explode@4 and explode@7.
            RightClick(knobs.GetChild(0).gameObject);
            Run("wait 0.1\nclick GoldMovesMenu/ButtonRemove\nclick ButtonSectionPictograms\nwait 1");
            RightClick(Find("PictosRight/Track").GetChild(0).gameObject);
            // The only right-track pictogram is clap@2; removing it empties `pictograms`, while
            // the left track's wave is untouched.
            Run("wait 0.1\nclick PictogramsMenu/ButtonRemove\nclick ButtonSaveData\nwait 1\nclick ButtonConfirm\nwait 1");

            var data = JObject.Parse(File.ReadAllText(Code("_data.json")));
            // The list is checked in saved order: the loaded explode@4 first, then the added one
            // at 7 s.
            Assert.Equal(new[] { "explode@4", "explode@7" }, data["goldMoves"].Select(g => g["animationType"] + "@" + System.Math.Round((double)g["time"])));
            Assert.Empty(data["pictograms"]);
            Assert.Equal("wave", (string)data["pictogramsLeft"][0]["pictogramName"]);
            AssertNoJdMakerExceptions();
        }

        [Fact]
        public void AProjectWithoutAPictogramsFolderOpensAndSavesItsGoldMoves()
        {
            OpenJdMaker();
            // Cuts the data file just before the pictogram keys and closes the object, leaving
            // only `song` and `goldMoves`.
            WriteProject(data: Data.Substring(0, Data.IndexOf(",\"pictograms\"")) + "}");
            // The test needs both the pictogram folder and the pictogram keys to be absent.
            Directory.Delete(Path.Combine(Root, "mysong", "pictograms"), true);
            OpenProject();
            Run("click ButtonTimeSettings\nwait 1\nclick ButtonSectionGoldMoves\nwait 1");
            Assert.Equal(2, Find("GoldMovesTimeline/Track").childCount);
            Run("click ButtonSaveData\nwait 1\nclick ButtonConfirm\nwait 1");

            var data = JObject.Parse(File.ReadAllText(Code("_data.json")));
            Assert.Equal(new[] { "prepare@3", "explode@4" }, data["goldMoves"].Select(g => g["animationType"] + "@" + System.Math.Round((double)g["time"])));
            AssertNoJdMakerExceptions();
        }

        // ----- job 30: movements -----

        [Fact]
        public void MovementClipsAreAddedMovedResizedRetypedSavedAndFoundAgainOnReopen()
        {
            OpenJdMaker();
            WriteProject(data: Data);
            OpenProject();
            Run("click ButtonTracking\nwait 1");
            var beats = Find("Movements/Beats");
            // Beat children are 0.5 s apart, so beats 2, 6 and 10 add one-beat clips at 1 s, 3 s
            // and 5 s.
            foreach (var beat in new[] { 2, 6, 10 }) PointerInput.Click(beats.GetChild(beat).Find("ButtonAdd").gameObject);
            Run("wait 1");
            var clips = Find("Timelines/Coach0");
            // Per the existing comments, 100 pixels is two beats and 50 pixels one beat.
            PointerInput.Drag(clips.GetChild(2).gameObject, new Vector2(100, 0));        // two beats later: 5 s to 6 s
            PointerInput.Drag(clips.GetChild(0).Find("ResizeRight").gameObject, new Vector2(50, 0)); // three beats long
            RightClick(clips.GetChild(1).gameObject);
            // The clip at 3 s, child 1, becomes the gold move before the motion data is saved.
            Run("wait 0.1\nclick ButtonGold\nclick ButtonSaveMotion\nwait 1");
            // The first clip runs from 1 s for 1.5 s, so after `wait 2` the playhead is expected
            // at 2.5 s, where the clip ends.
            PointerInput.Click(clips.GetChild(0).gameObject);                              // seeks to the clip and plays it through
            Assert.Contains("TimeElapsed  \"00:02.5", Run("wait 2\nscreen"));

            var saved = File.ReadAllText(Code("_motiondata_0.json"));
            var motion = JObject.Parse(saved);
            // Each entry reads type@start+duration: the resized first clip, the gold clip, and the
            // clip dragged from 5 s to 6 s.
            Assert.Equal(new[] { "normal@1+1.5", "gold@3+1", "normal@6+1" }, motion["beatTimes"].Select(b => b["movementType"] + "@" + (double)b["beatTime"] + "+" + (double)b["duration"]));
            Assert.Equal(new[] { 1.0, 3.0, 6.0 }, motion["movementsData"].Select(m => (double)m["movementTime"]));

            Run("click ButtonAssets");
            OpenProject();
            string screen = Run("click ButtonTracking\nwait 1\nscreen");
            Assert.Equal(3, clips.childCount);
            Assert.Contains("Coach0/Clip(Clone)/textTime  \"<b>00:06.000</b>", screen);
            Assert.Contains("mysong_motiondata_0.json: <color=green>OK</color>", Run("click ButtonAssets\nscreen"));
            AssertNoJdMakerExceptions();
        }

        [Fact]
        public void BeatGridIsBuiltWhenTheBpmFieldIsNotAWholeNumber()
        {
            OpenJdMaker();
            WriteProject(data: Data);
            OpenProject();
            // 120.5 cannot be parsed as a whole number, yet the grid must still be built.
            Run("click ButtonSongData\ntype InputBpm 120.5\nclick ButtonTracking\nwait 1");
            // At roughly 0.5 s a beat, the 10 s video holds 20 beats.
            Assert.Equal(20, Find("Movements/Beats").childCount);
        }

        [Fact]
        public void TypedSlideSeeksAndAClipIsRetypedByRightClickAndDragged()
        {
            OpenJdMaker();
            WriteProject(data: Data);
            OpenProject();
            // Sliding to 0.5 of the 10 s video seeks to 5 s, and one second of play ends at 6 s.
            Run("slide TimeSlider 0.5");
            Play(1);
            // The exact `00:06.000` shows that the typed slide moved the playhead.
            Assert.Contains("TimeElapsed  \"00:06.000\"", Run("screen"));
            // The `rightclick` and `drag` commands do through the runner what `RightClick` and
            // `PointerInput.Drag` do elsewhere.
            Run("click ButtonTracking\nwait 1\nclick Beat(Clone)/ButtonAdd#3\nwait 1\nrightclick Coach0/Clip(Clone)\nwait 0.1\nclick ButtonGold\ndrag Coach0/Clip(Clone) 100 0");
            var clip = Find("Coach0/Clip(Clone)").GetComponent<ClipData>();
            // The clip takes the gold type from the right-click menu, and the 100-pixel drag moves
            // its start two beats later, to 2 s.
            Assert.Equal(("gold", 2f), (clip.moveType, clip.startTime));
        }

        [Fact]
        public void PhoneMotionIsRecordedIntoTheClipWhileTheVideoPlays()
        {
            OpenJdMaker();
            WriteProject(data: Data);
            OpenProject();
            Run("click ButtonTracking\nwait 1");
            // Adds the one-beat clip from 1 s to 2 s, and recording fills that clip.
            PointerInput.Click(Find("Movements/Beats").GetChild(2).Find("ButtonAdd").gameObject);   // 1 s to 2 s
            // Recording starts playback; after 1.2 s the playhead is inside the clip, so the
            // samples below are recorded into it.
            Run("click ButtonRecord\nwait 1.2");
            // Two samples, 2 and 4, are sent 0.3 s apart, so their average is (2 + 4) / 2 = 3.
            GameDevicesEvents.current.DoReceiveMovementData(2f, "phone1");
            Run("wait 0.3");
            GameDevicesEvents.current.DoReceiveMovementData(4f, "phone1");
            // The status checks below count time from the last sample.
            string screen = Run("wait 0.7\nscreen");
            Assert.Contains("PlayerFullscreen/imageDeviceStatus  <check>", screen);
            Assert.Contains("textMotion  \"<color=yellow>3.000</color>\"", screen);
            Assert.Contains("textPunch  \"<color=yellow>1.5", screen);
            // 0.7 + 1.1 = 1.8 s after the last sample the phone is still shown as connected; after
            // another 0.3 s (2.1 s) it is not.
            Assert.Contains("<check>", Run("wait 1.1\nscreen"));                 // the phone counts as connected for 2 s
            Assert.Contains("imageDeviceStatus  <crossmark>", Run("wait 0.3\nscreen"));
            Run("key Space\nclick ButtonSaveMotionEncrypted\nwait 1");
            // The saved clip keeps the average of the two samples as its motion value.
            Assert.Equal(3f, (float)JObject.Parse(File.ReadAllText(Code("_motiondata_0.json")))["movementsData"][0]["motionAverage"]);
        }

        [Fact]
        public void SavedEncryptedMotionDataIsReadBackByTheGamesMotionReader()
        {
            OpenJdMaker();
            WriteProject(data: Data);
            OpenProject();
            // The template fills the coach timeline with clips after confirmation, and the reader
            // must see as many beats as there are clips.
            Run("click ButtonTracking\nwait 1\nclick ButtonTemplate\nclick ButtonConfirm\nwait 1");
            var clips = Find("Timelines/Coach0");
            RightClick(clips.GetChild(0).gameObject);
            Run("wait 0.1\nclick ButtonGold\nclick ButtonSaveMotionEncrypted\nwait 1");

            string encrypted = File.ReadAllText(Path.Combine(Root, "mysong", "Encrypted Files", "mysong_motiondata_0.json"));
            // Packs the encrypted motion file into a song zip under the data path, as an installed
            // song would ship it.
            string zip = SongFiles.Zip(Path.Combine(DataPath, "Songs"), "mysong", new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData("mysong")),
                ["mysong_motiondata_0.json"] = SongFiles.Text(encrypted),
            });
            // With no asset bundle and a zip path set, the motion reader loads `mysong` from the
            // zip written above.
            StateDataController.songCodeNameToAssetBundle["mysong"] = null;
            StateDataController.songCodeNameToZipPath["mysong"] = zip;
            var reader = new GameObject("Card").AddComponent<MotionDataReader>();
            // Coach "0" selects `mysong_motiondata_0.json` inside the zip.
            reader.SetSongToLoad("mysong", "0");

            Assert.Equal(clips.childCount, reader.jdMotionData.beatTimes.Length);
            Assert.True(reader.jdMotionData.beatTimes.Length >= 6);
            Assert.Equal(1, reader.GetTotalGoldMoves());
            // The first beat time matches the first clip's start to three decimal places, so times
            // survive encryption and reading.
            Assert.Equal(clips.GetChild(0).GetComponent<ClipData>().startTime, reader.jdMotionData.beatTimes[0].beatTime, 3);
        }
    }
}
