/*
 * Drives the overlay scene with chat scripts and checks the text dump returned by a closing screen
 * command. The dump shows chat bubbles with name, message, avatar and badges, each viewer's Mojo
 * points, the song request queue and avatar purchases; a restart checks that users.data carries
 * points across. Each test calls Start and then Run with newline-separated commands, and the wait
 * steps give the scene time to handle the chat before the screen is read. Where a test asserts no
 * errors, EngineLoop.Exceptions must be empty.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class OverlayTests : GameTest
    {
        /// <summary>
        /// Prefix for paths inside a cloned chat bubble in the screen dump; assertions append the
        /// child path to it.
        /// </summary>
        const string Bubble = "UserChat(Clone)/";
        /// <summary>
        /// Chat argument that grants the reward; the Mojo test shows it lifts a viewer from 100 to
        /// 600.
        /// </summary>
        const string CoinReward = "--reward a33b2e2c-bfe2-42ac-9cb3-98953b65d87b";

        [Fact]
        public void ChatterBecomesABubbleWithBadges()
        {
            Start("overlay");
            // Only the second chat line carries the sub flag, so the SUB badge is expected under
            // Holder2 and absent under Holder1.
            string screen = Run("chat alice hello\nchat carol --sub --color 00FF00 hey\nwait 1\nscreen");
            Assert.Contains(Bubble + "Name  \"alice\"", screen);
            Assert.Contains(Bubble + "Chat/Message  \"hello\"", screen);
            Assert.Contains(Bubble + "Avatar  <avatar_00>", screen);
            Assert.Contains("Holder2/" + Bubble + "SUB  \"SUB\"", screen);
            Assert.DoesNotContain("Holder1/" + Bubble + "SUB", screen);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TagsTypedInTheMessageGiveNoBadgeNorReward()
        {
            Start("overlay");
            // The tags are typed as plain message text, so no badge may appear and Mojo must stay
            // at the starting 100 rather than the 600 the real reward gives.
            string screen = Run("chat mallory hi mod=1\nchat mallory vip=1 subscriber=1 custom-reward-id=a33b2e2c-bfe2-42ac-9cb3-98953b65d87b\nwait 3\nchat mallory !mojo\nwait 2\nscreen");
            Assert.DoesNotContain(Bubble + "MOD", screen);
            Assert.DoesNotContain(Bubble + "VIP", screen);
            Assert.DoesNotContain(Bubble + "SUB", screen);
            Assert.Contains(Bubble + "Mojo  (shown)  \"100\"", screen);
        }

        [Fact]
        public void MojoCommandShowsThePointsAndTheCoinRewardAdds500()
        {
            Start("overlay");
            Assert.Contains(Bubble + "Mojo  (hidden)", Run("chat bob hi\nwait 1\nscreen"));
            Assert.Contains(Bubble + "Mojo  (shown)  \"100\"", Run("chat bob !mojo\nwait 1\nscreen"));
            // 600 is the 100 shown before plus the reward's 500.
            Assert.Contains(Bubble + "Mojo  (shown)  \"600\"", Run($"chat bob {CoinReward}\nwait 3\nchat bob !mojo\nwait 2\nscreen"));
        }

        [Fact]
        public void SongRequestsQueueAndOnlyTheTeamSkips()
        {
            Start("overlay");
            string screen = Run("chat alice hi\nchat alice !sr first song\nchat alice !sr second song\nwait 2\nscreen");
            Assert.Contains("CurrentSong/Song  \"first song\"", screen);
            Assert.Contains("CurrentSong/User  \"alice\"", screen);
            Assert.Contains("NextSong/Song  \"second song\"", screen);
            // A viewer outside the team sends !next, so the current song is unchanged; the host's
            // !next on the next line advances the queue.
            Assert.Contains("CurrentSong/Song  \"first song\"", Run("chat bob !next\nwait 2\nscreen"));
            Assert.Contains("CurrentSong/Song  \"second song\"", Run("chat hostuser !next\nwait 2\nscreen"));
            // The team's !skip on the last queued song leaves no current song in the dump.
            Assert.DoesNotContain("CurrentSong/Song", Run("chat teamuser1 !skip\nwait 2\nscreen"));
            // the played song's coin went to its requester, the skipped one's was lost
            Assert.Contains(Bubble + "Mojo  (shown)  \"200\"", Run("chat alice !mojo\nwait 2\nscreen"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void NewAvatarStopsWhenANonSubOwnsEveryFreeAvatar()
        {
            Start("overlay");
            // The reward is granted first, so the viewer has 600 Mojo when !new shows avatar_10.
            Assert.Contains("NewAvatar  <avatar_10>", Run($"chat alice hi\nchat alice {CoinReward}\nwait 3\nchat alice !new\nwait 1\nscreen"));
            string screen = null;
            // Runs on a background thread with a 30 s Join so a hanging !new fails the test with a
            // message instead of blocking the run.
            var again = new Thread(() => screen = Run("chat alice !new\nwait 1\nscreen")) { IsBackground = true };
            again.Start();
            Assert.True(again.Join(TimeSpan.FromSeconds(30)), "!new never returned");
            Assert.Contains("Error/Text  \"Ya tienes todos los avatares\"", screen);
        }

        [Fact]
        public void ViewersAndTheirPointsAreKeptInUsersData()
        {
            Start("overlay");
            // quit and Host.Shutdown come before the file check, and EngineLoop.Reset clears
            // state, so the second Start can only get the 600 back from users.data.
            Run($"chat alice hi\nchat alice {CoinReward}\nwait 3\nquit");
            Host.Shutdown();
            Assert.True(File.Exists(Path.Combine(DataPath, "users.data")));
            EngineLoop.Reset();
            Start("overlay");
            Assert.Contains(Bubble + "Mojo  (shown)  \"600\"", Run("chat alice back\nchat alice !mojo\nwait 1\nscreen"));
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
