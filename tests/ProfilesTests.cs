// Profiles: the first dancer card, the Dancer Cards list, the card editor and the Mojo shop, driven through the
// GameMenu scene the host builds; what the player sees and the profile files saved on disk are checked.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class ProfilesTests : GameTest
    {
        /// <summary>
        /// Only engine exceptions whose text names one of these profile-related types fail the
        /// profile tests, so unrelated scene errors do not.
        /// </summary>
        static readonly Regex ProfileCode = new Regex("Profile|DancerCard|Mojo|Reward|Unlockable|Customization|WelcomeScreen|DownloadInfo|DataPersistance");

        string ProfileFile(string id) => Path.Combine(DataPath, "Profiles", id + ".json");

        JObject Saved(string id) => JObject.Parse(File.ReadAllText(ProfileFile(id)));

        /// <summary>
        /// The Profiles directory is created first because File.WriteAllText does not create it.
        /// </summary>
        void SaveProfile(string id, string json)
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "Profiles"));
            File.WriteAllText(ProfileFile(id), json);
        }

        /// <summary>
        /// Reads the colorUiMaterial field of the scene's MenuHandler through SceneBuilder.Get and
        /// returns its material colour, the tint the menu wears.
        /// </summary>
        Color MenuColor() => ((Material)SceneBuilder.Get(Object.FindObjectOfType<MenuHandler>(), "colorUiMaterial")).color;

        /// <summary>
        /// The colour expected on the menu whenever the selected card's colour is cyan: RGB 0, 109,
        /// 149 scaled to 0–1.
        /// </summary>
        static readonly Color Cyan = new Color(0f, 109f / 255f, 149f / 255f, 1f);

        /// <summary>
        /// The exceptions are turned into strings so a failure message shows their text.
        /// </summary>
        void AssertNoProfileExceptions() => Assert.Empty(EngineLoop.Exceptions.Where(e => ProfileCode.IsMatch(e.ToString())).Select(e => e.ToString()));

        /// <summary>Starts the menu scene over the saved profiles, continues to the main menu and opens Dancer Cards.</summary>
        string OpenDancerCards()
        {
            Start("GameMenu");
            Run("wait 1");
            // DoGoMenu jumps to the start menu directly, and the sidebar click then opens Dancer
            // Cards; the returned dump is that screen.
            MenuEvents.current.DoGoMenu("start", "");
            return Run("wait 1\nclick sidebar-dancer-cards\nwait 1\nscreen");
        }

        /// <summary>Clicks the card editor's tile of one reward, as the player does.</summary>
        string ClickReward(string code)
        {
            // Finds the tile by its rewardCode field; First throws if no tile has that code,
            // failing the test.
            var tile = Object.FindObjectsOfType<ButtonReward>().First(b => (string)SceneBuilder.Get(b, "rewardCode") == code);
            // The click goes through the pointer path, so the tile reacts as it would to a
            // player's click.
            PointerInput.Click(tile.gameObject);
            return Run("wait 1\nscreen");
        }

        [Fact]
        public void FirstRunCreatesTheFirstDancerCardOnDisk()
        {
            Start("GameMenu");
            Run("wait 1");
            MenuEvents.current.DoGoMenu("welcome", "");
            Assert.Contains("WelcomeScreen/Welcome/Title  \"Welcome to JDEXE!\"", Run("wait 1\nscreen"));

            var form = Run("click Welcome/ButtonContinue\nwait 1\nscreen");
            // The new-card form starts with the manedwulf avatar and offers Cyan as a colour,
            // while paid colours such as Blue and Tricolor are not listed.
            Assert.Contains("CreateProfile/Card/AvatarHolder/manedwulf(Clone)  <manedwulf>", form);
            Assert.Contains("Colors/UnlockableTile(Clone)/Name  \"Cyan\"", form);
            Assert.DoesNotContain("\"Blue\"", form);
            Assert.DoesNotContain("\"Tricolor\"", form);

            // Clicking the first tile of each list chooses cyan, foxy and the neon background, and
            // the card preview updates before saving.
            var card = Run("type InputName Ana\nclick Colors/UnlockableTile(Clone)\nclick Avatars/UnlockableTile(Clone)\nclick Backgrounds/UnlockableTile(Clone)\nwait 1\nscreen");
            Assert.Contains("CreateProfile/Card/PlayerName  \"Ana\"", card);
            Assert.Contains("CreateProfile/Card/AvatarHolder/foxy(Clone)  <foxy>", card);
            Assert.Contains("CreateProfile/Card/BackgroundFar  <neon_far>", card);

            // Saving moves on to DownloadInfo and tints the menu cyan at once.
            Assert.Contains("WelcomeScreen/DownloadInfo/ButtonContinue", Run("click ButtonSave\nwait 1\nscreen"));
            Assert.Equal(Cyan, MenuColor());
            var saved = Saved("profile1");
            // The file also holds the jdnext star style, which the form never set.
            Assert.Equal(("Ana", "cyan", "foxy", "neon", "jdnext"), ((string)saved["playerName"], (string)saved["color"], (string)saved["avatarName"], (string)saved["backgroundName"], (string)saved["starStyle"]));
            AssertNoProfileExceptions();
            // Continuing past the download info leads to the connection screen.
            Assert.Contains("Canvas/Menus/ConnectionInfo", Run("click DownloadInfo/ButtonContinue\nwait 1\nscreen"));
        }

        [Fact]
        public void TheFirstCardsChosenColourStaysMarkedWhenAnAvatarIsChosen()
        {
            Start("GameMenu");
            Run("wait 1");
            MenuEvents.current.DoGoMenu("welcome", "");
            // Picking an avatar after a colour must not clear the colour's Selected marker.
            var form = Run("wait 1\nclick Welcome/ButtonContinue\nwait 1\nclick Colors/UnlockableTile(Clone)\nclick Avatars/UnlockableTile(Clone)\nwait 0.5\nscreen");
            Assert.Contains("Colors/UnlockableTile(Clone)/Selected  \"Selected\"", form);
            Assert.Contains("Avatars/UnlockableTile(Clone)/Selected  \"Selected\"", form);
        }

        [Theory]
        [InlineData(false, "Canvas/Menus/WelcomeScreen/Welcome")]
        [InlineData(true, "Canvas/Menus/ConnectionInfo")]
        public void TheTitleContinuesToWelcomeOnlyWithoutASavedProfile(bool saved, string screen)
        {
            // The saved file holds only a name, which is enough to count as a profile.
            if (saved) SaveProfile("profile1", "{\"playerName\":\"Ana\"}");
            Start("GameMenu");
            Run("wait 1");
            // Raised directly so the title screen continues; the saved file decides whether it
            // goes to the welcome screen or the connection screen.
            MenuEvents.current.LoadedSongPacks();
            Assert.Contains(screen, Run("wait 1\nscreen"));
        }

        [Fact]
        public void DancerCardsListsCreatesAndSelectsCards()
        {
            // Only some fields are saved; the card shows the saved name and colour, and the main
            // menu button shows the same name.
            SaveProfile("profile1", "{\"playerName\":\"Ana\",\"color\":\"cyan\",\"avatarName\":\"foxy\"}");
            var cards = OpenDancerCards();
            Assert.Contains("MenuDancerCards/Card/TextCard  \"Ana\"", cards);
            Assert.Contains("MenuDancerCards/Card/Rewards/Color  <cyan>", cards);
            Assert.Contains("MainMenu/ButtonProfile/Name  \"Ana\"", cards);

            // The new card is saved on screen first; the confirm on the next line shows it and
            // writes profile2.json.
            Assert.Contains("\"Profile Saved!\"", Run("click ButtonNewCard\nwait 2\ntype InputName Bo\nclick ButtonSave\nwait 1\nscreen"));
            var created = Run("click ButtonConfirm\nwait 2\nscreen");
            Assert.Contains("MenuDancerCards/Card/TextCard  \"Bo\"", created);
            // A newly created card becomes the selected one, so the main menu button shows its
            // name.
            Assert.Contains("MainMenu/ButtonProfile/Name  \"Bo\"", created);
            Assert.Equal("Bo", (string)Saved("profile2")["playerName"]);

            var list = Run("click ButtonChangeProfile\nwait 1\nscreen");
            Assert.Contains("ProfileBars/ProfileBar(Clone)/Name  \"Ana\"", list);
            // The new card's name line must be followed by a ProfileBar Selected line, meaning
            // that bar is marked as the selection.
            Assert.Matches("Name  \"Bo\"\\s+\\S+ProfileBar\\(Clone\\)/Selected", list);
            // Clicking the first profile bar selects the first card again, restoring its cyan
            // tint.
            var selected = Run("click ProfileBar(Clone)\nwait 1\nscreen");
            Assert.Contains("MenuDancerCards/Card/TextCard  \"Ana\"", selected);
            Assert.Contains("MainMenu/ButtonProfile/Name  \"Ana\"", selected);
            Assert.Equal(Cyan, MenuColor());
            // The selection is kept in PlayerPrefs under selectedProfileId.
            Assert.Equal("profile1", PlayerPrefs.GetString("selectedProfileId"));
            AssertNoProfileExceptions();
        }

        [Fact]
        public void TheMenuWearsTheSelectedCardsColourAndTrackFromTheStart()
        {
            SaveProfile("profile1", "{\"playerName\":\"Ana\",\"color\":\"cyan\"}");
            Start("GameMenu");
            Run("wait 1");
            Assert.Equal(Cyan, MenuColor());
            // Before any click, the menu already plays the track held in the handler's lastTrack
            // field.
            Assert.Equal("sommarjobb", SceneBuilder.Get(Object.FindObjectOfType<MenuHandler>(), "lastTrack"));
        }

        [Fact]
        public void ANewCardAndASwitchedCardShowTheirOwnMojo()
        {
            SaveProfile("profile1", "{\"playerName\":\"Ana\",\"mojo\":50}");
            OpenDancerCards();
            // A fresh card starts at 0 Mojo even though the selected card had 50.
            Assert.Contains("MojoCounter/Mojo  \"0\"", Run("click ButtonNewCard\nwait 2\ntype InputName Bo\nclick ButtonSave\nwait 1\nclick ButtonConfirm\nwait 2\nscreen"));
            // Switching by call rather than by click; the next dump already shows 50, with no
            // wait.
            DataPersistanceManager.instance.ChangeSelectedProfileId("profile1");
            Assert.Contains("MojoCounter/Mojo  \"50\"", Run("screen"));
        }

        [Fact]
        public void TheCardEditorBuysAColourWithMojoAndSavesIt()
        {
            SaveProfile("profile1", "{\"playerName\":\"Ana\",\"color\":\"cyan\",\"mojo\":500}");
            OpenDancerCards();
            var colors = Run("click ButtonEdit\nwait 2\nclick TabColors\nwait 1\nscreen");
            // Locked tiles show their price; the blue colour costs 150, so 500 falls to 350.
            Assert.Contains("PanelColors/RewardTile(Clone)/Locked/Price  \"x150\"", colors);

            var bought = ClickReward("blue");
            Assert.Contains("MojoCounter/Mojo  \"350\"", bought);
            Assert.DoesNotContain("\"x150\"", bought);
            // The second click on the now owned colour selects it without charging again; the file
            // still holds 350.
            ClickReward("blue");
            var card = Run("click ButtonSave\nwait 1\nclick ButtonConfirm\nwait 2\nscreen");
            Assert.Contains("MenuDancerCards/Card/Rewards/Color  <blue>", card);

            var saved = Saved("profile1");
            Assert.Equal(("blue", 350), ((string)saved["color"], (int)saved["mojo"]));
            // Only the bought colour is recorded, even though cyan was the card's colour before.
            Assert.Equal(new[] { "blue" }, saved["unlockedColors"].Values<string>());
            AssertNoProfileExceptions();
        }

        [Fact]
        public void APurchaseWhileMojoIsStillCountingEndsTheCountsLoopingSoundAndParticles()
        {
            SaveProfile("profile1", "{\"playerName\":\"Ana\",\"mojo\":500}");
            OpenDancerCards();
            Run("click ButtonEdit\nwait 2\nclick TabColors\nwait 1");
            MenuEvents.current.DoAddMojo(50);   // as the results do; it counts for 10 s
            Run("wait 2");
            // The purchase comes 2 s into the 10 s count, so the counter's looping sound and
            // particles are still running when it lands.
            ClickReward("blue");
            var counter = Object.FindObjectOfType<MojoPlayerController>();
            Assert.False(((AudioSource)SceneBuilder.Get(counter, "audioSource")).loop);
            Assert.False(((ParticleSystem)SceneBuilder.Get(counter, "particlesMojo")).isPlaying);
        }

        [Fact]
        public void TheScoringEffectsTabPlaysTheFeedbackInTheCardPreview()
        {
            SaveProfile("profile1", "{\"playerName\":\"Ana\"}");
            OpenDancerCards();
            const string preview = "EditDancerCard/Card/Feedback/";
            // The scoring effects tab plays a feedback clip in the card preview; 1.5 s in, the
            // dump shows the OK one.
            Assert.Contains(preview + "ok(Clone)  \"OK\"", Run("click ButtonEdit\nwait 2\nclick TabScoringEffects\nwait 1.5\nscreen"));
            var still = Run("click TabColors\nwait 0.5\nscreen");
            // After the tab changes, exactly one feedback object remains, PERFECT, so clips
            // replace each other rather than piling up.
            Assert.Single(still.Split('\n'), l => l.Contains(preview));
            Assert.Contains(preview + "perfect(Clone)  \"PERFECT\"", still);
            AssertNoProfileExceptions();
        }

        [Fact]
        public void APurchaseWithTooLittleMojoChangesNothing()
        {
            SaveProfile("profile1", "{\"playerName\":\"Ana\",\"mojo\":100}");
            OpenDancerCards();
            Run("click ButtonEdit\nwait 2\nclick TabColors\nwait 1");
            // Red costs 600 and the card holds 100, so Mojo and the price tag both stay as they
            // were.
            var shop = ClickReward("red");
            Assert.Contains("MojoCounter/Mojo  \"100\"", shop);
            Assert.Contains("PanelColors/RewardTile(Clone)/Locked/Price  \"x600\"", shop);
            ClickReward("red");
            // A card saved with no colour comes back as golden.
            Assert.Contains("MenuDancerCards/Card/Rewards/Color  <golden>", Run("click ButtonSave\nwait 1\nclick ButtonConfirm\nwait 2\nscreen"));
            var saved = Saved("profile1");
            Assert.Equal(("golden", 100), ((string)saved["color"], (int)saved["mojo"]));
            // No failed purchase adds to unlockedColors.
            Assert.Empty(saved["unlockedColors"]);
        }

        [Theory]
        [InlineData("player", false)]
        [InlineData("vip", true)]
        [InlineData("crew", true)]
        public void AVipRewardStaysLockedForANonVipPlayer(string role, bool unlocks)
        {
            // The static player type is set before the scene starts; only player is refused the
            // VIP-only tricolor, while vip and crew get it written to the file.
            DBManager.playerType = role;
            SaveProfile("profile1", "{\"playerName\":\"Ana\",\"mojo\":100}");
            OpenDancerCards();
            Run("click ButtonEdit\nwait 2\nclick TabColors\nwait 1");
            var shop = ClickReward("tricolor");
            Assert.Equal(!unlocks, shop.Contains("This reward is exclusive for VIP members"));
            Assert.Equal(!unlocks, shop.Contains("PanelColors/RewardTile(Clone)/VipLocked  \"VIP\""));
            Assert.Equal(unlocks, File.ReadAllText(ProfileFile("profile1")).Contains("tricolor"));
        }

        [Fact]
        public void DeletingTheSelectedProfileSelectsAnotherAndTheLastLeavesNone()
        {
            SaveProfile("profile1", "{\"playerName\":\"Ana\"}");
            SaveProfile("profile2", "{\"playerName\":\"Bo\"}");
            // Set before Start so Dancer Cards opens on the second card.
            PlayerPrefs.SetString("selectedProfileId", "profile2");
            Assert.Contains("MenuDancerCards/Card/TextCard  \"Bo\"", OpenDancerCards());

            Assert.Contains("\"Are you sure you want to DELETE this Profile?\"", Run("click ButtonEdit\nwait 2\nclick ButtonDelete\nwait 1\nscreen"));
            // The first confirm deletes and shows the notice; the second dismisses it, and the
            // other card becomes the selection.
            Assert.Contains("\"Bo was deleted\"", Run("click ButtonConfirm\nwait 1\nscreen"));
            var left = Run("click ButtonConfirm\nwait 2\nscreen");
            Assert.Contains("MenuDancerCards/Card/TextCard  \"Ana\"", left);
            Assert.Contains("MainMenu/ButtonProfile/Name  \"Ana\"", left);
            Assert.False(File.Exists(ProfileFile("profile2")));
            Assert.Equal("profile1", PlayerPrefs.GetString("selectedProfileId"));

            // Deleting the only card that is left leaves no card to edit and an empty Profiles
            // folder, yet Dancer Cards must still open.
            Run("click ButtonEdit\nwait 2\nclick ButtonDelete\nwait 1\nclick ButtonConfirm\nwait 1");
            Assert.DoesNotContain("ButtonEdit", Run("click ButtonConfirm\nwait 2\nscreen"));
            Assert.Empty(Directory.GetFiles(Path.Combine(DataPath, "Profiles")));
            Assert.Contains("MenuDancerCards/Title", Run("click sidebar-home\nwait 1\nclick sidebar-dancer-cards\nwait 1\nscreen"));
            AssertNoProfileExceptions();
        }

        [Theory]
        [InlineData("", "Player Name cannot be empty")]
        [InlineData("SeventeenLetters_", "Your player name must be a maximum 16 characters")]
        [InlineData("Ana", "A Dancer Card with this name already exists")]
        public void ANewCardNeedsAShortUniqueName(string name, string message)
        {
            SaveProfile("profile1", "{\"playerName\":\"Ana\"}");
            OpenDancerCards();
            // Each bad name is refused with its message: empty, 17 characters against a limit of
            // 16, or a name already used.
            Assert.Contains(message, Run($"click ButtonNewCard\nwait 2\ntype InputName {name}\nclick ButtonSave\nwait 1\nscreen"));
            // A refused name writes no file, so only the one saved profile remains.
            Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Profiles")));
        }
    }
}
