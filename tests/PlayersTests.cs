/*
 * Tests the phone link over DarkRift, Joy-Con input and the connection screens.
 * StartAtConnectionScreen writes one JSON profile per name and then opens the connection-info menu
 * of the GameMenu scene. Each test then sends phone or joycon script commands through Run and
 * reads lines such as "phone p1 < Tag field=value" for what the game sent back. Lobby state is
 * checked in ServerManager's two dictionaries and in StateDataController's player lists. The last
 * theory serializes each payload type into a DarkRift Message and reads it back field by field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DarkRift;
using Host;
using MultiplayerGameModels;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Players and controllers: the phone link over DarkRift, Joy-Cons, the connection screens.</summary>
    public class PlayersTests : GameTest
    {
        /// <summary>Saved profiles (profile1, profile2, …), then the menu scene on the connection screen.</summary>
        void StartAtConnectionScreen(params string[] names)
        {
            // The directory is created first because File.WriteAllText does not create it.
            Directory.CreateDirectory(Path.Combine(DataPath, "Profiles"));
            // Name i is written to profile{i + 1}.json, so the first name becomes profile1, the id
            // the phone and Joy-Con assertions expect.
            for (int i = 0; i < names.Length; i++)
                File.WriteAllText(Path.Combine(DataPath, "Profiles", $"profile{i + 1}.json"), $"{{\"playerName\":\"{names[i]}\",\"avatarName\":\"wulf\",\"color\":\"golden\"}}");
            Start("GameMenu");
            Run("wait 0.1");
            // Goes straight to the connection screen by event rather than by clicking through the
            // menus.
            MenuEvents.current.DoGoMenu("connection-info", "");
            Run("wait 0.5");
        }

        /// <summary>
        /// File names only, sorted, so the result can be compared with an expected array whatever
        /// order the directory listing uses.
        /// </summary>
        static string[] ProfileFiles(string dataPath) => Directory.GetFiles(Path.Combine(dataPath, "Profiles")).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        [Fact]
        public void PhoneJoinsWithACardGetsTheSongsAndItsNextLeavesTheConnectionScreen()
        {
            StartAtConnectionScreen("Ana", "Bo");
            // Put into the static song table before a phone connects, so the SongList sent on
            // login includes it; players = 1 arrives as coachesCount=1.
            StateDataController.songs["sunny"] = new Song { codeName = "sunny", name = "Sunny", artist = "Band", difficulty = 2, players = 1 };

            // The phone logs in as profile2, so it is offered the profile1 card and then receives
            // LoginSuccessful for profile2.
            string phone = Run("phone connect p1 profile2");

            Assert.Contains("phone p1 < PlayerConnected", phone);
            Assert.Contains("phone p1 < Cards playerId=profile1 username=Ana avatar=wulf color=golden", phone);
            Assert.Contains("phone p1 < SongList codeName=sunny name=Sunny artist=Band difficulty=2 coachesCount=1", phone);
            Assert.Contains("phone p1 < LoginSuccessful id=profile2", phone);
            string screen = Run("wait 0.1\nscreen");
            Assert.Contains("PlayersPanel/PlayerChip(Clone)/textPlayer  \"Bo\"", screen);
            // Assert.Single requires exactly one visible Continue button line once a player has
            // joined.
            Assert.Single(screen.Split('\n'), l => l.EndsWith("ConnectionInfo/ButtonContinue  [button]"));
            // The first player in the lobby wears the leader crown; after the second phone joins,
            // the check further on still finds exactly one crown.
            Assert.Contains("PlayersPanel/PlayerChip(Clone)/Outline/Crown  \"leader\"", screen);
            Assert.Contains("Notifications/PlayerNotification(Clone)/textNotification  \"Bo has joined the game\"", screen);
            // Logging in from a phone also makes that profile the selected one.
            Assert.Equal("profile2", DataPersistanceManager.instance.GetSelectedProfileId());

            // A second phone is offered only the cards of profiles not in the lobby.
            string second = Run("phone connect p2");
            Assert.Contains("phone p2 < Cards playerId=profile1", second);
            Assert.DoesNotContain("phone p2 < Cards playerId=profile2", second);
            Assert.Single(Run("screen").Split('\n'), l => l.EndsWith("Crown  \"leader\""));
            Assert.Empty(EngineLoop.Exceptions);

            // The button message names main-menu as its target, so it leaves the connection
            // screen.
            Run("phone p1 button next main-menu\nwait 0.5");
            screen = Run("screen");
            Assert.Contains("Canvas/Menus/MainMenu", screen);
            Assert.DoesNotContain("Canvas/Menus/ConnectionInfo", screen);

            // The hidden Continue no longer answers: a later "next" elsewhere stays there.
            MenuEvents.current.DoGoMenu("welcome", "");
            Assert.DoesNotContain("Canvas/Menus/MainMenu", Run("phone button next\nwait 0.1\nscreen"));
        }

        [Fact]
        public void PhoneInputReachesTheGameAndTheGameReachesThePhones()
        {
            StartAtConnectionScreen("Ana", "Bo");
            Run("phone connect p1\nphone connect p2");
            var got = new List<string>();
            // The handlers append to one list in call order, so the assertion checks both the
            // routing and the sequence.
            GameDevicesEvents.current.onReceiveMovementData += (m, id) => got.Add($"motion {m} {id}");
            MenuEvents.current.onScorePoints += (s, id) => got.Add($"score {s} {id}");
            MenuEvents.current.onSelectedCoachFromDevice += (c, id, type) => got.Add($"coach {c} {id} {type}");

            // p1 and p2 connected without a profile, and the expected ids show p1 acting as
            // profile1 and p2 as profile2.
            Run("phone p1 motion 2.5\nphone p2 score 300\nphone p1 coach 1");
            MenuEvents.current.DoSendMessage("enableButtonDance");
            MenuEvents.current.SendMenuToDevice("coach-selection", "2");
            // The star goes only to the phone whose player is profile2, while the message and the
            // menu change go to every phone.
            MenuEvents.current.DoGetStar("profile2");
            string phones = Run("wait 0.1");

            Assert.Equal(new[] { "motion 2.5 profile1", "score 300 profile2", "coach 1 profile1 mobile" }, got);
            foreach (var p in new[] { "p1", "p2" })
            {
                Assert.Contains($"phone {p} < Message message=enableButtonDance", phones);
                Assert.Contains($"phone {p} < GoMenu codeName=coach-selection info=2", phones);
            }
            Assert.Contains("phone p2 < GivePlayerStar playerId=profile2", phones);
            Assert.DoesNotContain("phone p1 < GivePlayerStar", phones);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void LeavingPhonesAreForgottenAndOnlyPlayersLeaveTheLobby()
        {
            StartAtConnectionScreen("Ana", "Bo");
            // p2 asks for a profile that does not exist; the final lists leave profile2 as the
            // only player, held by p3.
            Run("phone connect p1\nphone connect p2 nobody\nphone connect p3");

            // p2 is dropped first, and only one "has left" notice is expected because p2 never
            // became a player.
            string left = Run("phone disconnect p2\nphone disconnect p1\nwait 0.1\nscreen");

            Assert.Contains("\"Ana has left the game\"", left);
            Assert.DoesNotContain("textPlayer  \"Ana\"", left);
            Assert.Contains("textPlayer  \"Bo\"", left);
            // The connected and active lists and both ServerManager maps must all agree that only
            // profile2 remains.
            Assert.Equal(new[] { "profile2" }, StateDataController.connectedPlayers);
            Assert.Equal(new[] { "profile2" }, StateDataController.activePlayers);
            var server = ServerManager.Instance;
            Assert.Equal(new[] { "profile2" }, server.playerIdToClient.Keys);
            Assert.Equal(new[] { "profile2" }, server.clientIDtoPlayer.Values.Select(u => u.userId));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void APlayerLoggedInAgainOnANewConnectionStaysWhenTheOldOneDrops()
        {
            StartAtConnectionScreen("Ana");
            Run("phone connect p1 profile1");
            var server = ServerManager.Instance;
            // A second raw DarkRift client on the same server port, standing in for the same phone
            // reconnecting.
            using var again = new DarkRift.Client.DarkRiftClient();
            again.Connect(IPAddress.Loopback, server.GetComponent<DarkRift.Server.Unity.XmlUnityServer>().Port, true);
            using (var login = Message.Create((ushort)MultiplayerEnums.Tags.Login, new UserLogin { userId = "profile1" }))
                again.SendMessage(login, SendMode.Reliable);
            // Logging in again as profile1 must rebind profile1 to the new client; RunUntil runs
            // the engine loop until that is true.
            Assert.True(EngineLoop.RunUntil(() => server.playerIdToClient["profile1"].ID == again.ID));

            // The old connection drops while profile1 already points at the new client, so the
            // player must stay mapped to the new client and remain active.
            Run("phone disconnect p1");
            Assert.True(EngineLoop.RunUntil(() => server.clientIDtoPlayer.Count == 1));
            Assert.Equal(again.ID, server.playerIdToClient.GetValueOrDefault("profile1")?.ID);
            Assert.Equal(new[] { "profile1" }, StateDataController.activePlayers);
        }

        [Fact]
        public void ConnectionScreenShowsTheCodeAndTheAppLinkAndAJoyconJoinsAndGoesBack()
        {
            StartAtConnectionScreen("Ana");
            var lan = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                .Select(ip => ip.GetAddressBytes()).FirstOrDefault(b => (b[0] == 192 || b[0] == 172 || b[0] == 10) && b[3] != 1);

            string screen = Run("click ButtonControllerApp\nscreen");

            // Without such an address, no code line is expected on the screen.
            if (lan != null) Assert.Contains($"ConnectionInfo/Code  \"{lan[3]}\"", screen);
            else Assert.DoesNotContain("ConnectionInfo/Code", screen);
            Assert.Contains("ConnectionInfo/ControllerMenu/ModePhoneOpen/Text", screen);
            Assert.Single(screen.Split('\n'), l => l.EndsWith("ConnectionInfo/ButtonContinue  [button]"));
            // The app download link is expected in Application.OpenedUrls after the click.
            Assert.Contains("https://download.studio.example/jdexe-controllerapp", Application.OpenedUrls);
            screen = Run("click ButtonAddPlayer\nwait 0.5\nscreen");
            Assert.Contains("PopUps/ConnectionPanel  (shown)", screen);
            if (lan != null) Assert.Contains($"PopUps/ConnectionPanel/Code  \"{lan[3]}\"", screen);
            Assert.DoesNotContain("PopUps/ConnectionPanel", Run("click ButtonClose\nwait 1.5\nscreen"));

            // Joy-Con mode replaces the phone text, and the attached Joy-Con takes the only
            // profile, so its chip shows and profile1 joins the Joy-Con list.
            screen = Run("click ModeJoycon\nwait 1\njoycon attach\nscreen");
            Assert.Contains("ModeJoyconOpen/Text  \"Pair a Joy-Con to join\"", screen);
            Assert.DoesNotContain("ModePhoneOpen", screen);
            Assert.Contains("PlayerChip(Clone)/textPlayer  \"Ana\"", screen);
            Assert.Equal(new[] { "profile1" }, StateDataController.joyconConnectedPlayers);
            Assert.Empty(EngineLoop.Exceptions);

            bool wentBack = false;
            MenuEvents.current.onBackPressed += () => wentBack = true;
            // On the connection screen, DPAD_DOWN from a Joy-Con raises onBackPressed.
            Run("joycon button DPAD_DOWN\nwait 0.1");
            Assert.True(wentBack);
        }

        [Fact]
        public void AJoyconWithNoFreeProfileGetsANewOneAndRevisitsKeepItsPlayer()
        {
            StartAtConnectionScreen("Ana");
            // The phone takes the only saved profile, so the Joy-Con finds none free and a new
            // profile2.json is written with a generated newPlayer_ name and the manedwulf avatar.
            Run("phone connect p1\njoycon attach\nwait 0.1");

            var saved = File.ReadAllText(Path.Combine(DataPath, "Profiles", "profile2.json"));
            Assert.Matches("\"playerName\": \"newPlayer_\\d+\"", saved);
            Assert.Contains("\"avatarName\": \"manedwulf\"", saved);
            Assert.Equal(new[] { "profile2" }, StateDataController.joyconConnectedPlayers);

            // Leaving and reopening the controllers screen must show the same two players, keep
            // exactly two profile files and keep a single JoyconController.
            string screen = Run("click ConnectionInfo/ButtonContinue\nwait 1\nclick ButtonControllers\nwait 0.5\nscreen");

            Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("PlayerChip(Clone)/textPlayer")));
            Assert.Equal(new[] { "profile1.json", "profile2.json" }, ProfileFiles(DataPath));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<JoyconController>());
        }

        [Fact]
        public void JoyconStickAndDpadBecomeMenuButtonsOncePerPush()
        {
            StartAtConnectionScreen("Ana");
            Run("joycon attach");
            var pressed = new List<string>();
            // Each entry is the controller index followed by the button name, so "0right" is
            // controller 0.
            MenuEvents.current.onJoyconButtonPressed += (i, b) => pressed.Add(i + b);

            // Trace: 0.8 gives right; holding it and easing to 0.3 and 0.1 adds nothing; -0.9
            // gives left once; returning to 0 adds nothing, and DPAD_RIGHT is reported as "a".
            Run("joycon stick 0.8 0\nwait 0.2\njoycon stick 0.3 0\nwait 0.1\njoycon stick 0.1 0\njoycon stick -0.9 0\njoycon stick 0 0\njoycon button DPAD_RIGHT");

            Assert.Equal(new[] { "0right", "0left", "0a" }, pressed);
        }

        /// <summary>
        /// Each payload is wrapped in a one-element array, as MemberData requires. The values
        /// include edge cases: an emoji name, a null avatar, an empty colour, negative counts and
        /// floats, and int.MaxValue.
        /// </summary>
        public static IEnumerable<object[]> Payloads() => new IDarkRiftSerializable[]
        {
            new PlayerCardSend { playerId = "profile1", username = "Zoë 💃", avatar = null, color = "" },
            new SongData { codeName = "sunny", name = "Sunny", artist = "Band", difficulty = 3, coachesCount = -4 },
            new MenuData { codeName = "coach-selection", info = "2" },
            new MessageData { message = "enableButtonDance" },
            new PlayerIdData { playerId = "profile2" },
            new UserLogin { userId = "profile1" },
            new UserLoginSuccessful { id = "profile1" },
            new UserLogout { id = "profile1" },
            new MotionData { motion = -1.25e-3f, playerId = "p" },
            new ButtonData { actionName = "next", actionMenuId = "main-menu" },
            new ScoreDataSend { score = int.MaxValue, playerId = "p" },
            new CoachSelectDataSend { coachId = "3", playerId = "p" },
            new MovementDataSend { movementX = 1.5f, movementY = -2f, movementZ = 0.1f, playerId = "p", movementType = "gold", movementDuration = 0.75 },
            new MovementDataDev { x = 1f, y = 2f, z = 3f, time = 12.5 },
        }.Select(p => new object[] { p });

        [Theory]
        [MemberData(nameof(Payloads))]
        public void PayloadsCrossTheWireFieldByField(IDarkRiftSerializable payload)
        {
            using var message = Message.Create(7, payload);
            using var reader = message.GetReader();
            // A blank instance of the same type, built with its parameterless constructor, is
            // filled only from the bytes.
            var read = (IDarkRiftSerializable)Activator.CreateInstance(payload.GetType());
            read.Deserialize(new DeserializeEvent(reader));

            // The reader must be fully consumed, so Deserialize reads exactly as many bytes as
            // Serialize wrote.
            Assert.Equal(reader.Length, reader.Position);
            // Compares every public field by reflection; Assert.Equal on object values treats two
            // nulls as equal.
            foreach (var field in payload.GetType().GetFields())
                Assert.Equal(field.GetValue(payload), field.GetValue(read));
        }
    }
}
