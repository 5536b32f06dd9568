/*
 * End-to-end tests of the song library and its menu pages, run through the script runner, with
 * each screen read back as text lines. InstallSongs writes three songs into the songs folder, and
 * Menu must come next: it starts the menu, makes and saves a profile, reloads the songs and opens
 * a sidebar page. Catalogue writes JSON files under server/ before StartServers, so the home rows,
 * leaderboard and season can be checked online and offline. The carousel tests build a
 * SongListController by hand with SceneBuilder instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Tests
{
    /// <summary>The installed library, the songs grid and its previews, search, the home screen and the song info page.</summary>
    public class SongsTests : GameTest
    {
        string SongsFolder => Path.Combine(DataPath, "JDEXE Files", "Songs");

        /// <summary>Two zip songs (beta is VIP) and a bundle song with a video preview.</summary>
        void InstallSongs()
        {
            // alpha has difficulty 2 (the preview expects "Hard"), two moves with one gold, a
            // cover and a preview WAV.
            SongFiles.Zip(SongsFolder, "alpha", new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData("alpha", difficulty: 2)),
                ["alpha_motiondata_0.json"] = SongFiles.Text(SongFiles.MotionData("normal", "gold")),
                ["alpha_musicpreview.wav"] = SongFiles.Wav(),
                ["alpha_cover.png"] = SongFiles.Png(8, 8),
            });
            // beta is VIP, is tagged rock so a "pop" search leaves it out, and has no cover.
            SongFiles.Zip(SongsFolder, "beta", new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData("beta", tags: "\"rock\"", vip: true)),
                ["beta_motiondata_0.json"] = SongFiles.Text(SongFiles.MotionData("normal")),
                ["beta_musicpreview.wav"] = SongFiles.Wav(),
            });
            // gamma is a bundle tagged pop and dance with three moves ending in a finish; its
            // video preview entry is just the text "video", yet the preview test expects a clip
            // named gamma_videopreview to play.
            SongFiles.Bundle(SongsFolder, "gamma", new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData("gamma", tags: "\"pop\",\"dance\"")),
                ["gamma_motiondata_0.json"] = SongFiles.Text(SongFiles.MotionData("normal", "normal", "finish")),
                ["gamma_musicpreview.wav"] = SongFiles.Wav(),
                ["gamma_videopreview.mp4"] = SongFiles.Text("video"),
            });
        }

        /// <summary>The menu scene with a profile and the songs loaded, at the main menu (home first).</summary>
        GameData Menu(string sidebar = "songs")
        {
            Start("GameMenu");
            Run("wait 1");
            // A new profile is made only when none exists, so after the simulated restart in the
            // favourites test the saved profile and its favourite are kept.
            if (!DataPersistanceManager.instance.HasGameData()) DataPersistanceManager.instance.NewGame();
            DataPersistanceManager.instance.SaveGame();
            MenuEvents.current.ReloadSongs();
            MenuEvents.current.DoGoMenu("main-menu", "");
            // The sidebar button defaults to the songs page; the home-row tests pass "home".
            Run("wait 1\nclick sidebar-" + sidebar + "\nwait 1");
            // Returns the live profile; tests change its fields and then call SaveGame.
            return DataPersistanceManager.instance.GetCurrentGameData();
        }

        /// <summary>A pointer click on the cover of that song under a holder (covers share one name).</summary>
        void Click(string code, string holder)
        {
            // Covers under every holder are named SongCover(Clone), so the cover is picked by song
            // code and parent name; First throws when no cover matches.
            var cover = Object.FindObjectsOfType<ButtonSongInfoSetter>().First(c => c.songCodeName == code && c.transform.parent.name == holder);
            UnityEngine.EventSystems.PointerInput.Click(cover.gameObject);
            Run("wait 0.1");
        }

        /// <summary>
        /// Reads the preview controller's musicPreviewSource field through SceneBuilder.Get.
        /// </summary>
        static AudioSource Music(string preview) => (AudioSource)SceneBuilder.Get(GameHost.Find(preview).GetComponent<PreviewPlayerController>(), "musicPreviewSource");

        void Catalogue(string name, string json)
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "server", "catalog"));
            // scores.json goes straight under server/, every other file under server/catalog/; the
            // catalog folder is created either way.
            File.WriteAllText(Path.Combine(DataPath, "server", name == "scores" ? "" : "catalog", name + ".json"), json);
        }

        /// <summary>
        /// One catalogue item; order is written as a JSON string, not a number.
        /// </summary>
        static string Entry(string code, string type = "normal", string age = "all", int order = 1) =>
            $"{{\"codename\":\"{code}\",\"songname\":\"{code} song\",\"artist\":\"The Artist\",\"status\":\"active\",\"type\":\"{type}\",\"agetype\":\"{age}\",\"order\":\"{order}\"}}";

        [Fact]
        public void LibraryListsEveryInstalledSongAndReportsAnUnreadableOne()
        {
            InstallSongs();
            // These files carry the .zip and .bundle names but hold plain text; each must produce
            // its own error line while the three good songs still load.
            File.WriteAllText(Path.Combine(SongsFolder, "broken.zip"), "not a zip");
            File.WriteAllText(Path.Combine(SongsFolder, "broken.bundle"), "not a bundle");
            Menu();
            string screen = Run("wait 1\nscreen");

            foreach (var code in new[] { "alpha", "beta", "gamma" })
                Assert.Contains($"MenuSongs/SongList/Songs/SongCover(Clone)/Title/Text  \"{code} song\"", screen);
            Assert.Contains("Errors were found in this bundle/zip file:\nbroken.zip", screen);
            Assert.Contains("Errors were found in this bundle/zip file:\nbroken.bundle", screen);
            Assert.Contains("Songs/ButtonAddSongs(Clone)/Text  \"Add songs\"", screen);
            // movesCount holds one count per coach: alpha's two beats and gamma's three.
            Assert.Equal(new[] { 2 }, StateDataController.songs["alpha"].movesCount);
            Assert.Equal(new[] { 3 }, StateDataController.songs["gamma"].movesCount);
            Assert.True(StateDataController.songs["beta"].isVipSong);
            // No exception caught by the frame loop may come from the bundle reader or the cover
            // setter.
            Assert.DoesNotContain(EngineLoop.Exceptions, e => e.StackTrace.Contains("BundleSongsReader") || e.StackTrace.Contains("ButtonSongInfoSetter"));
        }

        [Fact]
        public void ACoverPlaysItsPreviewWithTheProfilesStarsAndTheZoomIsKept()
        {
            InstallSongs();
            var profile = Menu();
            // Three stars are set on the live profile and saved; the grid must show stars_03 after
            // one short wait, without a reload.
            profile.justdance_songStars["alpha"] = 3;
            DataPersistanceManager.instance.SaveGame();
            string grid = Run("wait 0.1\nscreen");
            Assert.Contains("SongCover(Clone)/Stars  <stars_03>", grid);

            // The first cover matched is alpha's, as the title assert shows.
            string preview = Run("click SongCover(Clone)\nwait 1\nscreen");
            Assert.Contains("PreviewPlayer/Title  \"alpha song\"", preview);
            Assert.Contains("PreviewPlayer/Artist  \"The Artist\"", preview);
            Assert.Contains("PreviewPlayer/Stars  <stars_03>", preview);
            Assert.Contains("PreviewPlayer/TextSkill  \"Hard\"", preview);
            // alpha has no video preview, so only its music plays.
            Assert.True(Music("PreviewPlayer").isPlaying, "a song without a video preview still plays its music");
            Assert.Equal("alpha_musicpreview", Music("PreviewPlayer").clip.name);

            Click("gamma", "Songs");
            // The video player is read from the preview controller's videoPreviewSource field.
            var video = (VideoPlayer)SceneBuilder.Get(GameHost.Find("PreviewPlayer").GetComponent<PreviewPlayerController>(), "videoPreviewSource");
            string gamma = Run("wait 1\nscreen");
            Assert.Contains("PreviewPlayer/Title  \"gamma song\"", gamma);
            // gamma has no cover image, so the default cover is shown while both its video and its
            // music play.
            Assert.Contains("PreviewPlayer/Cover  <default_cover>", gamma);
            Assert.True(video.isPlaying && Music("PreviewPlayer").isPlaying);
            Assert.Equal("gamma_videopreview", video.clip.name);

            Run("click ButtonZoomIn");
            Assert.Equal(3, PlayerPrefs.GetInt("coversZoom"));
            Assert.DoesNotContain("ButtonZoomIn", Run("screen"));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("vip")]
        public void AVipSongIsPreviewedOnlyForAVipPlayer(string role)
        {
            InstallSongs();
            Menu();
            // null stands for an ordinary player and "vip" for a VIP one; it is set after Menu and
            // before the click.
            DBManager.playerType = role;
            Click("beta", "Songs");
            string screen = Run("wait 1\nscreen");

            // In each case exactly one of the preview or the VIP-only message appears.
            Assert.Equal(role != null, screen.Contains("PreviewPlayer/Title  \"beta song\""));
            Assert.Equal(role == null, screen.Contains("This song is exclusive for VIP members"));
        }

        [Fact]
        public void SearchShowsTheSongsTaggedWithTheTypedWordAfterAPause()
        {
            InstallSongs();
            Menu();
            // Typing does not filter at once: 0.5 s after typing all three covers remain, and only
            // after a further 0.6 s are the two pop-tagged songs, alpha and gamma, left.
            Assert.Equal(3, Covers(Run("click ButtonSearch\nwait 0.5\ntype SearchInput pop\nwait 0.5\nscreen")));
            string found = Run("wait 0.6\nscreen");
            Assert.Equal(2, Covers(found));
            Assert.Contains("Results/SongCoverFast(Clone)/Title/Text  \"gamma song\"", found);
            Assert.Contains("TextResults  \"2 songs found\"", found);

            Click("gamma", "Results");
            Assert.Contains("SearchPreviewPlayer/Title  \"gamma song\"", Run("wait 0.5\nscreen"));
            // No song is tagged "zzqx"; the 1.2 s wait covers the pause before results refresh.
            string none = Run("type SearchInput zzqx\nwait 1.2\nscreen");
            Assert.Equal(0, Covers(none));
            Assert.Contains("TextResults  \"0 songs found\"", none);
        }

        /// <summary>
        /// Counts screen lines ending in the holder's cover button; in the Results holder the cover
        /// is SongCoverFast(Clone).
        /// </summary>
        static int Covers(string screen, string holder = "Results") => screen.Split('\n').Count(l => l.EndsWith(holder + "/SongCover" + (holder == "Results" ? "Fast" : "") + "(Clone)  [button]"));

        /// <summary>
        /// Clicks the Tab{name} button and returns the screen after 0.5 s.
        /// </summary>
        string Tab(string name) => Run($"click Tab{name}\nwait 0.5\nscreen");

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HomeRowsFillFromTheCatalogueTheLeaderboardAndTheLocalSongs(bool showMature)
        {
            InstallSongs();
            // delta is in the catalogue but not installed and is rated mature; beta is typed vip,
            // gamma legacy, and the order values are mixed.
            Catalogue("songs", "[" + string.Join(",", Entry("alpha", order: 3), Entry("beta", "vip", order: 2), Entry("gamma", "legacy"), Entry("delta", age: "mature", order: 4)) + "]");
            Catalogue("seasons", "[{\"id\":1,\"codename\":\"summer\",\"name\":\"Summer\",\"description\":\"Hot songs\",\"type\":\"season\",\"status\":\"active\"}]");
            // A single leaderboard score, for alpha.
            Catalogue("scores", "[{\"username\":\"zoe\",\"codename\":\"alpha\",\"score\":9000,\"stars\":4,\"updated_at\":\"2026-01-01 10:00:00\"}]");
            StartServers();
            // showMature is set before Menu, so the home rows are built with it.
            DBManager.showMature = showMature;
            Menu("home");

            // The New row counts delta only when mature songs are shown: 4 against 3.
            Assert.Equal(showMature ? 4 : 3, Covers(Tab("New"), "NewSongs"));
            string popular = Tab("Popular");
            // alpha is the only song with a score, so it is the only Popular cover.
            Assert.Equal(1, Covers(popular, "PopularSongs"));
            Assert.Contains("PopularSongs/SongCover(Clone)/Title/Text  \"alpha song\"", popular);
            Assert.Contains("LegacySongs/SongCover(Clone)/Title/Text  \"gamma song\"", Tab("Legacy"));
            // The Local row shows the three installed songs, whatever the catalogue holds.
            Assert.Equal(3, Covers(Tab("Local"), "LocalSongs"));
            // The season page's title is built from the season's name in seasons.json.
            string season = Run("click ButtonDiscover\nwait 1\nscreen");
            Assert.Contains("MenuSeasonInfo/textTitle  \"The Summer Season is here!\"", season);
            Assert.Contains("MenuSeasonInfo/textdescription  \"Hot songs\"", season);
        }

        [Fact]
        public void OfflineHomeShowsOnlyTheLocalSongs()
        {
            InstallSongs();
            // No servers are started here, so the home page is offline.
            Menu("home");
            string home = Run("screen");

            // Takes the last path segment of each tab button line; only TabLocal may remain.
            Assert.Equal(new[] { "TabLocal" }, home.Split('\n').Where(l => l.EndsWith("[button]") && l.Contains("/Tabs/")).Select(l => l.Split('/').Last().Split(' ')[0]));
            Assert.Equal(3, Covers(home, "LocalSongs"));
        }

        [Fact]
        public void SongInfoShowsTheProfilesBestAndTheWorldTop()
        {
            InstallSongs();
            Catalogue("songs", "[" + Entry("alpha") + "]");
            Catalogue("scores", "[{\"username\":\"zoe\",\"codename\":\"alpha\",\"score\":9000,\"stars\":4,\"updated_at\":\"2026-01-01 10:00:00\"}]");
            StartServers();
            var profile = Menu();
            // Profile stats for alpha that the info page must show: the score, feedback bars from
            // "5.4.3.2.1.0" (the first bar reads 5), gold moves from "1.0" (one hit image, one
            // failed) and a finish move.
            profile.justdance_songScores["alpha"] = 12500;
            profile.justdance_songPerformance["alpha"] = "5.4.3.2.1.0";
            profile.justdance_goldPerformance["alpha"] = "1.0";
            profile.justdance_finishPerformance["alpha"] = 1;
            DataPersistanceManager.instance.SaveGame();
            // Clicking the preview player opens the song's info page.
            string info = Run("click SongCover(Clone)\nwait 0.5\nclick PreviewPlayer\nwait 1.5\nscreen");

            foreach (var line in new[] { "Score  \"12500\"", "imageSpecialStar  <label_megastar>", "Feedback/Bar0  \"5\"", "GoldMoves/GoldMove(Clone)/Image  <gold_move>",
                "GoldMoves/GoldMove(Clone)/Image  <gold_move_failed>", "Scores/FinishMove", "TopScorer/textPlayerName  \"zoe\"", "TopScorer/textScore  \"9000\"",
                "TopPlayer(Clone)/textPlayerName  \"zoe\"", "CountPlayedTimes  \"1\"", "CountTotalStars  \"4\"", "ButtonChallenge  [button]" })
                Assert.Contains("/" + line, info);
            // The info page has its own musicPreviewSource, separate from the preview player's.
            var music = (AudioSource)SceneBuilder.Get(Object.FindObjectOfType<MenuSongInfo>(), "musicPreviewSource");
            Assert.True(music.isPlaying, "the page plays the preview music of a song without a video preview");

            // A tag button opens search with "pop" already typed, which gives two covers.
            string search = Run("click ButtonTag(Clone)\nwait 1.5\nscreen");
            Assert.Contains("SearchInput  [input \"pop\"]", search);
            Assert.Equal(2, Covers(search));
        }

        [Fact]
        public void AnotherSongsPageKeepsNeitherTheStatsNorTheFavouriteOfTheFirst()
        {
            InstallSongs();
            Catalogue("songs", "[" + Entry("alpha") + "]");
            Catalogue("scores", "[{\"username\":\"zoe\",\"codename\":\"alpha\",\"score\":9000,\"stars\":4,\"updated_at\":\"2026-01-01 10:00:00\"}]");
            StartServers();
            Menu();
            // alpha's played count of 1 comes from its one leaderboard score.
            Assert.Contains("/CountPlayedTimes  \"1\"", Run("click SongCover(Clone)\nwait 0.5\nclick PreviewPlayer\nwait 1.5\nscreen"));
            // alpha is made a favourite before leaving its page.
            Run("click ButtonAddFavorites\nclick ButtonBack\nwait 2");
            Click("gamma", "Songs");
            // gamma has no catalogue scores, so none of alpha's count lines may carry over onto
            // its page.
            Assert.DoesNotContain("MenuSongInfo/Count", Run("click PreviewPlayer\nwait 1.5\nscreen"));

            DataPersistanceManager.instance.SaveGame();
            // Visiting gamma's page must not mark it as a favourite: the list holds alpha alone.
            Assert.Equal(new[] { "alpha" }, DataPersistanceManager.instance.GetCurrentGameData().favoriteSongs);
        }

        /// <summary>The older carousel browse screen (SongListController) with its big covers, holding these installed songs.</summary>
        SongListController Carousel(params string[] codes)
        {
            Start("GameMenu");
            var list = Hidden<SongListController>();
            // infoSong and bigCoverObject each get a BigCoverController, whose big and small card
            // slots each get a filled SongCardInfo.
            foreach (var field in new[] { "infoSong", "bigCoverObject" })
            {
                var big = ((GameObject)SceneBuilder.Get(list, field)).AddComponent<BigCoverController>();
                SceneBuilder.Fill(big, 0);
                foreach (var card in new[] { "bigCoverInfo", "smallCoverInfo" })
                    SceneBuilder.Fill(((GameObject)SceneBuilder.Get(big, card)).AddComponent<SongCardInfo>(), 0);
            }
            foreach (var code in codes)
            {
                // One CoverInfoSetter per code goes under songsHolder.
                var cover = SceneBuilder.Add<CoverInfoSetter>("Cover", ((GameObject)SceneBuilder.Get(list, "songsHolder")).transform);
                SceneBuilder.Fill(cover, 0);
                cover.SetCodeNameSong(code);
            }
            // The list is activated only after all its covers exist.
            list.gameObject.SetActive(true);
            return list;
        }

        [Fact]
        public void TheCarouselSelectsItsOnlySong()
        {
            var list = Carousel("alpha");
            var cover = Object.FindObjectOfType<CoverInfoSetter>();
            // With one song, that cover's ButtonCover must be marked selected.
            Assert.True((bool)SceneBuilder.Get((ButtonCover)SceneBuilder.Get(cover, "buttonCover"), "selected"));
            Assert.Equal("alpha", list.GetOnScreenSongCodeName());
        }

        [Fact]
        public void TheCarouselWithoutSongsSwitchesToTheCatalogViewAndBack()
        {
            var list = Carousel();
            // The first call switches to the catalog background, and the second switches back to
            // the normal one.
            list.ChangeToCatalogView();
            Assert.True(((GameObject)SceneBuilder.Get(list, "backgroundCatalog")).activeSelf);
            list.ChangeToCatalogView();
            Assert.True(((GameObject)SceneBuilder.Get(list, "backgroundNormal")).activeSelf);
        }

        [Fact]
        public void TheCatalogsBigCoverShowsOnlyTheRankOfTheSongItShows()
        {
            Start("GameMenu");
            DataPersistanceManager.instance.NewGame();
            var stars = DataPersistanceManager.instance.GetCurrentGameData().justdance_songStars;
            stars["alpha"] = 8;
            stars["beta"] = 6;
            var cover = Hidden<BigCoverCatalogController>();

            // SetStars runs for alpha then beta, so only beta's rank label may stay on:
            // labelSuperstar on and labelUltrastar off.
            cover.SetStars("alpha");
            cover.SetStars("beta");

            Assert.True(((GameObject)SceneBuilder.Get(cover, "labelSuperstar")).activeSelf);
            Assert.False(((GameObject)SceneBuilder.Get(cover, "labelUltrastar")).activeSelf);
        }

        [Fact]
        public void AFavouriteIsSavedAndSurvivesARestart()
        {
            InstallSongs();
            Menu();
            // ButtonAddFavorites is on the song info page reached through the preview player.
            Run("click SongCover(Clone)\nwait 0.5\nclick PreviewPlayer\nwait 1.5\nclick ButtonAddFavorites");
            Assert.Contains("ButtonRemoveFavorites  [button]", Run("screen"));

            // Simulates a restart: the frame loop and tweens are cleared, and GameTest's private
            // static ResetGameStatics is invoked by reflection, while the saved files stay on
            // disk.
            EngineLoop.Reset();
            DG.Tweening.DOTween.Clear();
            typeof(GameTest).GetMethod("ResetGameStatics", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Menu();
            string grid = Run("screen");
            // After the restart the favourite shows in the Favorites row and no longer in the main
            // song list.
            Assert.Contains("MenuSongs/Favorites/SongCover(Clone)/Title/Text  \"alpha song\"", grid);
            Assert.DoesNotContain("SongList/Songs/SongCover(Clone)/Title/Text  \"alpha song\"", grid);
            Assert.Contains("ButtonRemoveFavorites  [button]", Run("click SongCover(Clone)\nwait 0.5\nclick PreviewPlayer\nwait 1.5\nscreen"));
        }
    }
}
