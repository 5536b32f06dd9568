// Dancing: coach selection, the song scored from phones, Joy-Cons and the mouse, pictograms, lyrics, pause.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class DancingTests : GameTest
    {
        /// <summary>A 14 s zip song for two coaches: ten moves a second from 1 s (the 6th and 9th gold), pictograms, lyrics.</summary>
        void InstallSong(string tags)
        {
            // The tests below bear out one move a second: four PERFECTs by 4.5 s and ten
            // judgements by 11 s, with the 6th and 9th moves, at 6 s and 9 s, being the gold ones;
            // both coaches get the same list.
            string moves = SongFiles.MotionData("normal", "normal", "normal", "normal", "normal", "gold", "normal", "normal", "gold", "normal");
            // Times here are in seconds: picto_a at 4 and picto_b at 8 on the main bar, and
            // picto_b at 6 on the left bar, which the pictogram test sees only with the "double
            // pictobar" tag; choreography runs from 0.5 s to 12 s.
            string data = "{\"song\":[{\"videoStartTime\":0,\"songOffset\":0,\"choreoStartTime\":0.5,\"choreoEndTime\":12,\"songEndTime\":0}]," +
                "\"pictograms\":[{\"pictogramName\":\"picto_a\",\"time\":4},{\"pictogramName\":\"picto_b\",\"time\":8}],\"pictogramsLeft\":[{\"pictogramName\":\"picto_b\",\"time\":6}]}";
            // Lyric times are in milliseconds: "Dance " at 3.0–3.5 s and "with me" at 3.5–4.0 s
            // share the first line, which isLineEnding 1 closes, and "all night" at 6.0–7.0 s
            // forms a second line.
            string lyrics = "{\"lyrics\":[{\"time\":3000,\"duration\":500,\"text\":\"Dance \",\"isLineEnding\":0},{\"time\":3500,\"duration\":500,\"text\":\"with me\",\"isLineEnding\":1}," +
                "{\"time\":6000,\"duration\":1000,\"text\":\"all night\",\"isLineEnding\":1}]}";
            // Written as a zip named fiesta in the installed songs folder; video and music are 14
            // s long, and the two motion files are identical, so either coach is judged on the
            // same moves.
            SongFiles.Zip(Path.Combine(DataPath, "JDEXE Files", "Songs"), "fiesta", new Dictionary<string, byte[]>
            {
                ["songdata.json"] = SongFiles.Text(SongFiles.SongData("fiesta", players: 2, tags: tags)),
                ["fiesta_motiondata_0.json"] = SongFiles.Text(moves),
                ["fiesta_motiondata_1.json"] = SongFiles.Text(moves),
                ["fiesta_data.json"] = SongFiles.Text(data),
                ["fiesta_lyrics.json"] = SongFiles.Text(lyrics),
                ["fiesta_video.mp4"] = SongFiles.Mp4(14),
                ["fiesta_music.wav"] = SongFiles.Wav(14),
                ["fiesta_musicpreview.wav"] = SongFiles.Wav(),
                ["pictograms/picto_a.png"] = SongFiles.Png(4, 4),
                ["pictograms/picto_b.png"] = SongFiles.Png(4, 4),
            });
        }

        /// <summary>Profiles Ana (the PC's player), Bo and Cy; the devices joining; from the song's info page, Dance: the coach
        /// selection. Returns what the phones received.</summary>
        string AtCoachSelection(string devices = "phone connect p1 profile2", string tags = "\"pop\"")
        {
            // The song and the profiles go to disk first, then AtMainMenu starts the game and runs
            // the device commands, by default connecting phone p1 as Bo (profile2).
            InstallSong(tags);
            SaveProfiles(("profile1", "Ana", "foxy"), ("profile2", "Bo", "panda"), ("profile3", "Cy", "manedwulf"));
            AtMainMenu(devices);
            // Opens the songs sidebar, the single song's cover, its preview player and then Dance;
            // the waits give each menu time to open before the next click lands on it.
            return Run("click sidebar-songs\nwait 1\nclick SongCover(Clone)\nwait 0.5\nclick PreviewPlayer\nwait 1.5\nclick ButtonDance\nwait 2");
        }

        /// <summary>Dance: the song starts two seconds later (half a second ago when this returns).</summary>
        string Dance() => Run("click ButtonDance\nwait 2.5");

        /// <summary>
        /// Song time in seconds from the game's shared state; Dance leaves it near 0.5, which the
        /// restart check in the pause test relies on.
        /// </summary>
        static double Elapsed => StateDataController.elapsedSongTime;

        /// <summary>
        /// Includes inactive cards; First throws if no card has that player id, so a misspelt id
        /// fails the test rather than yielding null.
        /// </summary>
        static PlayerCardController Card(string id) => Object.FindObjectsOfType<PlayerCardController>(true).First(c => c.GetPlayerId() == id);

        /// <summary>
        /// Texts of the card's feedback labels in child order, which the Joy-Con test shows is the
        /// order the moves were judged in (five PERFECTs, then YEAH for the 6 s gold move).
        /// </summary>
        static string[] Feedback(string id) => Card(id).scorePosition.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();

        static int Count(string[] labels, string label) => labels.Count(l => l == label);

        [Fact]
        public void EachPlayerPicksACoachAndDanceStartsTheSongWithUnassignedPlayersOnCoachZero()
        {
            // By default phone p1 joins as Bo and Ana is the player at the PC; the phone is sent
            // to the coach menu and its Dance button is enabled.
            string phone = AtCoachSelection();
            string screen = Run("screen");
            Assert.Contains("phone p1 < GoMenu codeName=coach-selection info=2", phone);
            Assert.Contains("phone p1 < Message message=enableButtonDance", phone);
            Assert.Contains("CoachSelection/BottomInfo/SongName  \"fiesta song\"", screen);
            Assert.Contains("Coaches/ButtonCoach(Clone)/Coach  <default_coach_0>", screen);
            Assert.Contains("Coaches/ButtonCoach(Clone)/Coach  <default_coach_1>", screen);
            Assert.Contains("CoachSelection/ButtonDance  [button]", screen);

            // The phone picks coach index 1 for Bo; the screen dump lists objects in order, so
            // Bo's panda icon coming after the second coach's line places it under that coach.
            var lines = Run("phone coach 1\nwait 0.2\nscreen").Split('\n').ToList();
            int icon = lines.FindIndex(l => l.EndsWith("PlayerIcons/PlayerIcon(Clone)/Avatar  <panda>"));
            Assert.True(icon > lines.FindIndex(l => l.EndsWith("<default_coach_1>")), "Bo's icon is on the second coach");

            phone = Dance();
            Assert.Contains("phone p1 < GoMenu codeName=dancing", phone);
            // Bo's pick is kept with the phone as its controller; Ana never chose, so she lands on
            // coach 0 with controller type pc.
            Assert.Equal((1, "mobile"), (StateDataController.selectedCoachByPlayerId["profile2"].coachId, StateDataController.selectedCoachByPlayerId["profile2"].controllerType));
            Assert.Equal((0, "pc"), (StateDataController.selectedCoachByPlayerId["profile1"].coachId, StateDataController.selectedCoachByPlayerId["profile1"].controllerType));
            screen = Run("screen");
            Assert.DoesNotContain("MenuCoachSelection", screen);
            Assert.Contains("Gameplay/PlayerCards/PlayerCard(Clone)/PlayerName  \"Ana\"", screen);
            Assert.Contains("Gameplay/PlayerCards/PlayerCard(Clone)/PlayerName  \"Bo\"", screen);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ThePhoneAndTheMouseEarnPointsAndStarsTheStarBarFillsAndTheSongEndsOnTheResults()
        {
            AtCoachSelection();
            // Ana clicks the second coach and Bo takes coach 0 from the phone, so the two players
            // dance to different coaches.
            Run("click ButtonCoach(Clone)#2\nphone coach 0");
            Dance();
            // One block sends a matching phone motion twice with two 0.25 mouse steps and spans
            // half a second of game time, so eight blocks take the song from 0.5 s to 4.5 s, past
            // the moves at 1–4 s: four PERFECTs for each player.
            const string dancing = "phone motion 2.5\nmouse 40 0 0.25\nphone motion 2.6\nmouse 40 0 0.25\n";
            string screen = Run(string.Concat(Enumerable.Repeat(dancing, 8)) + "screen");

            foreach (var id in new[] { "profile1", "profile2" })
            {
                Assert.Equal(4, Count(Feedback(id), "PERFECT"));
                // Four perfect moves already earn the first star on each card; the star test puts
                // that threshold at 2000 points.
                Assert.Equal(1, Card(id).starPosition[0].transform.childCount);
            }
            Assert.Contains("PlayerCards/PlayerCard(Clone)/Feedback/perfect(Clone)  \"PERFECT\"", screen);
            Assert.Contains("PlayerCards/PlayerCard(Clone)/Stars/Star0/star(Clone)  <star>", screen);
            Assert.Contains("PlayerCards/PlayerCard(Clone)/Crown  \"Leader\"", screen);
            Assert.Contains("Gameplay/Scorebar/Star0/star(Clone)  <star>", screen);
            Assert.Contains("Gameplay/Scorebar/Star1/empty(Clone)  <empty>", screen);
            // At 4.5 s picto_b, due at 8 s, is already on the main bar; with the pop tag the left
            // bar does not appear.
            Assert.Contains("Gameplay/Pictobar/Rail/Pictogram(Clone)  <picto_b>", screen);
            Assert.DoesNotContain("PictobarLeft", screen);

            // Eighteen more blocks add 9 s, to about 13.5 s, past the choreography's end at 12 s;
            // by then the gameplay object is off and the recap is active.
            screen = Run(string.Concat(Enumerable.Repeat(dancing, 18)) + "screen");
            var game = Object.FindObjectOfType<GameController>(true);
            Assert.False(game.gameObject.activeSelf);
            Assert.True(Object.FindObjectOfType<SongRecapController>(true).gameObject.activeSelf);
            Assert.DoesNotContain("Canvas/Gameplay", screen);
            Assert.False(StateDataController.isPlayingSong);
            Assert.Equal(new[] { "profile1", "profile2" }, game.sortedScoresIds.OrderBy(id => id));
            Assert.All(game.sortedScoresIds, id => Assert.InRange(Card(id).GetScore("score"), 8000, 13333));
            // Exceptions are let through here only if their stack trace passes through
            // SongRecapController.
            Assert.DoesNotContain(EngineLoop.Exceptions, e => !e.StackTrace.Contains("SongRecapController"));
        }

        [Fact]
        public void PictogramsSlideInAheadOfTheirTimeOnTwoBarsAndStandStillWhilePaused()
        {
            // No phone joins, and the "double pictobar" tag brings in the left bar that carries
            // picto_b at 6 s.
            AtCoachSelection("", "\"double pictobar\"");
            Dance();
            // At 1.5 s picto_a, due at 4 s, is already sliding on the main bar, while the left
            // bar's picto_b, due at 6 s, has not appeared.
            string screen = Run("wait 1\nscreen");
            Assert.Contains("Gameplay/Pictobar  (shown)", screen);
            Assert.Contains("Gameplay/Pictobar/Rail/Pictogram(Clone)  <picto_a>", screen);
            Assert.DoesNotContain("PictobarLeft/Rail/Pictogram", screen);

            var picto = GameHost.Find("Pictobar/Rail/Pictogram(Clone)").transform;
            float x = picto.position.x;
            // Pause lands at 2.0 s of song time; by then the pictogram has moved left but is still
            // right of zero.
            Run("wait 0.5\nkey Pause");
            Assert.True(x > picto.position.x && picto.position.x > 0, "it slides towards the bar's end");
            x = picto.position.x;
            // A second spent paused leaves its x untouched; after resuming, half a second more
            // (song time 2.5 s) moves it on.
            Run("wait 1");
            Assert.Equal(x, picto.position.x);
            Run("key Pause\nwait 0.5");
            Assert.True(picto.position.x < x);

            // Another 1.5 s brings the song to 4.0 s, so picto_b shows on the left bar two seconds
            // ahead of its time; one more second, at 5.0 s, and picto_a (time 4) is gone.
            Assert.Contains("Gameplay/PictobarLeft/Rail/Pictogram(Clone)  <picto_b>", Run("wait 1.5\nscreen"));
            Assert.DoesNotContain("<picto_a>", Run("wait 1\nscreen"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void PictogramsStayOffWhenTheInterfaceSettingSaysNo()
        {
            // Set before the game starts; at 3.5 s, when picto_a (time 4) would already be sliding
            // in, no pictogram exists.
            PlayerPrefs.SetInt("showPictos", 0);
            AtCoachSelection();
            Dance();
            Assert.DoesNotContain("Pictogram(Clone)", Run("wait 3\nscreen"));
        }

        [Fact]
        public void LyricLinesAppearAndFillWordByWord()
        {
            AtCoachSelection("");
            Dance();
            // At 1.2 s the first line, with both its words, is already shown, while the later line
            // for "all night" waits hidden.
            string screen = Run("wait 0.7\nscreen");
            Assert.Contains("Lyrics/Lines/LyricsLine(Clone)  (shown)\nCanvas/Gameplay/Lyrics/Lines/LyricsLine(Clone)/LyricsWord(Clone)  \"Dance \"", screen);
            Assert.Contains("LyricsLine(Clone)/LyricsWord(Clone)  \"with me\"", screen);
            Assert.EndsWith("LyricsLine(Clone)  (hidden)", screen.Split('\n').Last(l => l.Contains("LyricsLine")));

            // At 3.3 s "Dance " (3.0–3.5 s) is partway filled, about 0.6, and "with me" (from 3.5
            // s) has not begun.
            Run("wait 2.1");
            Assert.InRange(Fill("Dance "), 0.1f, 0.9f);
            Assert.Equal(0, Fill("with me"));
            // At 4.4 s "with me" has finished, the first line is hidden, and the second line,
            // holding "all night" ahead of its 6.0 s start, is shown.
            screen = Run("wait 1.1\nscreen");
            Assert.Equal(1, Fill("with me"));
            Assert.Contains("Lyrics/Lines/LyricsLine(Clone)  (hidden)\nCanvas/Gameplay/Lyrics/Lines/LyricsLine(Clone)  (shown)\nCanvas/Gameplay/Lyrics/Lines/LyricsLine(Clone)/LyricsWord(Clone)  \"all night\"", screen);
            // The upcoming word's text2 is opaque yellow before the word is sung.
            Assert.Equal(new Color(1, 1, 0, 1), ((TMP_Text)SceneBuilder.Get(Word("all night"), "text2")).color);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Finds the lyric word whose text1 reads the given text; First throws if no word on screen
        /// matches.
        /// </summary>
        static LyricsController Word(string text) => Object.FindObjectsOfType<LyricsController>().First(w => ((TMP_Text)SceneBuilder.Get(w, "text1")).text == text);

        /// <summary>
        /// Fill of the word's imageFill: 0 before its time, 1 once its duration has passed.
        /// </summary>
        static float Fill(string word) => ((Image)SceneBuilder.Get(Word(word), "imageFill")).fillAmount;

        [Fact]
        public void PauseStopsTheSongUntilResumedRestartGoesBackToCoachSelectionAndExitAsksFirst()
        {
            AtCoachSelection();
            Dance();
            // Pausing at 0.5 s and waiting half a second more opens the pause menu; song time then
            // stays frozen at the value read into at.
            string paused = Run("key Pause\nwait 0.5\nscreen");
            double at = Elapsed;
            Assert.Contains("Gameplay/PauseMenu/Title  \"Paused\"", paused);
            Assert.Contains("Gameplay/PauseMenu/ButtonRestart  [button]", paused);
            Assert.DoesNotContain("ButtonNext", paused);
            // Two seconds paused change neither the song time nor the video, whose player is read
            // from the GameController by name.
            Run("wait 2");
            Assert.Equal(at, Elapsed);
            Assert.False(((UnityEngine.Video.VideoPlayer)SceneBuilder.Get(Object.FindObjectOfType<GameController>(), "videoPlayer")).isPlaying);

            // The phone's pause button resumes: the menu closes and song time moves on by about
            // one second of game time.
            Assert.DoesNotContain("PauseMenu", Run("phone button pause\nwait 1\nscreen"));
            Assert.InRange(Elapsed, at + 0.9, at + 1.1);

            // The phone's pause button pauses again, and Exit asks for confirmation first.
            string exit = Run("phone button pause\nwait 0.1\nclick PauseMenu/ButtonExit\nscreen");
            Assert.Contains("DialogConfirm(Clone)/Message  \"Are you sure you want to exit?\"", exit);
            // Cancel leaves Host.Quit false; only Confirm sets it, and the pause menu is still
            // there for Restart afterwards.
            Run("click DialogConfirm(Clone)/ButtonCancel\nwait 0.5");
            Assert.False(Host.Quit);
            Run("click PauseMenu/ButtonExit\nclick DialogConfirm(Clone)/ButtonConfirm");
            Assert.True(Host.Quit);

            // Restart leaves gameplay for the coach selection with the song no longer playing;
            // dancing again starts the song from zero, so its time is near 0.5 s.
            string coaches = Run("click ButtonRestart\nwait 2\nscreen");
            Assert.DoesNotContain("Canvas/Gameplay", coaches);
            Assert.Contains("Coaches/ButtonCoach(Clone)/Coach  <default_coach_1>", coaches);
            Assert.Contains("CoachSelection/ButtonDance  [button]", coaches);
            Assert.False(StateDataController.isPlayingSong);
            Assert.Contains("Gameplay/PlayerCards/PlayerCard(Clone)/PlayerName  \"Bo\"", Dance() + Run("screen"));
            Assert.InRange(Elapsed, 0.3, 0.7);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void EachPhoneIsJudgedOnItsOwnMotionAStillPhoneGetsXAndGoldMovesCountApart()
        {
            // Two phones: p1 joins as Bo and p2 as Cy.
            AtCoachSelection("phone connect p1 profile2\nphone connect p2 profile3");
            var motions = new List<string>();
            // Collects the player id of every motion the game forwards, so each phone's motions
            // can be checked to reach only its own player.
            GameEvents.current.onMotionSend += (m, id) => motions.Add(id);
            Dance();
            int sent = 0;
            // Steps 0.1 s at a time until 11 s, past the tenth move at 10 s; p1 sends 2.5 each
            // step except between 9 and 10 s, when it sends 9, and p2 always sends 1.
            for (; Elapsed < 11; sent++)
                Run($"phone p1 motion {(Elapsed >= 9 && Elapsed < 10 ? 9 : 2.5)}\nphone p2 motion 1\nwait 0.1");

            // Bo matches the eight normal moves and the 6 s gold move (YEAH, first in the list)
            // but misses the 9 s gold move with the value 9 (GOLDENX): 13 units of 18, and 13 / 18
            // × 13333 ≈ 9629.
            Assert.Equal(8, Count(Feedback("profile2"), "PERFECT"));
            Assert.Equal(new[] { true, false }, Card("profile2").GetGoldMoves());
            Assert.Equal(new[] { "YEAH", "GOLDENX" }, Feedback("profile2").Where(l => l != "PERFECT"));
            Assert.InRange(Card("profile2").GetScore("score"), 9628, 9630);   // 8 moves + 5 for a gold move, of 18 at 13333
            // Cy's constant 1 earns X on the eight normal moves.
            Assert.Equal(8, Count(Feedback("profile3"), "X"));
            // Each loop step sends one motion per phone, so each player's count of forwarded
            // motions equals the number of steps.
            Assert.Equal(new[] { sent, sent }, new[] { "profile2", "profile3" }.Select(id => motions.Count(m => m == id)));
        }

        [Fact]
        public void StarsComeAtExactly2000AndSuperstarAt11000()
        {
            AtCoachSelection();
            Dance();
            var bo = Card("profile2");
            // At 1999 points, one short of the first star, the card has no star and the score
            // bar's Star0 is still empty.
            bo.AddScoreToPlayer(1999);
            // A zero score from the phone follows each direct change before the screen is read.
            string screen = Run("phone score 0\nwait 0.1\nscreen");
            Assert.DoesNotContain("Star0/star(Clone)", screen);
            Assert.Contains("Gameplay/Scorebar/Star0/empty(Clone)  <empty>", screen);

            // One more point makes exactly 2000, and the first star appears on both the card and
            // the score bar.
            bo.AddScoreToPlayer(1);
            screen = Run("phone score 0\nwait 0.1\nscreen");
            Assert.Contains("PlayerCards/PlayerCard(Clone)/Stars/Star0/star(Clone)  <star>", screen);
            Assert.Contains("Gameplay/Scorebar/Star0/star(Clone)  <star>", screen);

            // Adding 9000 makes 11000; after five zero-score events the card shows the SUPERSTAR
            // label and a superstar in its fifth star slot.
            bo.AddScoreToPlayer(9000);
            screen = Run(string.Concat(Enumerable.Repeat("phone score 0\n", 5)) + "wait 0.1\nscreen");
            Assert.Contains("PlayerCard(Clone)/Label/SuperstarLabel(Clone)  \"SUPERSTAR\"", screen);
            Assert.Contains("PlayerCard(Clone)/Stars/Star4/superstar(Clone)  <superstar>", screen);
        }

        [Fact]
        public void TheJoyconsAStartsTheDanceOnlyFromTheCoachSelection()
        {
            // A Joy-Con attaches and phone p1 joins as Bo; Back returns to the song info page,
            // where DPAD_RIGHT is pressed and no dancing menu follows.
            AtCoachSelection("joycon attach\nphone connect p1 profile2");
            string phone = Run("click ButtonBack\nwait 1\njoycon button DPAD_RIGHT\nwait 3");
            Assert.DoesNotContain("codeName=dancing", phone);
            Assert.Contains("MenuSongInfo/ButtonDance", Run("screen"));

            // Going from the song info page's Dance to the coach selection, the same button now
            // starts the dance and the phone is sent to the dancing menu.
            phone = Run("click MenuSongInfo/ButtonDance\nwait 2\njoycon button DPAD_RIGHT\nwait 3");
            Assert.Contains("phone p1 < GoMenu codeName=dancing", phone);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AJoyconIsJudgedOnItsAccelerometerAndRumblesOnAGoldMove()
        {
            // The Joy-Con's accelerometer is set before the dance and stays the same for the whole
            // song.
            AtCoachSelection("joycon attach");
            Run("joycon accel 1.5811388 0 0");
            Dance();
            var joycon = JoyconManager.Instance.j[0];
            while (Elapsed < 6) Run("wait 0.2");
            // No rumble has been sent before the gold move at 6 s.
            Assert.Null(joycon.LastRumble);
            while (Elapsed < 7.5) Run("wait 0.2");

            // By 7.5 s the moves at 1–5 s are PERFECT and the 6 s gold move is YEAH, which also
            // rumbles the Joy-Con with the values checked below.
            Assert.Equal(new[] { "PERFECT", "PERFECT", "PERFECT", "PERFECT", "PERFECT", "YEAH" }, Feedback("profile1"));
            Assert.Equal(new[] { true }, Card("profile1").GetGoldMoves());
            Assert.Equal((160f, 320f, 0.6f, 500), joycon.LastRumble);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
