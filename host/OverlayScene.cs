// The Twitch stream overlay scene (Ixsato DJ, job 34): ObjectController with its holders and prefabs (chatter bubble,
// mojo coins, score pops), the users' data (Users, saved to users.data through the loadData/saveData events),
// the song-request cards (Songs), the stream state and the mojo spawner. Chat lines come from the host's `chat` command.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    /// <summary>
    /// Builds the whole overlay under its own canvas, independent of the game menu scene.
    /// </summary>
    public static class OverlayScene
    {
        /// <summary>Avatar sprites as the Users component lists them; the last ones are premium (SUB, VIP or MOD only).
        /// A new user owns the first 10 (Users.AddUser).</summary>
        public const int AvatarCount = 13, PremiumAvatars = 2;

        /// <summary>
        /// Creates the data components first, then the holders, Simon Says objects and coins, and
        /// wires them all into ObjectController; FillAll runs last, once every object exists.
        /// </summary>
        public static void Build()
        {
            var canvas = Obj("Overlay", null, typeof(Canvas));
            var root = canvas.transform;

            // Users' data, loaded and saved by the events ObjectController raises
            var users = Add<Users>("Users", root);
            // Empty arrays instead of null, so the Users component starts with zero users.
            users.names = new string[0];
            users.points = new int[0];
            users.selectedAvatarIds = new int[0];
            users.unlockedAvatars = new int[0];
            // Sprites avatar_00 to avatar_12, the index formatted with two digits.
            users.avatars = Enumerable.Range(0, AvatarCount).Select(i => Blank($"avatar_{i:00}")).ToArray();
            // With 13 avatars and 2 premium, i >= 11 marks indices 11 and 12 as premium and 0 to
            // 10 as free.
            users.isAvatarPremium = Enumerable.Range(0, AvatarCount).Select(i => i >= AvatarCount - PremiumAvatars).ToArray();

            // Song requests: current and next cards
            var songs = Add<Songs>("Songs", root);
            songs.songNames = new string[0];
            songs.userNames = new string[0];
            // The out arguments write each card's song and user labels straight into the Songs
            // fields.
            songs.currentSongCard = SongCard("CurrentSong", root, "Now playing", out songs.currentSongName, out songs.currentSongUser);
            songs.nextSongCard = SongCard("NextSong", root, "Up next", out songs.nextSongName, out songs.nextSongUser);

            // Chatters' places: six on screen, the last holder is the pool of hidden chatters
            var holder = Add<UsersHolder>("UsersHolder", root);
            var pool = Obj("UsersPool", holder.transform);
            // Seven holders: Holder1 to Holder6 at indices 0 to 5, then the pool at index 6.
            holder.holders = Enumerable.Range(1, 6).Select(i => Obj("Holder" + i, holder.transform)).Append(pool).ToArray();
            // The pool is deactivated, so any chatter parked under it is hidden.
            pool.SetActive(false);

            var stream = Add<StreamController>("StreamController", root);
            var simon = Obj("Simon", root, typeof(Animator));
            // Six hidden labels each, index 0 reading "Simon says 1"; the second set adds "(10
            // mojo)".
            var simonSays = Enumerable.Range(1, 6).Select(i => Hidden(Label("SimonSays" + i, simon.transform, "Simon says " + i).gameObject)).ToArray();
            var simonSays10 = Enumerable.Range(1, 6).Select(i => Hidden(Label("SimonSays10_" + i, simon.transform, "Simon says " + i + " (10 mojo)").gameObject)).ToArray();
            var freestyle = Hidden(Label("Freestyle", simon.transform, "Freestyle!").gameObject);
            var particles = Hidden(Obj("MojoParticles", root, typeof(ParticleSystem)));

            // Coins: a mojo coin (Simon Says, Freestyle, played song requests) and the channel-points coin
            var mojoCoin = Prefab("MojoCoin", typeof(Image), typeof(IxsatoToMojoController));
            mojoCoin.GetComponent<Image>().sprite = Blank("mojo_coin");
            var ixsatoCoin = Prefab("IxsatoCoin", typeof(Image), typeof(IxsatoToMojoController));
            ixsatoCoin.GetComponent<Image>().sprite = Blank("ixsato_coin");
            var spawner = Add<MojoSpawner>("MojoSpawner", root);
            Set(spawner, "coinPrefab", mojoCoin);
            Set(spawner, "songData", songs);
            // A plain object with no components, handed to the controller as the spawner for
            // channel-points coins.
            var ixsatoSpawner = Obj("IxsatoCoinSpawner", root);

            var controller = Add<ObjectController>("ObjectController", root);
            controller.userPrefab = UserBubble();
            controller.userHolder = holder.gameObject;
            controller.streamController = stream.gameObject;
            controller.simonObject = simon;
            controller.usersPool = pool;
            controller.ixsatoToCoinPrefab = ixsatoCoin;
            controller.ixsatoToCoinSpawner = ixsatoSpawner;
            controller.MojoPrefab = mojoCoin;
            controller.MojoSpawner = spawner.gameObject;
            // Each event is bound to a Users method by its name, so the controller saves and loads
            // through these events without a reference to Users.
            controller.saveData = Event(users, nameof(Users.SaveUsers));
            controller.loadData = Event(users, nameof(Users.LoadUsers));
            Set(controller, "usersData", users);
            Set(controller, "songData", songs);
            Set(controller, "usersHolder", holder);
            Set(controller, "simonSaysObjects", simonSays);
            Set(controller, "simonSays10Objects", simonSays10);
            Set(controller, "freestyleObject", freestyle);
            Set(controller, "mojoParticles", particles);
            Set(controller, "mojoSpawner", spawner.gameObject);
            // The label name is the field minus its seven-character "Prefab" suffix with the first
            // letter capitalised: "perfectPrefab" gives Substring(1, 6) = "erfect", so "Perfect";
            // "xPrefab" gives Substring(1, 0) = "", so "X".
            foreach (var (field, text) in new[] { ("perfectPrefab", "PERFECT"), ("superPrefab", "SUPER"), ("goodPrefab", "GOOD"), ("okPrefab", "OK"), ("xPrefab", "X"), ("yeahPrefab", "YEAH") })
                Set(controller, field, Label(char.ToUpper(field[0]) + field.Substring(1, field.Length - 7), Prefabs, text).gameObject);
            FillAll(canvas);
        }

        /// <summary>The chatter bubble: avatar, emote, name and message, badges, mojo counter and the labels it pops.</summary>
        static GameObject UserBubble()
        {
            // The chatter bubble is built as a prefab for ObjectController's userPrefab.
            var bubble = Prefab("UserChat", typeof(UserChat));
            var chat = bubble.GetComponent<UserChat>();
            var t = bubble.transform;
            Set(chat, "userBackObject", Obj("Back", t, typeof(Image)));
            var avatar = Obj("Avatar", t, typeof(Image));
            Set(chat, "avatarObject", avatar);
            var emote = Obj("Emote", t, typeof(Animator));
            // The emote starts at zero scale, so it is invisible while still active.
            emote.transform.localScale = Vector3.zero;
            Set(chat, "emoteObject", emote);
            Set(chat, "chatterText", Label("Name", t));
            var bubbleChat = Obj("Chat", t);
            Set(chat, "chatObject", bubbleChat);
            Set(chat, "messageText", Label("Message", bubbleChat.transform));
            Set(chat, "energyObject", Label("Energy", t, "Slay").gameObject);
            Set(chat, "subObject", Hidden(Label("SUB", t, "SUB").gameObject));
            Set(chat, "vipObject", Hidden(Label("VIP", t, "VIP").gameObject));
            Set(chat, "modObject", Hidden(Label("MOD", t, "MOD").gameObject));
            Set(chat, "scoreObject", Obj("Score", t));

            // The Mojo label starts fully transparent through its CanvasGroup; NumberCounter gets
            // both the text and the group to drive.
            var mojo = Label("Mojo", t);
            var group = mojo.gameObject.AddComponent<CanvasGroup>();
            group.alpha = 0;
            var counter = mojo.gameObject.AddComponent<NumberCounter>();
            Set(counter, "text", mojo);
            Set(counter, "counterGroup", group);
            Set(chat, "mojoText", mojo.gameObject);

            // The new-avatar popup starts inactive, with its text and the image of the unlocked
            // avatar inside it.
            var unlocker = Hidden(Obj("AvatarUnlocker", t));
            Label("Text", unlocker.transform, "New avatar!");
            Set(chat, "avatarUnlocker", unlocker);
            Set(chat, "newAvatarObject", Obj("NewAvatar", unlocker.transform, typeof(Image)));

            // The error and avatar-id boxes start inactive, each with a text label.
            var error = Hidden(Obj("Error", t));
            Set(chat, "errorObject", error);
            Set(chat, "errorText", Label("Text", error.transform));
            var id = Hidden(Obj("AvatarId", t));
            Set(chat, "idObject", id);
            Set(chat, "idText", Label("Text", id.transform));
            Set(chat, "simonDiceObject", Hidden(Label("SimonDice", t, "Simon says").gameObject));
            return bubble;
        }

        /// <summary>
        /// Returns the card object and hands back its song and user labels through the out
        /// parameters.
        /// </summary>
        static GameObject SongCard(string name, Transform parent, string title, out GameObject song, out GameObject user)
        {
            var card = Obj(name, parent);
            Label("Title", card.transform, title);
            song = Label("Song", card.transform).gameObject;
            user = Label("User", card.transform).gameObject;
            return card;
        }

        /// <summary>
        /// Deactivates the object and returns it, so a creation call can be wrapped inline.
        /// </summary>
        static GameObject Hidden(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Makes a new UnityEvent with a persistent listener calling the named method on target.
        /// </summary>
        static UnityEvent Event(UnityEngine.Object target, string method)
        {
            var e = new UnityEvent();
            e.AddPersistentListener(target, method);
            return e;
        }
    }
}
