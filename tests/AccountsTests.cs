// Accounts: registration and log-in through the pop-ups, the session kept across starts and checked against the
// stored account, the profile pop-up (picture upload and removal, preferences), and the star-player panels, with
// the MongoDB and HTTP stand-ins running.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using MongoDB.Bson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test drives the game through text commands given to Run, reads the result from its
    /// "screen" dump, and checks the stored accounts directly.
    /// </summary>
    public class AccountsTests : GameTest
    {
        /// <summary>
        /// Store hashes this password into every account it writes, and LogIn sends it by default,
        /// so a stored account can sign in unless a test passes another password.
        /// </summary>
        const string Password = "Secret12";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts the servers afresh
        /// before it touches the menu.
        /// </summary>
        public AccountsTests() => StartServers();

        /// <summary>Runs frames until the condition holds: the database's answers take real time, which frames don't wait for.</summary>
        bool Until(Func<bool> condition)
        {
            // The condition is tested before any frame runs, so an answer that is already there
            // returns at once. Otherwise each pass advances 0.1 s of game time and sleeps 10 ms of
            // real time so the database replies can arrive.
            for (var clock = System.Diagnostics.Stopwatch.StartNew(); !condition(); System.Threading.Thread.Sleep(10))
            {
                // The limit is wall-clock time from the stopwatch, not game time, so a reply that
                // never comes ends in a false result and a failed Assert.True instead of a hung
                // test.
                if (clock.Elapsed.TotalSeconds > 20) return false;
                Run("wait 0.1");
            }
            return true;
        }

        /// <summary>
        /// The dump lists one element per line, as the asserts show: a path, two spaces, then the
        /// quoted text, "[button]" or an image's sprite name in angle brackets.
        /// </summary>
        bool Shows(string text) => Until(() => Run("screen").Contains(text));

        /// <summary>
        /// This writes the account straight into the collection with status "active" and the
        /// password hashed by the game's own HashPassword. A later log-in with Password therefore
        /// matches as if the account had been registered.
        /// </summary>
        void Store(string name, string type = "normal", string picture = "", bool dancerOfWeek = false) =>
            Mongo.Users.Insert(new BsonDocument { { "username", name }, { "password", StateDataController.HashPassword(Password) }, { "type", type },
                { "status", "active" }, { "pictureurl", picture }, { "dancerofweek", dancerOfWeek } });

        /// <summary>
        /// Only the named field changes, through $set on the document whose username matches, so
        /// the rest of the stored account stays as Store wrote it.
        /// </summary>
        void SetStored(string name, string field, BsonValue value) =>
            Mongo.Users.Update(new BsonDocument("username", name), new BsonDocument("$set", new BsonDocument(field, value)), false, false);

        void StartMenu()
        {
            Start("GameMenu");
            // The one-second wait lets the menu scene finish starting before a test opens pop-ups
            // in it.
            Run("wait 1");
        }

        void LogIn(string name, string password = Password)
        {
            MenuEvents.current.DoOpenPopUp("login");
            // The pop-up is opened directly and then given a second before the fields are typed,
            // so the input paths exist when the script reaches them.
            Run($"wait 1\ntype LoginWindow/inputUsername {name}\ntype LoginWindow/inputPassword {password}\nclick LoginWindow/buttonLogin");
        }

        void Register(string name, string password)
        {
            MenuEvents.current.DoOpenPopUp("login");
            // The register window is reached from the log-in pop-up through its register button,
            // with a wait after each step before the next paths are used.
            Run($"wait 1\nclick LoginWindow/buttonRegister\nwait 1\ntype RegisterWindow/inputUsername {name}\ntype RegisterWindow/inputPassword {password}\nclick RegisterWindow/buttonRegister");
        }

        /// <summary>Quits and starts the game again on the same data folder, with fresh statics as in a new process.</summary>
        void Restart()
        {
            // The steps follow a fixed order: stop the host, clear the engine's objects and
            // DOTween's tweens, then reset the game's statics. Only files under the data folder
            // carry over, as after a real restart, which is what the session tests rely on.
            Host.Shutdown();
            EngineLoop.Reset();
            DG.Tweening.DOTween.Clear();
            typeof(GameTest).GetMethod("ResetGameStatics", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            StartMenu();
        }

        string Picture(string name, int width, int height)
        {
            string path = Path.Combine(DataPath, name);
            var texture = new Texture2D(width, height);
            // The format follows the extension: only ".png" gives PNG bytes, so "me.jpeg" is
            // written as JPEG data, which the .jpg test needs.
            File.WriteAllBytes(path, name.EndsWith(".png") ? texture.EncodeToPNG() : texture.EncodeToJPG());
            return path;
        }

        /// <summary>
        /// This is where the HTTP server keeps uploaded profile pictures. The tests read and seed
        /// the files there to check what the server would serve.
        /// </summary>
        string Uploaded(string file) => Path.Combine(Http.DataPath, "files", "profiles", "uploaded_images", file);

        [Fact]
        public void RegisteringSignsInAndTheSessionIsRestoredAtTheNextStart()
        {
            StartMenu();
            Register("dancer1", Password);
            Assert.True(Shows("UserWelcomeWindow/textMeshProUGUI  \"dancer1\""));
            Assert.True(DBManager.LoggedIn);
            // Single also proves registration wrote exactly one account, and the comparison shows
            // the password is stored as the game's hash rather than as typed.
            Assert.Equal(StateDataController.HashPassword(Password), Mongo.Users.All().Single()["password"].AsString);

            Restart();
            // The name reaches the top bar after the restart with no log-in step, so it can only
            // come from the session saved to disk.
            Assert.True(Shows("Canvas/TopBar/ButtonUser/Text  \"dancer1\""));
            // playerType is set only once the stored account has been read, so this waits for the
            // session check and not just the cached name.
            Assert.True(Until(() => DBManager.playerType == "normal"));
            Assert.DoesNotContain("Canvas/buttonLogin", Run("screen"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void RegisterRefusesAnEmptyFieldAndATakenName()
        {
            Store("dancer1");
            StartMenu();
            // The empty password trips the fill-in check first. The name is taken too, but that
            // error is only reached on the second attempt, once a password is typed.
            Register("dancer1", "");
            Assert.True(Shows("RegisterWindow/textError  \"Please fill in all fields.\""));
            Run("type RegisterWindow/inputPassword " + Password + "\nclick RegisterWindow/buttonRegister");
            Assert.True(Shows("RegisterWindow/textError  \"This user already exists, try another username.\""));
            // Both refusals leave the collection as Store left it, with only the first dancer1.
            Assert.Single(Mongo.Users.All());
            Assert.False(DBManager.LoggedIn);
        }

        [Fact]
        public void RegisterShowsAnErrorWhenTheDatabaseCannotBeReached()
        {
            // Port 1 has no server, and the 500 ms selection timeout makes the driver give up
            // quickly, so the error appears well within Until's 20 seconds.
            Environment.SetEnvironmentVariable("GAME_MONGODB_URI", "mongodb://127.0.0.1:1/?serverSelectionTimeoutMS=500");
            StartMenu();
            Register("dancer10", Password);
            Assert.True(Shows("RegisterWindow/textError  \"Could not connect to server.\""));
            // The register button is still listed, so the window stays open for another try after
            // the failure.
            Assert.Contains("RegisterWindow/buttonRegister  [button]", Run("screen"));
        }

        [Fact]
        public void LogInSolvesTheChallengeAndRefusesAWrongPassword()
        {
            Store("dancer2");
            StartMenu();
            // Not being logged in yet, opening a VIP menu shows the exclusive-members dialog
            // instead.
            MenuEvents.current.DoShowVipMessage("menu");
            Assert.Contains("FullscreenPopups/DialogInfo(Clone)/Message  \"This menu is exclusive for VIP members of JDEXE, please login on a VIP account", Run("screen"));
            LogIn("dancer2", "Wrong123");
            Assert.True(Shows("LoginWindow/textError  \"Incorrect username or password.\""));
            Assert.False(DBManager.LoggedIn);

            Run("type LoginWindow/inputPassword " + Password + "\nclick LoginWindow/buttonLogin");
            Assert.True(Shows("UserWelcomeWindow/textMeshProUGUI  \"dancer2\""));
            Assert.Equal(DBManager.sessionToken, PlayerPrefs.GetString("jd_session_token"));
            Assert.Equal("dancer2", SaveDataJSON.LoadPlayerData().username);
            // F6 brings up an overlay that logs the auth requests, and the log-in shows there as a
            // POST.
            Assert.Contains("[SEND:login]</color> POST", Run("key F6\nscreen"));   // the auth debug overlay
        }

        [Fact]
        public void LogInShowsAnErrorWhenTheSignInServerAnswersWithAPageNotJson()
        {
            // The URL map sends the game's "/auth" base to "/portal" instead, so the sign-in
            // request reaches a server path that answers with a page rather than JSON.
            Environment.SetEnvironmentVariable("GAME_URL_MAP", Http.UrlMap.Replace(Http.BaseUrl + "/auth;", Http.BaseUrl + "/portal;"));
            StartMenu();
            LogIn("dancer9");
            Assert.True(Shows("LoginWindow/textError  \"Could not connect to server.\""));
            Assert.Contains("LoginWindow/buttonLogin  [button]", Run("screen"));
        }

        [Fact]
        public void ProfilePopUpUploadsAResizedPictureRemovesItAndSavesThePreferences()
        {
            Store("dancer3");
            StartMenu();
            LogIn("dancer3");
            Assert.True(Shows("UserWelcomeWindow/textMeshProUGUI  \"dancer3\""));
            // Clicking toggleShare turns score sharing on, which the saved preferences show later.
            // The 600x300 picture is picked before the change button is pressed.
            Run("click toggleShare\npick " + Picture("me.png", 600, 300) + "\nclick buttonChangeImage");
            Assert.True(Shows("\"Image uploaded successfully\""));
            var served = new Texture2D(2, 2);
            served.LoadImage(File.ReadAllBytes(Uploaded("dancer3.png")));
            // The upload is scaled keeping its aspect: 600x300 at a 256-pixel width becomes
            // 256x128, as 300 × 256 / 600 = 128.
            Assert.Equal((256, 128), (served.width, served.height));
            // The stored name is the username plus the file's extension, not the picked file's
            // name.
            Assert.Equal("dancer3.png", Mongo.Users.All().Single()["pictureurl"].AsString);
            Run("click DialogInfo(Clone)/ButtonConfirm");
            Assert.True(Shows("UserWelcomeWindow/imageProfile  <dancer3>"));

            Run("click buttonRemoveImage\nwait 1\nclick DialogConfirm(Clone)/ButtonConfirm");
            Assert.True(Shows("\"Image Removed\""));
            Assert.False(File.Exists(Uploaded("dancer3.png")));
            Assert.Equal("", Mongo.Users.All().Single()["pictureurl"].AsString);
            Run("click DialogInfo(Clone)/ButtonConfirm\nwait 1");
            // With the picture removed, the pop-up falls back to the profile_default sprite and
            // hides the remove button.
            Assert.Contains("UserWelcomeWindow/imageProfile  <profile_default>", Run("screen"));
            Assert.DoesNotContain("buttonRemoveImage", Run("screen"));

            Run("click buttonContinue\nwait 1");
            var saved = SaveDataJSON.LoadPlayerData();
            // shareScores is true because of the toggle clicked earlier, and showMature stays
            // false because it was never touched.
            Assert.Equal(("dancer3", true, false), (saved.username, saved.shareScores, saved.showMature));
            // The saved player data must not leak into the system clipboard.
            Assert.DoesNotContain("SaveData", GUIUtility.systemCopyBuffer);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void UploadTakesTheJpegItsPickerOffersAsAJpg()
        {
            Store("dancer4");
            StartMenu();
            LogIn("dancer4");
            Assert.True(Shows("UserWelcomeWindow/textMeshProUGUI  \"dancer4\""));
            // A ".jpeg" file is picked, and the next asserts expect it uploaded and recorded under
            // ".jpg".
            Run("pick " + Picture("me.jpeg", 64, 64) + "\nclick buttonChangeImage");
            Assert.True(Shows("\"Image uploaded successfully\""));
            Assert.True(File.Exists(Uploaded("dancer4.jpg")));
            Assert.Equal("dancer4.jpg", Mongo.Users.All().Single()["pictureurl"].AsString);
        }

        [Fact]
        public void UploadOfAPictureThatCannotBeReadShowsAnError()
        {
            Store("dancer11");
            StartMenu();
            LogIn("dancer11");
            Assert.True(Shows("UserWelcomeWindow/textMeshProUGUI  \"dancer11\""));
            File.WriteAllText(Path.Combine(DataPath, "broken.png"), "not an image");
            Run("pick " + Path.Combine(DataPath, "broken.png") + "\nclick buttonChangeImage");
            // The text file named broken.png must end in the error dialog; the next line checks
            // that no exception escaped from the failed decode.
            Assert.True(Shows("DialogError(Clone)/Message  \"The image could not be read."));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Theory]
        [InlineData("banned", "You have been banned for disruptive behaviour.")]
        [InlineData("inactive", "Your account is inactive.")]
        [InlineData(null, "Account not found.")]
        public void TheSessionCheckLogsOutBannedInactiveAndUnknownAccounts(string status, string message)
        {
            Store("dancer5");
            StartMenu();
            LogIn("dancer5");
            Assert.True(Until(() => DBManager.playerType == "normal"));
            // A null status means the account is deleted, which gives the "not found" case. Any
            // other value is written into the account's status field.
            if (status == null) Mongo.Users.Delete(new BsonDocument("username", "dancer5"), 0);
            else SetStored("dancer5", "status", status);

            MenuEvents.current.DoCheckUserInfo();
            Assert.True(Shows(message));
            Assert.False(DBManager.LoggedIn);
            // Logging out clears the saved token as well as the in-memory session, so the next
            // start cannot restore the account.
            Assert.Equal("", PlayerPrefs.GetString("jd_session_token", ""));
            Assert.Null(SaveDataJSON.LoadPlayerData().username);
        }

        [Fact]
        public void AnExpiredSessionIsRefreshedAtStartAndOneNearItsExpiryWhilePlaying()
        {
            // The first token is made to expire two seconds after log-in, and the 2.1-second sleep
            // lets that pass in real time before the restart.
            Http.Auth.TokenSeconds = 2;
            Store("dancer6");
            StartMenu();
            LogIn("dancer6");
            Assert.True(Until(() => DBManager.playerType == "normal"));
            string first = DBManager.sessionToken;
            System.Threading.Thread.Sleep(2100);

            // The lifetime is raised before the restart so the token issued at start is a long one
            // and is not itself expired at once.
            Http.Auth.TokenSeconds = 1800;
            Restart();
            Assert.True(Until(() => DBManager.playerType == "normal"));
            string second = PlayerPrefs.GetString("jd_session_token");
            Assert.NotEqual(first, second);
            Assert.True(DBManager.LoggedIn);

            // The 300 seconds of game time are expected to bring a refresh while the game is
            // running. The new token must match the one in memory and expire between 1700 and 1800
            // seconds from now.
            Run("wait 300");
            Assert.True(Until(() => PlayerPrefs.GetString("jd_session_token") != second));
            Assert.Equal(DBManager.sessionToken, PlayerPrefs.GetString("jd_session_token"));
            Assert.InRange(DBManager.tokenExpiresAt - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 1700, 1800);
        }

        [Theory]
        [InlineData("vip", "<tagVip>")]
        [InlineData("crew", "<tagCrew>")]
        [InlineData("normal", null)]
        public void TheVipCheckFollowsTheStoredRole(string role, string badge)
        {
            Store("dancer7", type: role);
            StartMenu();
            LogIn("dancer7");
            Assert.True(Until(() => DBManager.playerType == role));
            Assert.Equal(badge != null, StateDataController.CheckForVipStatus());
            Run("click buttonContinue\nwait 1\nclick TopBar/ButtonUser\nwait 1");
            // For "normal" the badge is null, so the search text ends in the two spaces after
            // imageTag. Any tag image at all would then fail the check.
            Assert.Equal(badge != null, Run("screen").Contains("UserWelcomeWindow/imageTag  " + badge));
        }

        [Fact]
        public void TheAccountsPictureAndDancerOfTheWeekAreReadAtLogInAndAtStart()
        {
            Store("star2", picture: "star2.png", dancerOfWeek: true);
            Directory.CreateDirectory(Path.GetDirectoryName(Uploaded("star2.png")));
            File.Copy(Picture("star.png", 8, 8), Uploaded("star2.png"));
            StartMenu();
            LogIn("star2");
            Assert.True(Until(() => DBManager.profileImageName == "star2.png"));
            // This account is stored as "normal", so the VIP check passing here comes from the
            // dancer-of-the-week flag and not from the role.
            Assert.True(StateDataController.CheckForVipStatus());

            Restart();
            // After the restart only the saved session remains, so the flag must be read again
            // from the stored account at start.
            Assert.True(Until(() => DBManager.isDancerOfTheWeek));
            MenuEvents.current.DoOpenPopUp("user-welcome");
            Assert.True(Shows("UserWelcomeWindow/imageProfile  <star2>"));
        }

        [Fact]
        public void TheChallengeEquationIsCutAtItsAnswerNotAtAComparison()
        {
            // Multiplication binds first: 4 * 2 = 8, then 3 + 8 = 11. In the second case 2 * 3 = 6
            // satisfies ">= 6", giving 5, which is only reached if the split is at the final "= ?"
            // and not at the "=" inside ">=".
            Assert.Equal(11, JDAuthManager.EvaluateEquation("3 + 4 * 2 = ?"));
            Assert.Equal(5, JDAuthManager.EvaluateEquation("2 * 3 >= 6 ? 5 : 7 = ?"));
        }

        [Fact]
        public void TheChallengeEquationComparesBeforeItTestsEquality()
        {
            // With "<" evaluated first, 1 < 2 is true and 5 == true is false, giving 9. Testing
            // equality first would give (5 == 1) < 2, which is true and gives 4.
            Assert.Equal(9, JDAuthManager.EvaluateEquation("5 == 1 < 2 ? 4 : 9 = ?"));
        }

        [Fact]
        public void StarPlayerPanelsShowTheStoredDancersWithTheirPictures()
        {
            Store("star1", picture: "star1.png", dancerOfWeek: true);
            Store("dancer8");
            Directory.CreateDirectory(Path.GetDirectoryName(Uploaded("star1.png")));
            File.Copy(Picture("star.png", 8, 8), Uploaded("star1.png"));
            StartMenu();
            Assert.True(StateDataController.hasServerConnection);
            // A new game is created and saved before the main menu is opened.
            DataPersistanceManager.instance.NewGame();
            DataPersistanceManager.instance.SaveGame();
            MenuEvents.current.DoGoMenu("main-menu", "");
            Run("wait 1");

            var home = UnityEngine.Object.FindObjectOfType<MenuHome>(true);
            var holder = (Transform)SceneBuilder.Get(home, "starPlayersHolder");
            Assert.True(Until(() => holder.GetComponentsInChildren<Image>(true).Any(i => i.sprite?.name == "star1")));
            // Only star1, the dancer of the week, appears in the panel with its label. The stored
            // dancer8 adds no text to it.
            Assert.Equal("star1|DANCER OF THE WEEK", string.Join("|", holder.GetComponentsInChildren<TMP_Text>(true).Select(t => t.text)));

            var songInfo = UnityEngine.Object.FindObjectOfType<MenuSongInfo>(true);
            var topScorer = ((GameObject)SceneBuilder.Get(songInfo, "panelPlayerOfTheWeek")).GetComponent<PanelDancerOfTheWeek>();
            // dancer8 has no stored picture, so the top-scorer panel must fall back to the
            // profile_default sprite.
            topScorer.SetScoreData("dancer8", 9000, "3");
            Assert.True(Until(() => topScorer.GetComponentsInChildren<Image>(true).Any(i => i.sprite?.name == "profile_default")));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
