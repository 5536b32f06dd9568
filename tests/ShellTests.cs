using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The title screen, the menu shell and its navigation, the menu music and beat, and the dialogs.</summary>
    public class ShellTests : GameTest
    {
        /// <summary>
        /// Only exceptions thrown from these classes fail the shell tests.
        /// </summary>
        static readonly string[] ShellClasses = { "MenuHandler", "MenusController", "SplashScreenController", "SplashCoachComponent", "BeatSenderComponent", "PopupsHandler", "DialogWindowComponent", "ButtonMenuOption", "BundleSongsReader" };

        void Profile()
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "Profiles"));
            // A profile file holding only a colour is enough to count as an existing profile.
            File.WriteAllText(Path.Combine(DataPath, "Profiles", "profile1.json"), "{\"color\":\"blue\"}");
        }

        string ToMainMenu()
        {
            Profile();
            Start("GameMenu");
            // With a profile, Enter leads to the connection screen, and its Continue leads to the
            // main menu.
            return Run("wait 1\nkey Enter\nwait 2\nclick ConnectionInfo/ButtonContinue\nwait 1\nscreen");
        }

        /// <summary>
        /// The leading space and trailing dot match "Class.Method" stack frames only.
        /// </summary>
        void NoShellExceptions() =>
            Assert.DoesNotContain(EngineLoop.Exceptions, e => ShellClasses.Any(c => (e.StackTrace ?? "").Contains(" " + c + ".")));

        [Theory]
        [InlineData(false, "WelcomeScreen")]
        [InlineData(true, "ConnectionInfo")]
        public void EnterOnTheTitleGoesToWelcomeWithoutAProfileElseToTheConnectionScreen(bool profile, string next)
        {
            if (profile) Profile();
            Start();
            // The start prompt is only shown after the 14 s intro.
            Assert.Contains("SplashScreen/TextStart  \"Press Enter to start\"", Run("wait 14\nscreen"));
            // No servers are started, so the connection check fails.
            Assert.False(StateDataController.hasServerConnection);

            Run("click SplashScreen/ButtonLogin");
            Assert.True(Object.FindObjectOfType<MenuUserLogin>(true).gameObject.activeInHierarchy);

            // Enter still works with the login menu open.
            string screen = Run("key Enter\nwait 2\nscreen");
            Assert.DoesNotContain("SplashScreen", screen);
            Assert.Contains("Canvas/Menus/" + next + "/", screen);
            // Entering creates the Songs folder in the data path.
            Assert.True(Directory.Exists(Path.Combine(StateDataController.dataPath, "Songs")));
            NoShellExceptions();
        }

        [Theory]
        [InlineData("vip", true)]
        [InlineData("normal", false)]
        public void TheTitleWearsTheVipLookOnlyForAVipUser(string type, bool vip)
        {
            StartServers();
            // The user's type decides whether the title shows the VIP look.
            Mongo.Users.Insert(new MongoDB.Bson.BsonDocument { { "username", "ana" }, { "password", Servers.AuthService.HashPassword("pw") }, { "type", type }, { "status", "active" }, { "pictureurl", "" }, { "dancerofweek", false } });
            object challenge = Http.Auth.Challenge();
            string Prop(object o, string name) => (string)o.GetType().GetProperty(name).GetValue(o);
            var login = Http.Auth.Login("ana", "pw", Prop(challenge, "challenge_id"), JDAuthManager.ComputeSecret(JDAuthManager.EvaluateEquation(Prop(challenge, "equation"))));
            Start("GameMenu");
            Run("wait 1");
            DBManager.sessionToken = Prop(login, "session_token");
            DBManager.username = "ana";
            MenuEvents.current.DoLoadUserData();
            string screen = "";
            // the check waits on the server in real time (Task.Delay), so the loop runs until the title has changed
            for (int i = 0; i < 100 && !screen.Contains("SplashScreen/ButtonUser"); i++, System.Threading.Thread.Sleep(20))
                screen = Run("wait 0.1\nscreen");
            // Once logged in, the user's name replaces the login button.
            Assert.Contains("SplashScreen/ButtonUser/Text  \"ana\"", screen);
            Assert.DoesNotContain("SplashScreen/ButtonLogin", screen);
            Assert.Equal(vip, screen.Contains("SplashScreen/BadgeVIP  \"VIP\""));
        }

        [Fact]
        public void TheTitlesInternetCheckAsksThePortal()
        {
            StartServers();
            Start("GameMenu");
            Run("wait 1");
            // With the servers running, the connection check passes within a second.
            Assert.True(StateDataController.hasServerConnection);
        }

        [Fact]
        public void EachSidebarEntryOpensItsPanelAndBackReturnsFromTheCompactSidebar()
        {
            Assert.Contains("MenuOptions/MenuHome/Title  \"Home\"", ToMainMenu());
            foreach (var (id, panel, title) in new[] { ("songs", "MenuSongs", "Songs"), ("song-packs", "MenuSongPacks", "Song Packs"), ("download", "MenuDownloader", "Download"),
                ("dancer-cards", "MenuDancerCards", "Dancer Cards"), ("settings", "MenuSettings", "Settings"), ("home", "MenuHome", "Home") })
            {
                string screen = Run($"click SidebarComplete/sidebar-{id}\nwait 1.5\nscreen");
                Assert.Contains($"MenuOptions/{panel}/Title  \"{title}\"", screen);
                // Exactly one panel title is shown at a time.
                Assert.Single(screen.Split('\n'), l => l.Contains("MenuOptions/") && l.Contains("/Title  "));
            }

            // with no songs installed the song list offers the "add songs" tile, which leads to the download menu
            Assert.Contains("MenuSongs/SongList/Songs/ButtonAddSongs(Clone)/Text  \"Add songs\"", Run("click SidebarComplete/sidebar-songs\nwait 1.5\nscreen"));
            Assert.Contains("MenuOptions/MenuDownloader/Title", Run("click ButtonAddSongs(Clone)\nwait 1.5\nscreen"));

            // The compact sidebar replaces the complete one.
            MenuEvents.current.DoEnableSidebar("compact");
            Assert.DoesNotContain("SidebarComplete", Run("wait 0.1\nscreen"));
            // Back restores the complete sidebar.
            string back = Run("click ButtonBack\nwait 0.5\nscreen");
            Assert.Contains("SidebarComplete/sidebar-songs", back);
            Assert.DoesNotContain("SidebarCompact", back);

            // Joy-Con B goes back the same way, and leaves the main menu shown
            MenuEvents.current.DoEnableSidebar("compact");
            // Joy-Con 0's B acts as Back.
            MenuEvents.current.JoyconButtonPressed(0, "b");
            back = Run("wait 0.5\nscreen");
            Assert.Contains("SidebarComplete/sidebar-songs", back);
            // Going back only changes the sidebar; the panel opened last stays shown.
            Assert.Contains("MenuOptions/MenuDownloader/Title", back);
            NoShellExceptions();
        }

        [Theory]
        [InlineData(typeof(ButtonSectionPage), "click sidebar-songs\nwait 1.5\nclick sidebar-home\nwait 1.5")]
        [InlineData(typeof(ButtonSextionComponent), "click sidebar-dancer-cards\nwait 1\nclick ButtonEdit\nwait 2\nclick ButtonCancel\nwait 1\nclick ButtonConfirm\nwait 2\nclick ButtonEdit\nwait 2")]
        [InlineData(typeof(ButtonSectionSidebarComponent), "click ButtonMashupCreator\nwait 1\nclick ButtonClose\nwait 1\nclick ButtonMashupCreator\nwait 1")]
        public void SectionTabsShownAgainListenOnceEach(System.Type tab, string showAgain)
        {
            // Each scenario hides a tab type and shows it again.
            ToMainMenu();
            Run(showAgain);
            var listeners = ((System.Delegate)typeof(MenuEvents).GetField("OnSectionButtonClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(MenuEvents.current)).GetInvocationList();
            // Every tab shown has exactly one listener, so tabs shown again do not subscribe
            // twice.
            Assert.Equal(Object.FindObjectsOfType(tab).Length, listeners.Count(l => l.Target.GetType() == tab));
        }

        [Fact]
        public void JdMakerEntryIsForVipOnly()
        {
            ToMainMenu();
            string screen = Run("click SidebarComplete/sidebar-jd-maker\nwait 1.5\nscreen");
            Assert.Contains("This menu is exclusive for VIP members", screen);
            Assert.DoesNotContain("MenuJDMaker/Title", screen);

            // The crew type passes the same check as VIP.
            DBManager.playerType = "crew";
            // The refusal dialog has to be closed before the entry can be clicked again.
            Assert.Contains("MenuOptions/MenuJDMaker/Title  \"JD Maker\"", Run("click ButtonConfirm\nclick SidebarComplete/sidebar-jd-maker\nwait 1.5\nscreen"));
        }

        [Fact]
        public void ExitAsksAndQuitsOnlyOnConfirm()
        {
            Start("GameMenu");
            string screen = Run("wait 1\nclick TopBar/ButtonExit\nwait 0.5\nscreen");
            Assert.Contains("DialogConfirm(Clone)/Message  \"Are you sure you want to exit?\"", screen);
            Assert.Contains("DialogConfirm(Clone)/ButtonConfirm/Text  \"Exit Game\"", screen);

            Assert.DoesNotContain("DialogConfirm", Run("click ButtonCancel\nwait 0.5\nscreen"));
            // Cancel closes the dialog without quitting.
            Assert.False(Host.Quit);

            Run("click TopBar/ButtonExit\nwait 0.5\nclick ButtonConfirm");
            Assert.True(Host.Quit);
            NoShellExceptions();
        }

        [Fact]
        public void MenuTrackPlaysAndItsBeatReachesTheListeners()
        {
            Profile();
            // the card selected at start has a track that is not installed, so the scene's default track plays
            File.WriteAllText(Path.Combine(DataPath, "Profiles", "profile2.json"), "{\"menuSong\":\"none\"}");
            // Profile2 asks for a menu track that is not installed, so the scene's own track
            // plays.
            PlayerPrefs.SetString("selectedProfileId", "profile2");
            Start("GameMenu");
            var beats = new List<int>();
            // Subscribed before the first frame so that beat 0 is counted.
            BeatSenderComponent.onBeat += beats.Add;
            Run("wait 0.1");
            var music = Object.FindObjectOfType<BeatSenderComponent>().GetComponent<AudioSource>();
            Assert.Equal("sommarjobb", music.clip.name);
            Assert.True(music.isPlaying);

            var bubble = GameHost.Find("Coach0/Bubble").GetComponent<Image>();
            float brightest = 0;
            // 150 × 0.02 s = 3 s of sampling, long enough for the bubble to pulse on the beat.
            for (int i = 0; i < 150; i++)
            {
                Run("wait 0.02");
                brightest = Mathf.Max(brightest, bubble.color.a);
            }
            // The beat counts 0 to 3 and then wraps back to 0.
            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, beats.Take(5));
            Assert.True(brightest > 0.3f);

            // the leading player's profile brings its own track and colour
            music.Stop();
            // The profile is changed and the change callback fired, as on a real switch.
            DataPersistanceManager.instance.ChangeSelectedProfileId("profile1");
            GlobalCallbacks.SetOnProfileChange("profile1");
            Run("wait 0.5");
            Assert.True(music.isPlaying);
            var menuColor = ((Material)SceneBuilder.Get(Object.FindObjectOfType<MenuHandler>(), "colorUiMaterial")).color;
            // Profile1's "blue" sets the menu colour to (0, 55, 135).
            Assert.Equal(new Color(0, 55 / 255f, 135 / 255f, 1), menuColor);
            NoShellExceptions();
        }

        [Fact]
        public void ReloadDataShowsAnInfoWindowThatOkCloses()
        {
            ToMainMenu();
            string screen = Run("click ButtonReloadData\nwait 0.5\nscreen");
            Assert.Contains("DialogInfo(Clone)/Message  \"The data has been reloaded\"", screen);
            Assert.DoesNotContain("DialogInfo", Run("click DialogInfo(Clone)/ButtonConfirm\nwait 0.5\nscreen"));
            NoShellExceptions();
        }

        [Fact]
        public void ABrokenSongFileIsReportedInAnErrorWindowAndTheTitleStillContinues()
        {
            Directory.CreateDirectory(Path.Combine(StateDataController.dataPath, "Songs"));
            // A file named .zip that isn't a zip.
            File.WriteAllText(Path.Combine(StateDataController.dataPath, "Songs", "broken.zip"), "not a zip");
            Start("GameMenu");
            string screen = Run("wait 1\nkey Enter\nwait 2\nscreen");
            // The error names the bad file, and the title continues to the welcome screen anyway.
            Assert.Contains("DialogError(Clone)/Message  \"Errors were found in this bundle/zip file:\nbroken.zip\"", screen);
            Assert.Contains("Canvas/Menus/WelcomeScreen/", screen);
            Assert.DoesNotContain("DialogError", Run("click DialogError(Clone)/ButtonConfirm\nwait 1\nscreen"));
            NoShellExceptions();
        }

        [Fact]
        public void ASessionTheServerRejectsIsClosedWithAMessage()
        {
            StartServers();
            Start("GameMenu");
            // A token the server doesn't know.
            DBManager.sessionToken = "expired";
            DBManager.username = "ana";
            MenuEvents.current.DoCheckUserInfo();
            string screen = Run("wait 2\nscreen");
            Assert.Contains("MessageWindow/Message  \"Account not found. \r\n Your session has been closed\"", screen);
            // The client logs out as well as showing the message.
            Assert.False(DBManager.LoggedIn);
            Assert.DoesNotContain("MessageWindow", Run("click MessageWindow/ButtonOk\nwait 1\nscreen"));
            // closed by shrinking, the window is whole again for the next message
            Assert.Equal(Vector3.one, Object.FindObjectOfType<SolbeVelMessageWindow>(true).transform.localScale);
        }

        [Fact]
        public void ANotificationShowsItsTypeAndGoesAwayByItself()
        {
            Start("GameMenu");
            Object.FindObjectOfType<SongRecapController>(true).ShowNotificationCheer();
            string screen = Run("wait 1\nscreen");
            Assert.Contains("Notifications/NotificationInfo(Clone)/Text  \"You are now the Dancer of the Week!\"", screen);
            // The icon line shows the notification's type.
            Assert.Equal(new[] { "\"cheer\"" }, screen.Split('\n').Where(l => l.Contains("NotificationInfo(Clone)/Icon")).Select(l => l.Split("  ")[1]));
            // It hides by itself within 4.5 s of being shown.
            Assert.DoesNotContain("NotificationInfo", Run("wait 3.5\nscreen"));
        }
    }
}
