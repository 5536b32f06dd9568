// After the song and the activities in the GameMenu scene: the results screen (the winner's name, avatar, score,
// per-rating bars, gold and finish icons, stars on a curve, the other players' recap cards, the Mojo counter, Continue
// and Next), the activity tiles (Normal, Non-Stop Shuffle) and their transition, Challenge for the Top's versus list,
// and the workout panels of gameplay (one per player, filled by GameController, and the countdown).
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class GameMenuScene
    {
        /// <summary>
        /// The six rating kinds, in the order the bars are built on both the results screen and
        /// each recap card; field names are formed from them, so "perfect" gives bar_perfect,
        /// bar_perfect_fill, counter_perfect and step_counter_perfect.
        /// </summary>
        static readonly string[] ratings = { "x", "ok", "good", "super", "perfect", "great" };

        /// <summary>
        /// Wires the shared recap screen, then builds the activity tiles, the Challenge menu and
        /// the workout panel, in that order; it reads Shared entries and the menus, mainMenu,
        /// menuOptions and canvas references, so those must exist before it runs.
        /// </summary>
        static void Results()
        {
            // The Shared entry is cast directly, so a missing entry or one that is not a
            // GameObject fails here rather than later.
            var recap = (GameObject)Shared["recapScreen"];
            var r = recap.GetComponent<SongRecapController>();
            var t = recap.transform;
            Set(r, "song_background", Add<Image>("Background", t));
            Set(Add<NewBackgroundController>("BackgroundSquares", t), "speedsquares", 20f);
            Set(Add<CornerController>("Corner", t), "speedsquares", 10f);
            // Each pair is a field on the recap controller and the name of the label created for
            // it, giving six text labels.
            foreach (var (field, name) in new[] { ("songname_text", "SongName"), ("artistname_text", "Artist"), ("playername_text", "PlayerName"), ("playeralias_text", "PlayerAlias"), ("score_text", "Score"), ("moves_text", "Moves") })
                Set(r, field, Label(name, t));
            Set(r, "yeahLabelObject", Label("Yeah", t, "YEAH!").gameObject);
            Set(r, "highscoreTextObject", Label("HighScore", t, "NEW HIGH SCORE!").gameObject);
            Set(r, "goldMovesHolder", Obj("GoldMoves", t));
            // The three icon prefabs are made once and reused: the same objects go to the results
            // screen and to every recap card built below.
            var icons = new[] { ("goldMovePrefab", "gold_move"), ("goldMoveFailedPrefab", "gold_move_failed"), ("finishMovePrefab", "finish_move") }
                .Select(i => (i.Item1, Icon(i.Item2))).ToArray();
            foreach (var (field, icon) in icons) Set(r, field, icon);
            // The cast to RectTransform depends on Obj giving a UI object; the 600×40 size is the
            // strip that holds the per-rating bars.
            var bars = Obj("Bars", t).transform;
            ((RectTransform)bars).sizeDelta = new Vector2(600, 40);
            foreach (var kind in ratings)
            {
                // The LayoutElement lets each bar take part in the layout of the Bars strip.
                var bar = Obj("Bar_" + kind, bars, typeof(LayoutElement));
                Set(r, "bar_" + kind, bar);
                Set(r, "bar_" + kind + "_fill", Add<Image>("Fill", bar.transform));
                // One count label serves two fields: the label itself as counter_ and its
                // transform as step_counter_.
                var count = Label("Count", bar.transform);
                Set(r, "counter_" + kind, count);
                Set(r, "step_counter_" + kind, count.transform);
            }

            // The avatar's intro clip ends with its event starting the results sequence.
            var avatar = Obj("Avatar", t, typeof(AudioSource), typeof(AnimationAvatarChain));
            // The holder is a child of the avatar object, so whatever is put in avatarHolder moves
            // with the object that carries the clip event.
            Set(r, "avatarHolder", Obj("Holder", avatar.transform).transform);
            var chain = avatar.GetComponent<AnimationAvatarChain>();
            // songRecap is set before the clip event is registered, so startSequence has the recap
            // screen by the time the event can fire.
            chain.songRecap = recap;
            avatar.AddComponent<ClipEvents>().events.Add((1f, chain.startSequence));

            Set(r, "starSpawnPoint", Obj("Stars", t).transform);
            var curve = Add<SplineContainer>("StarCurve", t);
            // Three knots make a symmetric arch 800 units wide that rises 80 units at its centre.
            foreach (var (x, y) in new[] { (-400f, 0f), (0f, 80f), (400f, 0f) }) curve.Spline.Add(new BezierKnot(new float3(x, y, 0)));
            Set(r, "splineContainer", curve);
            Set(r, "maxStarSize", 5);
            // Each rank label is named Label_ plus the rank and shows it in capitals, e.g.
            // "superstar" becomes Label_superstar reading "SUPERSTAR".
            foreach (var label in new[] { "superstar", "megastar", "ultrastar" })
                Set(r, "label_" + label, Label("Label_" + label, t, label.ToUpperInvariant()).gameObject);
            // A new array of six clips, one per rating, with every element left null.
            Set(r, "soundScore", new AudioClip[ratings.Length]);

            var others = Obj("Players", t).transform;
            // Six slots: slot 0 is left null and slots 1 to 5 each get a card under Players, all
            // sharing the icon prefabs above.
            Set(r, "playersRecap", Enumerable.Range(0, 6).Select(i => i == 0 ? null : RecapCard(others, icons)).ToArray());

            var timer = Label("StartTimer", t);
            // The timer label carries its own AudioSource.
            timer.gameObject.AddComponent<AudioSource>();
            Set(r, "textStartTimer", timer);
            Set(r, "button_next", TextButton("ButtonNext", t, "Next song").gameObject);
            var done = TextButton("ButtonContinue", t, "Continue");
            // ButtonDisableAfterClick is added to Continue before its listeners.
            done.gameObject.AddComponent<ButtonDisableAfterClick>();
            // Runtime listeners run in the order added, so Continue shows the menus before the
            // Mojo counter is moved back to the main menu.
            done.onClick.AddListener(() => menus.gameObject.SetActive(true));
            Set(r, "button_continue", done.gameObject);

            // The main menu's Mojo counter shows on the results while they are up: it counts up and saves the Mojo earned (a
            // second counter would add it again, and keep it to save into whichever profile is saved next).
            var mojo = Object.FindObjectOfType<MojoPlayerController>(true).transform;
            // At time 0 of the recap's clip, the counter is reparented under the results; the
            // false argument keeps its local position, rotation and scale instead of its world
            // placement, both here and when Continue returns it.
            recap.AddComponent<ClipEvents>().events.Add((0f, () => mojo.SetParent(t, false)));
            done.onClick.AddListener(() => mojo.SetParent(mainMenu, false));

            // These three builders run after the results screen is wired and each work on their
            // own Shared objects.
            Activities();
            Challenge();
            Workout();
        }

        /// <summary>
        /// Makes a prefab named Icon_ plus the sprite name, whose Image shows Blank of that sprite
        /// name.
        /// </summary>
        static GameObject Icon(string sprite)
        {
            var icon = Prefab("Icon_" + sprite, typeof(Image));
            icon.GetComponent<Image>().sprite = Blank(sprite);
            return icon;
        }

        /// <summary>Another player's recap card: rank, name, score, avatar, stars, rating bars, gold moves and the high-score badge.</summary>
        static GameObject RecapCard(Transform parent, (string field, GameObject icon)[] icons)
        {
            // Each card is a new object under the given parent, with its own labels, images and
            // bars.
            var card = Obj("PlayerRecap", parent, typeof(PlayerCardRecapController));
            var c = card.GetComponent<PlayerCardRecapController>();
            var t = card.transform;
            foreach (var (field, name) in new[] { ("textPlayerRank", "Rank"), ("textPlayerName", "Name"), ("textPlayerScore", "Score") }) Set(c, field, Label(name, t));
            foreach (var (field, name) in new[] { ("gradientBackground", "Background"), ("gradientRank", "RankBackground"), ("avatarImage", "Avatar") }) Set(c, field, Add<Image>(name, t));
            // The high-score badge starts inactive.
            Set(c, "textHighScore", Hidden(Label("HighScore", t, "NEW HIGH SCORE!").gameObject));
            var stars = Obj("Stars", t).transform;
            // Five star images, Star0 to Star4, each using Blank("star").
            Set(c, "stars", Enumerable.Range(0, 5).Select(i => { var s = Add<Image>("Star" + i, stars); s.sprite = Blank("star"); return s.gameObject; }).ToArray());
            // Field names come from the rank, e.g. "megastar" sets megastarSprite.
            foreach (var sprite in new[] { "superstar", "megastar", "ultrastar" }) Set(c, sprite + "Sprite", Blank(sprite));
            var bars = Obj("Bars", t);
            Set(c, "barsHolder", bars);
            foreach (var kind in ratings)
            {
                // Unlike the results screen, the card stores the bar object itself as the bar_
                // fill field, and has no separate bar_ or step_counter_ field.
                Set(c, "bar_" + kind + "_fill", Obj("Bar_" + kind, bars.transform, typeof(LayoutElement)));
                Set(c, "counter_" + kind, Label("Count_" + kind, bars.transform));
            }
            Set(c, "goldMovesHolder", Obj("GoldMoves", t));
            // The card receives the same three icon prefab objects as the results screen.
            foreach (var (field, icon) in icons) Set(c, field, icon);
            return card;
        }

        /// <summary>The activity tiles on the home menu and the transition that opens a shuffled song's coach selection.</summary>
        static void Activities()
        {
            // The tiles hang from the home menu's object in Shared.
            var tiles = Obj("Activities", ((GameObject)Shared["menuHome"]).transform).transform;
            // Two tiles, named from the enum value, e.g. ActivityNormal.
            foreach (var (activity, label) in new[] { (EnumIds.Activity.Normal, "Normal"), (EnumIds.Activity.NonStopShuffle, "Non-Stop Shuffle") })
            {
                var tile = Obj("Activity" + activity, tiles, typeof(Button), typeof(ButtonActivity), typeof(SelectedModeComponent));
                Set(tile.GetComponent<SelectedModeComponent>(), "titleMode", Obj("TitleMode", tile.transform, typeof(Image)).transform);
                var a = tile.GetComponent<ButtonActivity>();
                a.activity = activity;
                Set(a, "textActivity", Label("Text", tile.transform, label));
                foreach (var field in new[] { "lightObject", "gradientObject", "coverBlurObject" }) Set(a, field, Obj(field, tile.transform, typeof(Image)));
                // This reads back the object stored on the previous line, so the gradientObject
                // loop must run first or Get finds nothing to take the Image from.
                Set(a, "gradient", ((GameObject)Get(a, "gradientObject")).GetComponent<Image>());
                Set(a, "logoHolder", Obj("Logo", tile.transform));
                // As with the gradient, logoHolder must already be set for the logo image to be
                // placed under it.
                Set(a, "logoImage", Add<Image>("Image", ((GameObject)Get(a, "logoHolder")).transform));
                // Only the Normal tile gets a click listener here, opening the songs section
                // through the sidebar; the Non-Stop Shuffle tile gets none in this method.
                if (activity == EnumIds.Activity.Normal) tile.GetComponent<Button>().onClick.AddListener(() => MenuEvents.current.SidebarButtonClick("songs"));
            }

            // The transition plays over the results and gameplay too (it shows the menus itself), so it hangs from the canvas.
            var transition = ((GameObject)Shared["transitionActivity"]).GetComponent<MenuTransitionActivity>();
            // The false argument keeps the transition's local layout under its new parent.
            transition.transform.SetParent(canvas, false);
            transition.gameObject.AddComponent<AudioSource>();
            Set(transition, "menuObject", menus.gameObject);
            Set(transition, "menusMain", mainMenu.gameObject);
            Set(transition, "menuOptionsObject", menuOptions.gameObject);
            // Events on the same time scale as the avatar's end-of-clip event at 1f: sound 0 at
            // the start, song info at 0.5, sound 1 at 0.6, then DisableObject at the end.
            transition.gameObject.AddComponent<ClipEvents>().events.AddRange(new (float, System.Action)[]
            {
                (0f, () => transition.PlaySound(0)), (0.5f, transition.OpenSongInfo), (0.6f, () => transition.PlaySound(1)), (1f, transition.DisableObject),
            });
        }

        static void Challenge()
        {
            // The Challenge for the Top menu is taken from Shared and filled in place.
            var menu = (GameObject)Shared["challengeFTTMenu"];
            var c = menu.GetComponent<MenuModeChallengeForTheTop>();
            // The title label is not stored in any field.
            Label("Title", menu.transform, "Challenge for the Top");
            // The VerticalLayoutGroup stacks the top players' entries.
            Set(c, "topPlayerHolder", Obj("TopPlayers", menu.transform, typeof(VerticalLayoutGroup)));
            Set(c, "buttonContinue", TextButton("ButtonContinue", menu.transform, "Continue"));
            // The menu plays previews through the song-info menu's own AudioSource, found even if
            // inactive, so that menu must already be built and have musicPreviewSource set.
            c.musicPreview = (AudioSource)Get(Object.FindObjectOfType<MenuSongInfo>(true), "musicPreviewSource");
        }

        /// <summary>Gameplay's workout panel: the countdown and a panel per player (intensity bar and kCal).</summary>
        static void Workout()
        {
            // The workout panel is a child of the gameplay object's GameController.
            var game = ((GameObject)Shared["gameplayObject"]).GetComponent<GameController>();
            var panel = Add<PanelWorkout>("Workout", game.transform);
            Set(panel, "textTime", Label("Time", panel.transform));
            Set(game, "panelWorkout", panel);
            Set(game, "workoutPlayersHolder", Obj("Players", panel.transform).transform);
            // The player entry is a prefab; the controller gets it as workoutPlayerPrefab and its
            // holder as workoutPlayersHolder to place copies in.
            var player = Prefab("WorkoutPlayer", typeof(GameWorkoutPlayer)).GetComponent<GameWorkoutPlayer>();
            Set(player, "textPlayerName", Label("Name", player.transform));
            // The calories text starts as "0.0 kCal".
            Set(player, "textCalories", Label("Calories", player.transform, "0.0 kCal"));
            var bar = Add<Image>("Intensity", player.transform);
            // A Filled image, so its fill amount can show intensity.
            bar.type = Image.Type.Filled;
            Set(player, "imageColor", bar);
            Set(game, "workoutPlayerPrefab", player.gameObject);
        }
    }
}
