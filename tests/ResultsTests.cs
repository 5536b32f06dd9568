// After the song: the results (stars, bars, other players' cards, saved scores, Mojo, online submission), Non-Stop
// Shuffle, Challenge for the Top and the workout panels.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test writes its songs and profiles into the data folder, drives the game with Run
    /// scripts, and checks both the screen dump and the profile files.
    /// </summary>
    public class ResultsTests : GameTest
    {
        /// <summary>A 6 s zip song; its moves come one a second from 1 s.</summary>
        void Song(string code, bool vip = false, params string[] moves)
        {
            // Video and music both last 6 s, so a song ends soon after Dance returns and Play's 14
            // s wait reaches the results.
            SongFiles.Zip(Path.Combine(DataPath, "JDEXE Files", "Songs"), code, new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData(code, vip: vip)),
                [code + "_motiondata_0.json"] = SongFiles.Text(SongFiles.MotionData(moves)),
                [code + "_video.mp4"] = SongFiles.Mp4(6),
                [code + "_music.wav"] = SongFiles.Wav(6),
                [code + "_musicpreview.wav"] = SongFiles.Wav(),
            });
        }

        /// <summary>Profiles Ana (the PC's player) and Bo; the menu scene at the main menu with the songs loaded.</summary>
        void Menu(string devices = "")
        {
            SaveProfiles(("profile1", "Ana", "foxy"), ("profile2", "Bo", "foxy"));
            AtMainMenu(devices);
        }

        /// <summary>From the songs menu: the first song, Dance, Dance; the song starts half a second before this returns.</summary>
        void Dance() => Run("click sidebar-songs\nwait 1\nclick SongCover(Clone)\nwait 0.5\nclick PreviewPlayer\nwait 1.5\nclick ButtonDance\nwait 2\nclick ButtonDance\nwait 2.5");

        /// <summary>Dances the first song, the players scoring those points, and returns the results when they are done.</summary>
        string Play(params (string id, int score)[] scores)
        {
            // Scores are added to the cards while the song is still playing, because Dance returns
            // half a second after the song starts.
            Dance();
            foreach (var (id, score) in scores) Card(id).AddScoreToPlayer(score);
            return Run("wait 14\nscreen");
        }

        /// <summary>
        /// First throws when no card has that id, so a player who never joined fails here rather
        /// than at an assert.
        /// </summary>
        static PlayerCardController Card(string id) => Object.FindObjectsOfType<PlayerCardController>().First(c => c.GetPlayerId() == id);

        /// <summary>
        /// Reads the profile back from its file on disk, so the asserts check what was saved and
        /// not what is in memory.
        /// </summary>
        GameData Saved(string id) => JsonConvert.DeserializeObject<GameData>(File.ReadAllText(Path.Combine(DataPath, "Profiles", id + ".json")));

        /// <summary>
        /// Counts matching lines, so each cloned star shows up as one line.
        /// </summary>
        static int Count(string screen, string text) => screen.Split('\n').Count(l => l.Contains(text));

        [Fact]
        public void TheResultsShowTheScoreBarsGoldMoveAndFiveUltrastarsSaveTheProfileAndContinueReturnsToTheMenu()
        {
            Song("fiesta", false, "normal", "normal", "gold", "normal");
            Menu();
            Dance();
            // The mouse movement is read as the player's motion during the moves; the bars, gold
            // move and 13333 below all follow from it.
            string recap = Run(string.Concat(Enumerable.Repeat("mouse 40 0 0.25\nwait 0.25\n", 4)) + "wait 14\nscreen");

            foreach (var line in new[] { "SongName  \"fiesta song\"", "PlayerName  \"Ana\"", "Score  \"13333\"", "HighScore  \"NEW HIGH SCORE!\"",
                "Bars/Bar_perfect/Count  \"3\"", "GoldMoves/Icon_gold_move(Clone)  <gold_move>", "Label_ultrastar  \"ULTRASTAR\"", "ButtonContinue  [button]", "MojoCounter/Mojo  \"8\"" })
                Assert.Contains("Canvas/Recap/" + line, recap);
            // 13333 ranks as ultrastar, so all five star slots are ultrastars and no plain star is
            // left.
            Assert.Equal(5, Count(recap, "Recap/Stars/ULTRASTAR/ultrastar(Clone)"));
            Assert.DoesNotContain("Stars/STAR", recap);
            var ana = Saved("profile1");
            // The 3 in the performance string is the same count as the three perfect bars on
            // screen.
            Assert.Equal((13333, 8, "0.0.0.0.3.0", "1"), (ana.justdance_songScores["fiesta"], ana.justdance_songStars["fiesta"], ana.justdance_songPerformance["fiesta"], ana.justdance_goldPerformance["fiesta"]));
            // On a first play, starsEarned and mojo both equal the song's 8 stars.
            Assert.Equal((1, 8, 8), (ana.playedSongs, ana.starsEarned, ana.mojo));

            string menu = Run("click ButtonContinue\nwait 1\nscreen");
            Assert.DoesNotContain("Canvas/Recap", menu);
            Assert.Contains("Canvas/Menus/MainMenu/MenuOptions/MenuSongs/SongList/Songs/SongCover(Clone)/Title/Text  \"fiesta song\"", menu);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ALowerScoreKeepsTheBestButCountsThePlayAndStarsEarnedGrowOnlyByNewStars()
        {
            Song("fiesta");
            Menu();
            // The first play sets the best at 6000 with 3 stars.
            Play(("profile1", 6000));
            Run("click ButtonContinue\nwait 1");
            string lower = Play(("profile1", 4000));
            Assert.DoesNotContain("NEW HIGH SCORE!", lower);
            Assert.Equal(2, Count(lower, "Recap/Stars/STAR/star(Clone)"));
            var ana = Saved("profile1");
            // Mojo adds every play's stars (3 + 2 = 5), but starsEarned stays at 3 because 2 stars
            // beats nothing, and the best score stays at 6000.
            Assert.Equal((6000, 3, 2, 3, 5), (ana.justdance_songScores["fiesta"], ana.justdance_songStars["fiesta"], ana.playedSongs, ana.starsEarned, ana.mojo));

            Run("click ButtonContinue\nwait 1");
            Assert.Contains("Recap/HighScore  \"NEW HIGH SCORE!\"", Play(("profile1", 8000)));
            ana = Saved("profile1");
            // A new best of 4 stars raises starsEarned by only the one new star (3 to 4), while
            // mojo gains all four (5 + 4 = 9).
            Assert.Equal((8000, 4, 3, 4, 9), (ana.justdance_songScores["fiesta"], ana.justdance_songStars["fiesta"], ana.playedSongs, ana.starsEarned, ana.mojo));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheWinnerIsASuperstarAndTheRunnerUpsCardCountsAStarAtExactly2000AndBothProfilesAreSaved()
        {
            Song("fiesta");
            // Bo joins as a second player through a phone holding profile2.
            Menu("phone connect p1 profile2");
            string recap = Play(("profile1", 11000), ("profile2", 2000));

            // The winner's 11000 shows as five superstars.
            Assert.Equal(5, Count(recap, "Recap/Stars/SUPERSTAR/superstar(Clone)"));
            foreach (var line in new[] { "Rank  \"2\"", "Name  \"Bo\"", "Score  \"2000\"", "HighScore  \"NEW HIGH SCORE!\"", "Stars/Star0  <star>" })
                Assert.Contains("Canvas/Recap/Players/PlayerRecap/" + line, recap);
            // 2000 is exactly the first star: Star0 is shown and Star1 is not.
            Assert.DoesNotContain("PlayerRecap/Stars/Star1", recap);
            Assert.Equal((11000, 6, 1), (Saved("profile1").justdance_songScores["fiesta"], Saved("profile1").justdance_songStars["fiesta"], Saved("profile1").playedSongs));
            // The second player's profile is saved too, with its own score and stars.
            Assert.Equal((2000, 1, 1), (Saved("profile2").justdance_songScores["fiesta"], Saved("profile2").justdance_songStars["fiesta"], Saved("profile2").playedSongs));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void MojoGoesToThePcsProfileOnlyAndARunnerUpsCardDropsTheSpecialStarsOfAnEarlierResult()
        {
            Song("fiesta");
            Menu("phone connect p1 profile2");
            // Bo's first result is high enough to earn special stars.
            Play(("profile1", 12000), ("profile2", 11000));
            string recap = Run("click ButtonContinue\nwait 1") + Play(("profile1", 8000), ("profile2", 2000));
            // After a later 2000, Bo's card shows only the one plain star and none of the first
            // round's special stars.
            Assert.Contains("Canvas/Recap/Players/PlayerRecap/Stars/Star0  <star>", recap);
            // 18 is Ana's mojo alone; none of Bo's stars are added to it.
            Assert.Contains("Canvas/Recap/MojoCounter/Mojo  \"18\"", recap);

            // Another profile saved from the menus gets none of it.
            Run("click ButtonContinue\nwait 1");
            // Selecting Bo's profile and saving a favourite writes profile2 from the menus, which
            // must not carry any mojo.
            DataPersistanceManager.instance.ChangeSelectedProfileId("profile2");
            Run("click SongCover(Clone)\nwait 0.5\nclick PreviewPlayer\nwait 1.5\nclick ButtonAddFavorites\nwait 1");
            Assert.Equal((18, 0), (Saved("profile1").mojo, Saved("profile2").mojo));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheScoreIsSubmittedOnlyWhenThePlayerSharesScores(bool share)
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "server", "catalog"));
            // The catalog has to list the song before the server will take a score for it.
            File.WriteAllText(Path.Combine(DataPath, "server", "catalog", "songs.json"), "[{\"codename\":\"fiesta\",\"songname\":\"fiesta song\",\"status\":\"active\",\"type\":\"normal\"}]");
            StartServers();
            Song("fiesta");
            Menu();
            Login("ana");
            // Set after login, just before playing, because it decides whether the result is sent.
            DBManager.shareScores = share;
            string recap = Play(("profile1", 7000));

            string scores = Path.Combine(DataPath, "server", "scores.json");
            // The server's scores file only appears once a score has been submitted.
            Assert.Equal(share, File.Exists(scores));
            if (share) Assert.Contains("\"score\": 7000", File.ReadAllText(scores));
            // The notification appears only when the score was sent.
            Assert.Equal(share, recap.Contains("Notifications/NotificationInfo(Clone)/Text  \"You are now the Dancer of the Week!\""));
        }

        /// <summary>Runs the game half a second at a time until the screen shows that text (at most 40 s).</summary>
        string Until(string text)
        {
            // If the text never shows, the last screen is returned and the caller's assert fails
            // with it (80 × 0.5 s = 40 s).
            string screen = "";
            for (int i = 0; i < 80 && !screen.Contains(text); i++) screen = Run("wait 0.5\nscreen");
            return screen;
        }

        [Fact]
        public void NonStopShufflePlaysRandomSongsBackToBackSkipsVipSongsAndEndsWhenNoneIsLeft()
        {
            foreach (var code in new[] { "alpha", "beta", "gamma" }) Song(code);
            Song("delta", vip: true);
            Menu();
            var played = new List<string>();
            // Shuffle starts from the home panel's activity tile and counts down from 9 s.
            Run("click sidebar-home\nwait 1\nclick ActivityNonStopShuffle");
            Assert.Contains("BottomInfo/StartTimer  \"Start in 9s\"", Until("Start in 9s"));
            Until("Canvas/Gameplay/PlayerCards");
            // One song code is recorded per round; the order is random, so it is sorted before
            // comparing.
            played.Add(StateDataController.songNameCode);
            // While songs are left, the results offer Next and start the next song by themselves
            // after 5 s.
            Assert.Contains("Canvas/Recap/ButtonNext  [button]", Until("Recap/StartTimer  \"Next Song in 5s\""));

            Until("Canvas/Gameplay/PlayerCards");
            played.Add(StateDataController.songNameCode);
            // Mid-song, the pause menu offers Next while songs are left.
            Assert.Contains("Gameplay/PauseMenu/ButtonNext  [button]", Run("key Pause\nwait 0.5\nscreen"));
            Run("click PauseMenu/ButtonNext");
            Until("Canvas/Gameplay/PlayerCards");
            played.Add(StateDataController.songNameCode);
            // On the last song there is nothing to skip to, so Next is gone.
            Assert.DoesNotContain("ButtonNext", Run("key Pause\nwait 0.5\nscreen"));
            // The second Pause resumes the song, and it plays to the end of the list.
            string end = Run("key Pause\nwait 0.5") + Until("Song List Finished!");

            // Each of the three non-VIP songs plays exactly once, and the VIP song never does.
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, played.OrderBy(c => c));
            Assert.Contains("Canvas/Recap/ButtonContinue  [button]", end);
            Assert.DoesNotContain("Recap/ButtonNext", end);
            // The song skipped with Next is not counted, so only the first and third songs count
            // as played.
            Assert.Equal(2, Saved("profile1").playedSongs);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ShuffleWithOnlyVipSongsForANonVipPlayerSaysSoInsteadOfHanging()
        {
            // A VIP song is the only one installed, and the player isn't VIP.
            Song("delta", vip: true);
            Menu();
            string screen = Run("click sidebar-home\nwait 1\nclick ActivityNonStopShuffle\nwait 1\nscreen");
            Assert.Contains("DialogInfo(Clone)/Message  \"There are no songs left to shuffle\"", screen);
            // The dialog appears in place of coach selection, so shuffle never waits for a song
            // that can't come.
            Assert.DoesNotContain("MenuCoachSelection", screen);
        }

        [Fact]
        public void AfterTheShuffleEndsTheNextResultsNoLongerSayTheListIsFinished()
        {
            // With one song, shuffle runs out after the first song.
            Song("alpha");
            Menu();
            Run("click sidebar-home\nwait 1\nclick ActivityNonStopShuffle");
            Until("Song List Finished!");
            Run("click ButtonContinue\nwait 1");
            // The finished-list message belongs to shuffle only and must be gone from a plain
            // play's results.
            Assert.DoesNotContain("Song List Finished!", Play());
        }

        [Theory]
        [InlineData("ana", true, new[] { "zoe", "max", "lia" })]
        [InlineData("ana", false, new[] { "zoe", "max", "lia", "ana", "bob", "cy" })]
        [InlineData(null, false, new[] { "zoe", "max", "lia", "ana", "bob", "cy" })]
        public void ChallengeListsTheWorldTopAboveThePlayersBestAndGoesToCoachSelectionInThatMode(string user, bool share, string[] rivals)
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "server", "catalog"));
            File.WriteAllText(Path.Combine(DataPath, "server", "catalog", "songs.json"), "[{\"codename\":\"fiesta\",\"songname\":\"fiesta song\",\"status\":\"active\",\"type\":\"normal\"}]");
            // Seven players on the world board with falling scores; ana is fourth with 7000.
            File.WriteAllText(Path.Combine(DataPath, "server", "scores.json"), "[" + string.Join(",", new[] { ("zoe", 12000), ("max", 11000), ("lia", 9000), ("ana", 7000), ("bob", 5000), ("cy", 3000), ("dan", 1000) }
                .Select(s => $"{{\"username\":\"{s.Item1}\",\"codename\":\"fiesta\",\"score\":{s.Item2},\"updated_at\":\"2026-01-01 10:00:00\"}}")) + "]");
            StartServers();
            Song("fiesta");
            Menu();
            if (user != null) Login(user);
            DBManager.shareScores = share;
            // Challenge is reached from the song preview, like Dance.
            string list = Run("click sidebar-songs\nwait 1\nclick SongCover(Clone)\nwait 0.5\nclick PreviewPlayer\nwait 1.5\nclick ButtonChallenge\nwait 1\nscreen");

            // A logged-in, sharing player sees only the players ranked above their best; otherwise
            // the top six are listed and the seventh (dan) is left out.
            Assert.Equal(rivals, list.Split('\n').Where(l => l.Contains("MenuChallengeForTheTop/TopPlayers/TopPlayer(Clone)/textPlayerName")).Select(l => l.Split('"')[1]));
            // When logged in and sharing, the player's own entry is kept in leaderBoardTop in
            // addition to the rivals shown.
            Assert.Equal(rivals.Length + (user != null && share ? 1 : 0), StateDataController.leaderBoardTop.Count);
            // Continue leads to coach selection with the challenge mode label.
            Assert.Contains("BottomInfo/Gamemode  \"CHALLENGE FOR THE TOP\"", Run("click MenuChallengeForTheTop/ButtonContinue\nwait 1\nscreen"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void EachPlayersWorkoutPanelCountsCaloriesFromTheMotionAndTheyAreSavedToTheProfile()
        {
            Song("fiesta");
            Menu("phone connect p1 profile2");
            // Bo's phone then sends motion every 0.1 s until song time 4.
            Dance();
            while (StateDataController.elapsedSongTime < 4) Run("phone p1 motion 15\nwait 0.1");
            string screen = Run("screen");
            Assert.Contains("Gameplay/Workout/Time  \"00 : 02\"", screen);
            Assert.Contains("Workout/Players/WorkoutPlayer(Clone)/Name  \"Bo\"", screen);
            // Max compares the strings, which works here because every value has the same "0.0
            // kCal" shape.
            string kcal = screen.Split('\n').Where(l => l.Contains("WorkoutPlayer(Clone)/Calories")).Select(l => l.Split('"')[1]).Max();

            Run("wait 14");
            // Only Bo moved, so only profile2 gains calories, and the panel's one-decimal text
            // matches the saved value.
            Assert.InRange(Saved("profile2").caloriesBurned, 0.25f, 0.4f);
            Assert.Equal(kcal, Saved("profile2").caloriesBurned.ToString("F1") + " kCal");
            Assert.Equal(0, Saved("profile1").caloriesBurned);
        }

        void Login(string user)
        {
            // The password is stored hashed, as the server checks it.
            Mongo.Users.Insert(new MongoDB.Bson.BsonDocument { { "username", user }, { "password", Servers.AuthService.HashPassword("pw") }, { "type", "normal" }, { "status", "active" }, { "pictureurl", "" }, { "dancerofweek", false } });
            object challenge = Http.Auth.Challenge();
            // The responses are typed as object, so their fields are read by reflection.
            string Prop(object o, string name) => (string)o.GetType().GetProperty(name).GetValue(o);
            // The login answers the server's challenge by evaluating its equation and turning the
            // result into the secret.
            DBManager.sessionToken = Prop(Http.Auth.Login(user, "pw", Prop(challenge, "challenge_id"), JDAuthManager.ComputeSecret(JDAuthManager.EvaluateEquation(Prop(challenge, "equation")))), "session_token");
            DBManager.username = user;
        }
    }
}
