/*
 * Tests the online store, the download queue and song packs against local servers built from files
 * written under DataPath. Server writes the catalogue (songs, packs, one season) and the served
 * bundles and previews, then starts the servers; Menu opens the menu scene with a newly saved
 * profile and reloaded songs, on a sidebar entry. ClickTile and Downloaded then drive the store,
 * the latter running game time until the downloading window closes or ten real seconds pass. Tests
 * that never call Server take the offline paths, and files placed in the songs and packs folders
 * beforehand act as installed content.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>The online store and its downloads (the queue, the downloading window), and the song packs.</summary>
    public class DownloadsTests : GameTest
    {
        /// <summary>
        /// Installed songs: downloads land here, and Bundle puts pre-installed songs here.
        /// </summary>
        string SongsFolder => Path.Combine(DataPath, "JDEXE Files", "Songs");
        /// <summary>
        /// The server's song files: Server puts bundles here for alpha, beta and any extra codes,
        /// and a music preview only for alpha.
        /// </summary>
        string ServerSongs => Path.Combine(DataPath, "server", "files", "files", "songs");

        /// <summary>
        /// One catalogue entry; the song name is the code plus " song", which the tests match on,
        /// and order is written as a string.
        /// </summary>
        static string Entry(string code, string type = "normal", int order = 1) =>
            $"{{\"codename\":\"{code}\",\"songname\":\"{code} song\",\"artist\":\"{code} artist\",\"status\":\"active\",\"type\":\"{type}\",\"agetype\":\"all\",\"order\":\"{order}\"}}";

        /// <summary>The servers with a catalogue (alpha, VIP beta, and ghost, which has no file) and the given packs;
        /// every listed song but ghost is downloadable.</summary>
        void Server(string packs = "[]", params string[] more)
        {
            var catalog = Directory.CreateDirectory(Path.Combine(DataPath, "server", "catalog")).FullName;
            // ghost is listed with order 3 but gets no bundle; extra codes follow with orders from
            // 10 upward.
            var songs = new[] { Entry("alpha", order: 1), Entry("beta", "vip", 2), Entry("ghost", order: 3) }.Concat(more.Select((c, i) => Entry(c, order: 10 + i)));
            File.WriteAllText(Path.Combine(catalog, "songs.json"), "[" + string.Join(",", songs) + "]");
            File.WriteAllText(Path.Combine(catalog, "packs.json"), packs);
            File.WriteAllText(Path.Combine(catalog, "seasons.json"), "[{\"id\":1,\"codename\":\"summer\",\"name\":\"Summer\",\"description\":\"\",\"type\":\"season\",\"status\":\"active\"}]");
            foreach (var code in new[] { "alpha", "beta" }.Concat(more)) Bundle(ServerSongs, code);
            // Only alpha gets a music preview and a video preview, so beta's preview leaves the
            // menu music on.
            File.WriteAllBytes(Path.Combine(ServerSongs, "alpha_musicpreview.ogg"), SongFiles.Wav());
            Directory.CreateDirectory(Path.Combine(ServerSongs, "..", "videopreviews"));
            File.WriteAllText(Path.Combine(ServerSongs, "..", "videopreviews", "alpha_videopreview.webm"), "video");
            // The servers start only after every file has been written.
            StartServers();
        }

        /// <summary>
        /// A minimal bundle: song data and one motion file.
        /// </summary>
        static void Bundle(string folder, string code) => SongFiles.Bundle(folder, code, new Dictionary<string, byte[]>
        {
            ["songdata.json"] = SongFiles.Text(SongFiles.SongData(code)),
            [code + "_motiondata_0.json"] = SongFiles.Text(SongFiles.MotionData("normal")),
        });

        /// <summary>The menu scene with a profile, at the main menu, on a sidebar entry.</summary>
        string Menu(string sidebar)
        {
            Start("GameMenu");
            Run("wait 1");
            // A new game is saved so that the menu has a profile.
            DataPersistanceManager.instance.NewGame();
            DataPersistanceManager.instance.SaveGame();
            // Songs are reloaded after the save, so bundles placed in SongsFolder beforehand are
            // listed, and then the main menu is opened directly.
            MenuEvents.current.ReloadSongs();
            MenuEvents.current.DoGoMenu("main-menu", "");
            // Returns the screen after clicking the named sidebar entry, for example "songs",
            // "download" or "song-packs".
            return Run("wait 1\nclick sidebar-" + sidebar + "\nwait 2\nscreen");
        }

        /// <summary>Runs the game until the downloading window has closed (a download is real network work that game
        /// time does not wait for), then the commands.</summary>
        string Downloaded(string commands = "screen")
        {
            // Found even while inactive, since the window may not have opened yet.
            var window = Object.FindObjectOfType<DownloadingWindow>(true).gameObject;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // At least one 0.1 s step runs; the loop ends when the window closes or after 10 s of
            // real time, so a stuck download shows up as a failing assertion rather than a hang.
            do Run("wait 0.1"); while (window.activeSelf && clock.Elapsed.TotalSeconds < 10);
            // Half a second more lets notifications and dialogs appear before the commands run.
            return Run("wait 0.5\n" + commands);
        }

        /// <summary>A pointer click on the store tile of a song (or on its own download button).</summary>
        void ClickTile(string code, bool downloadButton = false)
        {
            // Picks the tile whose songCodeName matches; First throws if the store does not list
            // the code.
            var tile = Object.FindObjectsOfType<ButtonSongDownloader>().First(t => (string)SceneBuilder.Get(t, "songCodeName") == code);
            // Clicks the tile itself, which opens its preview, or its ButtonDownload child.
            PointerInput.Click(downloadButton ? tile.transform.Find("ButtonDownload").gameObject : tile.gameObject);
            Run("wait 1");
        }

        [Fact]
        public void TheStoreDownloadsASongWhichThenAppearsInTheSongsGrid()
        {
            Server();
            Menu("songs");
            // The add-songs button in the songs grid opens the store, which lists alpha and beta.
            var store = Run("click ButtonAddSongs(Clone)\nwait 2\nscreen");
            Assert.Contains("MenuDownloader/SongList/Songs/ButtonSongDownloader(Clone)/Title  \"alpha song\"", store);
            Assert.Contains("ButtonSongDownloader(Clone)/Title  \"beta song\"", store);

            ClickTile("alpha");
            string preview = Run("screen");
            Assert.Contains("MenuDownloader/Preview/Title  \"alpha song\"", preview);
            Assert.Contains("MenuDownloader/Preview/Artist  \"alpha artist\"", preview);
            // alpha is not installed yet, so the preview offers no redownload.
            Assert.DoesNotContain("Preview/ButtonRedownload", preview);
            Assert.Contains("MenuDownloader/Preview/VideoPreview  (shown)", preview);
            var music = (AudioSource)SceneBuilder.Get(Object.FindObjectOfType<MenuSongDownloaderController>(), "musicPreview");
            // The preview plays alpha's music preview, fetched from the server.
            Assert.True(music.isPlaying && music.clip.name == "alpha_musicpreview");

            Run("click Preview/ButtonDownload");
            Assert.Contains("Notifications/NotificationInfo(Clone)/Text  \"alpha song has been downloaded successfully!\"", Downloaded());
            Assert.True(File.Exists(Path.Combine(SongsFolder, "alpha.bundle")));
            // The downloading window is closed but keeps the last song name it showed.
            Assert.Equal("Downloading: alpha song", ((TMPro.TextMeshProUGUI)SceneBuilder.Get(Object.FindObjectOfType<DownloadingWindow>(true), "textSongName")).text);

            // After the download the store tile carries the Installed tag and the songs grid lists
            // alpha.
            Assert.Contains("ButtonSongDownloader(Clone)/TagInstalled  \"Installed\"", Run("screen"));
            Assert.Contains("MenuSongs/SongList/Songs/SongCover(Clone)/Title/Text  \"alpha song\"", Run("click sidebar-songs\nwait 1\nscreen"));
            Assert.Empty(UnityEngine.EngineLoop.Exceptions);
        }

        [Fact]
        public void ASongWithoutAMusicPreviewOnTheServerLeavesTheMenuMusicPlaying()
        {
            Server();
            Menu("download");
            var store = Object.FindObjectOfType<MenuSongDownloaderController>();
            ClickTile("beta");
            // beta has no music preview on the server: the menu music keeps playing and the
            // preview source stays silent.
            Assert.True(((AudioSource)SceneBuilder.Get(store, "musicMenu")).isPlaying);
            Assert.False(((AudioSource)SceneBuilder.Get(store, "musicPreview")).isPlaying);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("vip")]
        public void AVipSongDownloadsOnlyForAVipPlayerFromThePreviewOrItsTile(string role)
        {
            Server();
            Menu("download");
            // null gives no VIP role; "vip" is the role that unlocks beta.
            DBManager.playerType = role;
            ClickTile("beta");
            // First attempt: download beta from its preview.
            Run("click Preview/ButtonDownload");
            Downloaded("");
            // The tile's own button checks the song clicked, not the one in the preview.
            ClickTile("alpha");
            // Second attempt: beta's own download button while alpha is in the preview.
            ClickTile("beta", downloadButton: true);
            string screen = Downloaded();

            // Without the role each attempt shows the VIP message, two in all, and no bundle is
            // written; with it neither message shows and beta is installed.
            Assert.Equal(role == null ? 2 : 0, screen.Split('\n').Count(l => l.Contains("This song is exclusive for VIP members")));
            Assert.Equal(role != null, File.Exists(Path.Combine(SongsFolder, "beta.bundle")));
        }

        [Fact]
        public void TheSongListAskedForOfflineAnswersWithItsError()
        {
            // Server is never called here, so the song list request gets an answer only through
            // the error callback, with the text below.
            Start("GameMenu");
            string answer = null;
            SongDataManager.instance.GetAllSongsAsync(songs => answer = "songs", error => answer = error);
            Run("wait 2");
            Assert.Equal("Songs not available", answer);
        }

        [Fact]
        public void ASongTheServerLacksIsRefusedBeforeTheDownload()
        {
            Server();
            Menu("download");
            ClickTile("ghost");
            // ghost is listed but has no file, so the download is refused with the 404 shown and
            // the downloading window never appears.
            string screen = Run("click Preview/ButtonDownload\nwait 2\nscreen");
            Assert.Contains("DialogError(Clone)/Message  \"Download Failed: HTTP/1.1 404 Not Found\"", screen);
            Assert.DoesNotContain("DownloadingWindow", screen);
        }

        [Fact]
        public void AnInstalledSongIsDeletedFromTheStore()
        {
            Server();
            // alpha is installed before the menu starts, so its preview offers Delete.
            Bundle(SongsFolder, "alpha");
            Menu("download");
            ClickTile("alpha");
            Assert.Contains("\"Are you sure you want to Delete this song?\"", Run("click Preview/ButtonDelete\nwait 1\nscreen"));
            Assert.Contains("\"alpha was deleted successfully.\"", Run("click ButtonConfirm\nwait 2\nscreen"));
            Assert.False(File.Exists(Path.Combine(SongsFolder, "alpha.bundle")));
            // Deleting removes both the bundle on disk and the song from the loaded songs.
            Assert.False(StateDataController.songs.ContainsKey("alpha"));
        }

        [Fact]
        public void TheStoreSearchesOrdersAndFilters()
        {
            // An extra song, zeta, is listed with order 10; alpha is installed.
            Server("[]", "zeta");
            Bundle(SongsFolder, "alpha");
            Menu("download");
            // Lists the store tile titles in screen order, keeping only each title's first word,
            // which is the code.
            string Titles() => string.Join(",", Run("screen").Split('\n').Where(l => l.Contains("ButtonSongDownloader(Clone)/Title")).Select(l => l.Split('"')[1].Split(' ')[0]));

            // The default order runs by catalogue order from highest to lowest: zeta 10, ghost 3,
            // beta 2, alpha 1.
            Assert.Equal("zeta,ghost,beta,alpha", Titles());
            Run("choose DropdownOrder A to Z\nwait 1");
            Assert.Equal("alpha,beta,ghost,zeta", Titles());
            // "ET" matches beta and zeta, so the search ignores case.
            Run("type SearchInput ET\nwait 2");
            Assert.Equal("beta,zeta", Titles());
            // Typing nothing clears the search, and the vip filter then leaves beta alone.
            Run("type SearchInput \nclick ButtonFilters\nwait 0.1\nclick Filter-vip\nclick ButtonApply\nwait 1");
            Assert.Equal("beta", Titles());
            // Filters toggle: this second pass switches vip off and installed on, leaving only
            // alpha.
            Run("click ButtonFilters\nwait 0.1\nclick Filter-vip\nclick Filter-installed\nclick ButtonApply\nwait 1");
            Assert.Equal("alpha", Titles());
        }

        [Fact]
        public void QueuedSongsDownloadOneAfterTheOtherAndAFailureDoesNotStallTheQueue()
        {
            Server();
            Menu("download");
            var events = new List<string>();
            MenuEvents.current.onSongDownload += d => events.Add("start " + d.songCodeName);
            MenuEvents.current.OnSongDownloaded += code => events.Add("done " + code);
            int reloads = 0;
            MenuEvents.current.onLoadedSongs += () => reloads++;
            // ghost is installed locally but has no file on the server.
            Bundle(SongsFolder, "ghost");
            // alpha is queued twice.
            foreach (var code in new[] { "ghost", "alpha", "beta", "alpha" })
                MenuEvents.current.DoSongAddToQueue(new DownloadManager.SongDataDownload { songCodeName = code, songTitle = code + " song" });
            string screen = Downloaded();

            // Downloads run one at a time in queue order; ghost starts but never finishes, and the
            // second alpha request starts nothing.
            Assert.Equal(new[] { "start ghost", "start alpha", "done alpha", "start beta", "done beta" }, events);
            Assert.Contains("DialogError(Clone)/Message  \"Download failed: ghost song", screen);
            Assert.True(File.Exists(Path.Combine(SongsFolder, "beta.bundle")));
            Assert.Contains("beta song has been downloaded successfully!", screen);
            Assert.DoesNotContain("DownloadingWindow", screen);
            // Songs are reloaded once for the whole queue.
            Assert.Equal(1, reloads);
            // The installed version of a song whose download failed is kept.
            Assert.Equal(new[] { "alpha", "beta", "ghost" }, StateDataController.songs.Keys.OrderBy(k => k));
            // No general error summary appears on top of ghost's own failure dialog.
            Assert.DoesNotContain("Errors were found", screen);
        }

        [Fact]
        public void AnInstalledPackOpensWithItsCoverAndItsInstalledSongs()
        {
            Server();
            // alpha is installed as a zip with a cover image.
            SongFiles.Zip(SongsFolder, "alpha", new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData("alpha")),
                ["alpha_motiondata_0.json"] = SongFiles.Text(SongFiles.MotionData("normal")),
                ["alpha_cover.png"] = SongFiles.Png(4, 4),
            });
            // The pack lists alpha and beta; Zip returns the path it wrote, which is renamed to
            // .songpack below.
            string pack = SongFiles.Zip(Path.Combine(DataPath, "JDEXE Files", "SongPacks"), "mine", new Dictionary<string, byte[]>
            {
                ["songpackdata.json"] = SongFiles.Text("{\"songpackdata\":[{\"songPackCodeName\":\"mine\",\"songPackName\":\"My Pack\",\"songPackDescription\":\"Mine\",\"menuColor\":\"00FF00\",\"tagsMadeBy\":\"Me\",\"songCodes\":[\"alpha\",\"beta\"]}]}"),
                ["mine_cover.png"] = SongFiles.Png(4, 4),
            }, "");
            File.Move(pack, Path.ChangeExtension(pack, ".songpack"));
            string packs = Menu("song-packs");
            Assert.Contains("InstalledPacks/SongPackTile(Clone)/Cover  (shown)  <mine_cover>", packs);
            // Only installed songs count: beta is not installed, so the pack shows "1 Songs".
            Assert.Contains("InstalledPacks/SongPackTile(Clone)/SongCount  \"1 Songs\"", packs);

            string popup = Run("click SongPackTile(Clone)\nwait 2\nscreen");
            foreach (var text in new[] { "Name  \"My Pack\"", "Description  \"Mine\"", "MadeBy  \"By Me\"", "Cover  (shown)  <mine_cover>", "Pages  \"PAGE 1 OF 1\"", "Songs/SongTile/Title  \"alpha song\"", "Songs/SongTile/Cover  (shown)  <alpha_cover>" })
                Assert.Contains("MenuSongPacks/SongPackPopup/" + text, popup);
            Assert.DoesNotContain("beta song", popup);

            // Leaving for the songs grid and coming back reopens the pack; clicking its song tile
            // opens alpha in the preview player.
            Run("click sidebar-songs\nwait 1\nclick sidebar-song-packs\nwait 1\nclick SongPackTile(Clone)\nwait 2\nclick SongTile\nwait 1");
            Assert.Contains("PreviewPlayer/Title  \"alpha song\"", Run("screen"));
        }

        [Fact]
        public void OfflineAPackListsItsInstalledSongsAndAPackWithNoneOpensEmpty()
        {
            Bundle(SongsFolder, "alpha");
            Bundle(SongsFolder, "beta");
            // Pack A lists two installed songs and pack B only ghost, which is not installed; no
            // server is started.
            foreach (var (name, songs) in new[] { ("A", "\"alpha\",\"beta\""), ("B", "\"ghost\"") })
                File.Move(SongFiles.Zip(Path.Combine(DataPath, "JDEXE Files", "SongPacks"), name, new Dictionary<string, byte[]>
                {
                    ["songpackdata.json"] = SongFiles.Text("{\"songpackdata\":[{\"songPackCodeName\":\"" + name + "\",\"songPackName\":\"" + name + " Pack\",\"songCodes\":[" + songs + "]}]}"),
                }, ""), Path.Combine(DataPath, "JDEXE Files", "SongPacks", name + ".songpack"));
            Menu("song-packs");

            string full = Run("click SongPackTile(Clone)\nwait 2\nscreen");
            Assert.Contains("SongPackPopup/Songs/SongTile/Title  \"alpha song\"", full);
            Assert.Contains("SongPackPopup/Songs/SongTile/Title  \"beta song\"", full);
            Assert.DoesNotContain("TagSeason", full);
            // #2 targets the second pack tile, B, whose popup opens with no song tiles, one page
            // and no next button.
            string empty = Run("click SongPackPopup/ButtonClose\nwait 2\nclick SongPackTile(Clone)#2\nwait 2\nscreen");
            Assert.Contains("SongPackPopup/Name  \"B Pack\"", empty);
            Assert.Contains("SongPackPopup/Pages  \"PAGE 1 OF 1\"", empty);
            Assert.DoesNotContain("SongPackPopup/Songs/SongTile", empty);
            Assert.DoesNotContain("ButtonNext", empty);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AnInstalledPackStaysListedWhenTheDataIsReloadedTwiceInARow()
        {
            string packs = Path.Combine(DataPath, "JDEXE Files", "SongPacks");
            File.Move(SongFiles.Zip(packs, "mine", new Dictionary<string, byte[]>
            {
                ["songpackdata.json"] = SongFiles.Text("{\"songpackdata\":[{\"songPackCodeName\":\"mine\",\"songPackName\":\"My Pack\",\"songCodes\":[]}]}"),
            }, ""), Path.Combine(packs, "mine.songpack"));
            Bundle(SongsFolder, "alpha");
            Menu("song-packs");

            // Two reloads clicked back to back, before any wait, still leave the installed pack's
            // tile listed.
            string screen = Run("click ButtonReloadData\nclick ButtonReloadData\nwait 2\nscreen");
            Assert.Contains("InstalledPacks/SongPackTile(Clone)  [button]", screen);
        }

        [Fact]
        public void AnOnlinePackCountsItsSongsPagesThemBySixAndQueuesAMissingOne()
        {
            // Six extra songs, song1 to song6, are listed and bundled on the server with orders 10
            // to 15.
            var more = Enumerable.Range(1, 6).Select(i => "song" + i).ToArray();
            Server("[{\"codename\":\"party\",\"songpackname\":\"Party Pack\",\"description\":\"Fun\",\"menucolor\":\"FF00FF\",\"madeby\":\"Team\",\"agetype\":\"all\",\"order\":\"1\",\"songs\":[\"alpha\",\"beta\",\"song1\",\"song2\",\"song3\",\"song4\",\"song5\",\"song6\"]}]", more);
            // Online packs count every listed song, installed or not: 8.
            Assert.Contains("OnlinePacks/OnlineSongPackTile(Clone)/SongCount  \"8 Songs\"", Menu("song-packs"));

            string page1 = Run("click OnlineSongPackTile(Clone)\nwait 2\nscreen");
            Assert.Contains("SongPackPopup/Name  \"Party Pack\"", page1);
            Assert.Contains("SongPackPopup/Pages  \"PAGE 1 OF 2\"", page1);
            // Six tiles a page: eight songs make two pages, the first holding six.
            Assert.Equal(6, page1.Split('\n').Count(l => l.Contains("SongPackPopup/Songs/SongTile/Title")));
            string page2 = Run("click ButtonNext\nwait 1\nscreen");
            Assert.Contains("SongPackPopup/Pages  \"PAGE 2 OF 2\"", page2);
            // Page two holds the other two, beta before alpha, and beta carries the VIP tag.
            Assert.Equal(new[] { "beta song", "alpha song" }, page2.Split('\n').Where(l => l.Contains("Songs/SongTile/Title")).Select(l => l.Split('"')[1]));
            Assert.Contains("Songs/SongTile/TagEarlyAccess  \"VIP\"", page2);

            // The second tile on page two, alpha, is not installed, so clicking it queues the
            // download.
            string queued = Run("click SongTile#2\nwait 0.1\nscreen");
            Assert.Contains("Songs/SongTile/ButtonCheck  \"Queued\"", queued);
            Assert.Contains("alpha song has been downloaded successfully!", Downloaded());
            Assert.True(StateDataController.songs.ContainsKey("alpha"));

            // Reopened, the tile of the installed song has lost its queued mark and shows its difficulty.
            string reopened = Run("click SongPackPopup/ButtonClose\nwait 2\nclick OnlineSongPackTile(Clone)\nwait 2\nclick ButtonNext\nwait 1\nscreen");
            Assert.DoesNotContain("Queued", reopened);
            Assert.Contains("Songs/SongTile/Difficulty/Bar", reopened);
        }
    }
}
