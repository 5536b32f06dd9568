// Stand-in devices driven by the host's `phone` and `joycon` commands. A phone is the controller app: a DarkRift
// client that connects to the game's server over loopback, asks for the cards and the song list, logs in with a card
// (the one named, else the first offered) and sends buttons, motion, scores and coach picks with the game's own
// MultiplayerGameModels; it prints each message it receives. A Joy-Con is paired with JoyconManager and fed input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using DarkRift;
using DarkRift.Client;
using DarkRift.Server.Unity;
using MultiplayerGameModels;
using UnityEngine;
using Tags = MultiplayerEnums.Tags;

namespace Host
{
    public sealed class Phone
    {
        public readonly string Id, Profile;
        public string UserId { get; private set; }
        readonly DarkRiftClient client = new DarkRiftClient();
        readonly Devices devices;
        bool loginSent;

        Phone(string id, string profile, Devices devices)
        {
            Id = id;
            Profile = profile;
            this.devices = devices;
            client.MessageReceived += Received;
            client.Disconnected += (s, e) => devices.Print($"phone {Id} disconnected");
        }

        /// <summary>Connects to the game's phone server and runs the loop until the phone has logged in (or 2 s passed).</summary>
        public static Phone Connect(string id, string profile, Devices devices)
        {
            if (ServerManager.Instance == null) throw new InvalidOperationException("the game's phone server is not running");
            var phone = new Phone(id, profile, devices);
            phone.client.Connect(IPAddress.Loopback, ServerManager.Instance.GetComponent<XmlUnityServer>().Port, true);
            EngineLoop.RunUntil(() => phone.UserId != null, 2f);
            return phone;
        }

        public bool Connected => client.ConnectionState == ConnectionState.Connected;
        public void Disconnect() => client.Disconnect();

        public void Send<T>(Tags tag, T payload) where T : IDarkRiftSerializable
        {
            using var message = Message.Create((ushort)tag, payload);
            client.SendMessage(message, SendMode.Reliable);
        }

        void Received(object sender, MessageReceivedEventArgs e)
        {
            using var message = e.GetMessage();
            using var reader = message.GetReader();
            var tag = (Tags)message.Tag;
            IDarkRiftSerializable payload = tag switch
            {
                Tags.Cards => reader.ReadSerializable<PlayerCardSend>(),
                Tags.SongList => reader.ReadSerializable<SongData>(),
                Tags.GoMenu => reader.ReadSerializable<MenuData>(),
                Tags.Message => reader.ReadSerializable<MessageData>(),
                Tags.GivePlayerStar => reader.ReadSerializable<PlayerIdData>(),
                Tags.MovementDataDevRequest => reader.ReadSerializable<MovementDataDevRequest>(),
                Tags.MovementData => reader.ReadSerializable<MovementDataSend>(),
                Tags.MovementReset => reader.ReadSerializable<PlayerIdSend>(),
                Tags.SongStart => reader.ReadSerializable<SongStartDataSend>(),
                Tags.LoginSuccessful => reader.ReadSerializable<UserLoginSuccessful>(),
                _ => reader.ReadSerializable<NullData>(),
            };
            devices.Print($"phone {Id} < {tag}" + string.Concat(payload.GetType().GetFields().Select(f => $" {f.Name}={Format(f.GetValue(payload))}")));
            switch (payload)
            {
                case NullData when tag == Tags.PlayerConnected:
                    Send(Tags.UserCardsRequest, new NullData());
                    Send(Tags.SongListRequest, new NullData());
                    break;
                case PlayerCardSend card when !loginSent && (Profile == null || Profile == card.playerId):
                    loginSent = true;
                    Send(Tags.Login, new UserLogin { userId = card.playerId });
                    break;
                case UserLoginSuccessful login when loginSent && UserId == null:
                    UserId = login.id;
                    break;
            }
        }

        static string Format(object value) => value == null ? "null" : value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
    }

    /// <summary>The host's stand-in devices and their commands.</summary>
    public sealed class Devices
    {
        readonly List<Phone> phones = new List<Phone>();
        /// <summary>Where received messages are printed: the output of the command being carried out.</summary>
        public TextWriter Output = TextWriter.Null;

        public void Print(string line) => Output.WriteLine(line);

        /// <summary>phone connect ID [PROFILE] | phone disconnect [ID] | phone [ID] button ACTION [MENU] | motion VALUE |
        /// coach COACH | score N. Without an ID a command acts on the phone connected last.</summary>
        public void PhoneCommand(string[] a, TextWriter o)
        {
            phones.RemoveAll(p => !p.Connected);
            if (a[0] == "connect")
            {
                if (phones.Any(p => p.Id == a[1])) throw new InvalidOperationException($"phone {a[1]} is already connected");
                phones.Add(Phone.Connect(a[1], a.Length > 2 ? a[2] : null, this));
                return;
            }
            string named = a[0] == "disconnect" && a.Length > 1 ? a[1] : phones.Any(p => p.Id == a[0]) ? a[0] : null;
            if (named == a[0]) a = a.Skip(1).ToArray();
            var phone = (named == null ? phones.LastOrDefault() : phones.Find(p => p.Id == named))
                ?? throw new InvalidOperationException(named == null ? "no phone is connected" : "no phone " + named);
            switch (a[0])
            {
                case "disconnect":
                    phone.Disconnect();
                    phones.Remove(phone);
                    break;
                case "button":
                    phone.Send(Tags.Button, new ButtonData { actionName = a[1], actionMenuId = a.Length > 2 ? a[2] : "" });
                    break;
                case "motion":
                    phone.Send(Tags.Motion, new MotionData { motion = F(a[1]), playerId = phone.UserId });
                    break;
                case "coach":
                    phone.Send(Tags.SelectedCoach, new CoachSelectDataSend { coachId = a[1], playerId = phone.UserId });
                    break;
                case "score":
                    phone.Send(Tags.Scored, new ScoreDataSend { score = int.Parse(a[1]), playerId = phone.UserId });
                    break;
                default:
                    o.WriteLine("unknown phone command: " + a[0]);
                    break;
            }
        }

        /// <summary>joycon attach [left] | joycon accel X Y Z | joycon button NAME | joycon stick X Y (on the last paired).</summary>
        public void JoyconCommand(string[] a, TextWriter o)
        {
            if (a[0] == "attach")
            {
                JoyconManager.Attach(a.Length > 1 && a[1] == "left");
                o.WriteLine($"joycon {JoyconManager.Instance.j.Count - 1} attached");
                // The game's Joy-Con connect, as the connection screen raises it: a newly paired Joy-Con joins.
                if (MenuEvents.current != null) MenuEvents.current.ConnectJoycons();
                return;
            }
            var joycon = JoyconManager.Instance.j.LastOrDefault() ?? throw new InvalidOperationException("no Joy-Con is attached");
            switch (a[0])
            {
                case "accel": joycon.SetAccel(new Vector3(F(a[1]), F(a[2]), F(a[3]))); break;
                case "button": joycon.PressButton(Enum.Parse<Joycon.Button>(a[1], true)); break;
                case "stick": joycon.SetStick(F(a[1]), F(a[2])); break;
                default: o.WriteLine("unknown joycon command: " + a[0]); break;
            }
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
