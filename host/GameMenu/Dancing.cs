// Dancing in the GameMenu scene: the coach selection screen (a ButtonCoach card per coach with its CoachHover and the
// players' icons, the Dance button), and the gameplay object: the song's video and music, one player-card prefab per
// controller type, the pictogram bars, the lyrics, the shared star bar and the pause menu.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class GameMenuScene
    {
        /// <summary>
        /// Wires the gameplay object kept in Shared. One video, one music source and one video
        /// image are built here and given to the coach selection screen, the game controller and
        /// the pause menu alike, so all three use the same players. The gameplay object must
        /// already carry GameController and PauseMenu, because both are only fetched with
        /// GetComponent.
        /// </summary>
        static void Dancing()
        {
            var gameplay = (GameObject)Shared["gameplayObject"];
            var g = gameplay.transform;
            // The song starts once the gameplay has loaded (its intro clip's event).
            gameplay.AddComponent<ClipEvents>().events.Add((0f, gameplay.AddComponent<PlaySongAfterLoad>().StartSong));
            // The raw image the video is shown in; the pause menu gets this same image at the end.
            var videoImage = Obj("VideoImage", g, typeof(RawImage));
            var video = Add<VideoPlayer>("Video", g);
            var music = Add<AudioSource>("Music", g);
            // With playOnAwake off, the music stays silent until something plays it, such as the
            // StartSong event added just above.
            music.playOnAwake = false;
            // The coach selection screen is built before the game controller's fields are set, and
            // it receives the same video and music objects.
            CoachSelection(video, music);

            var game = gameplay.GetComponent<GameController>();
            Set(game, "videoPlayer", video);
            Set(game, "musicPlayer", music);
            Set(game, "videoImage", videoImage);
            // Player cards are laid out side by side under this holder.
            Set(game, "playerCardsHolder", Obj("PlayerCards", g, typeof(HorizontalLayoutGroup)).transform);
            // One card per controller type: the same card with the type's detector (the mobile one is the original).
            var card = PlayerCard();
            // The mobile entry must stay last. The other two cards are copies of card, and
            // Instantiate copies every component, so a copy made after the MobileMovementDetector
            // was added would carry a second detector. Here each copy is made while card still has
            // no detector.
            foreach (var (type, detector) in new[] { ("joycon", typeof(JoyconMovementDetector)), ("pc", typeof(MouseMovementDetector)), ("mobile", typeof(MobileMovementDetector)) })
            {
                // Copies go under Prefabs, while the mobile type keeps the original object itself.
                var prefab = type == "mobile" ? card : Object.Instantiate(card, Prefabs);
                // Instantiate names a copy "PlayerCard(Clone)", so the name is set back on all
                // three cards.
                prefab.name = "PlayerCard";
                prefab.AddComponent(detector);
                Set(prefab.GetComponent<PlayerCardController>(), "controllerType", type);
                // Builds the field name from the type with its first letter raised: "joycon" gives
                // playerCardJoyconPrefab, "pc" gives playerCardPcPrefab and "mobile" gives
                // playerCardMobilePrefab.
                Set(game, "playerCard" + char.ToUpper(type[0]) + type.Substring(1) + "Prefab", prefab);
            }
            // A Joy-Con's tolerance grows with the move's strength, as wide as a phone's (1 + half the target).
            Set(((GameObject)Get(game, "playerCardJoyconPrefab")).GetComponent<JoyconMovementDetector>(), "scoreTolerance", AnimationCurve.Linear(0, 1, 20, 11));

            // One pictogram template serves both bars.
            var picto = Prefab("Pictogram", typeof(Image), typeof(Pictogram));
            // false comes first, so the right bar, named Pictobar, is built before PictobarLeft.
            foreach (var left in new[] { false, true })
            {
                var bar = Obj(left ? "PictobarLeft" : "Pictobar", g, typeof(CanvasGroup), typeof(PictogramController));
                var pc = bar.GetComponent<PictogramController>();
                pc.pictogram = picto;
                pc.gameController = gameplay;
                // The rail is a child of the bar and holds EndPoint, while StartPoint is a direct
                // child of the bar.
                pc.rielPictograms = Obj("Rail", bar.transform);
                Obj("EndPoint", pc.rielPictograms.transform);
                var start = Obj("StartPoint", bar.transform).transform;
                // The start point sits 1200 units to the right of the bar's origin, in the bar's
                // local space.
                start.localPosition = new Vector3(1200, 0, 0);
                Set(pc, "startPosition", start);
                Set(pc, "leftPictobar", left);
                // Only the left bar is handed to the game controller here.
                if (left) Set(game, "pictobarLeft", bar);
            }

            var lyrics = Add<LyricsDataReader>("Lyrics", g);
            // The reader starts with an empty lyrics array, that is, zero entries.
            lyrics.jdLyricsData.lyrics = new LyricsDataReader.Lyrics[0];
            Set(lyrics, "spawnPoint", Obj("Lines", lyrics.transform).transform);
            Set(lyrics, "spawnPointSingAlong", Obj("LinesSingAlong", lyrics.transform).transform);
            var word = Prefab("LyricsWord", typeof(TMPro.TextMeshProUGUI), typeof(LyricsController));
            var fill = Add<Image>("Fill", word.transform);
            // A Filled image with fillAmount 0 draws nothing, and fillAmount runs from 0 to 1.
            fill.type = Image.Type.Filled;
            fill.fillAmount = 0;
            Set(word.GetComponent<LyricsController>(), "text1", word.GetComponent<TMPro.TextMeshProUGUI>());
            // text1 is the word's own text and text2 is a second label inside the fill image, so
            // every word exists twice, once under the fill.
            Set(word.GetComponent<LyricsController>(), "text2", Label("Text", fill.transform));
            Set(word.GetComponent<LyricsController>(), "imageFill", fill);
            Set(lyrics, "wordLyricsPrefab", word);
            Set(lyrics, "lineLyricsPrefab", Prefab("LyricsLine", typeof(CanvasGroup), typeof(HorizontalLayoutGroup), typeof(LyricsLineController)));
            Set(game, "lyricsDataReader", lyrics);

            var scorebar = Add<scorebarController>("Scorebar", g);
            scorebar.gameController = gameplay;
            // Five star anchors, Star0 to Star4, in index order.
            scorebar.starPosition = Enumerable.Range(0, 5).Select(i => Obj("Star" + i, scorebar.transform)).ToArray();
            Set(game, "scorebar", scorebar);

            var pause = gameplay.GetComponent<PauseMenu>();
            var ui = Obj("PauseMenu", g);
            // The pause menu's panel starts hidden.
            ui.SetActive(false);
            pause.pauseMenuUI = ui;
            Label("Title", ui.transform, "Paused");
            TextButton("ButtonResume", ui.transform, "Resume").onClick.AddListener(pause.Resume);
            var restart = TextButton("ButtonRestart", ui.transform, "Restart");
            restart.onClick.AddListener(pause.Restart);
            Set(pause, "buttonRestart", restart.gameObject);
            var next = TextButton("ButtonNext", ui.transform, "Next song");
            next.onClick.AddListener(pause.NextSong);
            Set(pause, "buttonNext", next.gameObject);
            var change = TextButton("ButtonChangeSong", ui.transform, "Change song");
            // One click on Change song both stops the gameplay through MenuEvents.current and
            // shows the menus again.
            change.onClick.AddListener(() => { MenuEvents.current.StopGameplay(); menus.gameObject.SetActive(true); });
            Set(pause, "buttonChangeSong", change.gameObject);
            Set(pause, "buttonExit", TextButton("ButtonExit", ui.transform, "Exit"));
            // The pause menu gets the same video image, video and music as the game controller.
            Set(pause, "videoImage", videoImage);
            Set(pause, "videoPlayer", video);
            Set(pause, "musicPlayer", music);
        }

        /// <summary>The coach selection screen: song title, cover and mode, the coaches' cards and the Dance button.</summary>
        static void CoachSelection(VideoPlayer video, AudioSource music)
        {
            // Builds inside the coach selection menu kept in Shared; that object must already
            // carry a CoachSelectionController.
            var menu = (GameObject)Shared["coachSelectionMenu"];
            var cs = menu.GetComponent<CoachSelectionController>();
            Set(cs, "backgroundSong", Add<Image>("Background", menu.transform));
            var holder = Obj("CoachSelection", menu.transform).transform;
            Set(cs, "coachSelectionHolder", holder.gameObject);
            // Coach cards are laid out horizontally in this holder.
            Set(cs, "coachesHolder", Obj("Coaches", holder, typeof(HorizontalLayoutGroup)));
            var info = Obj("BottomInfo", holder).transform;
            Set(cs, "bottomInfo", info);
            Set(cs, "coverImage", Add<Image>("Cover", info));
            Set(cs, "songNameText", Label("SongName", info));
            Set(cs, "songArtistText", Label("Artist", info));
            Set(cs, "textGamemode", Label("Gamemode", info));
            var timer = Label("StartTimer", info);
            // The start timer's label carries its own AudioSource.
            timer.gameObject.AddComponent<AudioSource>();
            Set(cs, "textStartTimer", timer);
            var dance = TextButton("ButtonDance", holder, "Dance");
            // Pressing Dance calls LoadSongScene on the controller.
            dance.onClick.AddListener(cs.LoadSongScene);
            Set(cs, "buttonDance", dance.gameObject);
            // The dancing transition starts hidden. Its clip event at time 0 calls SendTransition,
            // the same pattern the gameplay uses to start its song.
            var transition = Hidden(Obj("TransitionDance", menu.transform, typeof(TransitionController)));
            Set(transition.GetComponent<TransitionController>(), "transitionName", "dancing");
            transition.AddComponent<ClipEvents>().events.Add((0f, transition.GetComponent<TransitionController>().SendTransition));
            Set(cs, "transitionObject", transition);
            Set(cs, "videoPlayer", video);
            Set(cs, "musicPlayer", music);
            // The preview source is read from MenuSongInfo's musicPreviewSource field;
            // FindObjectOfType with true also finds an inactive MenuSongInfo.
            cs.musicPreview = (AudioSource)Get(Object.FindObjectOfType<MenuSongInfo>(true), "musicPreviewSource");

            // The icon template for one player: a color image and an avatar image.
            var icon = Prefab("PlayerIcon", typeof(IconController));
            Set(icon.GetComponent<IconController>(), "imageColor", Add<Image>("Color", icon.transform));
            Set(icon.GetComponent<IconController>(), "imageIcon", Add<Image>("Avatar", icon.transform));
            // One card object carries both ButtonCoach and CoachHover, and several children are
            // handed to both. The background goes to one as an Image and to the other as a
            // Transform, and the coach image is shared the same way.
            var coach = Prefab("ButtonCoach", typeof(Button), typeof(AudioSource), typeof(ButtonCoach), typeof(CoachHover));
            var c = coach.GetComponent<ButtonCoach>();
            var hover = coach.GetComponent<CoachHover>();
            var t = coach.transform;
            var background = Add<Image>("Background", t);
            Set(c, "backgroundImage", background);
            Set(hover, "background", background.transform);
            Set(hover, "shineBackImage", Add<Image>("ShineBack", t));
            Set(hover, "shineColumn", Add<Image>("ShineColumn", t));
            var image = Add<Image>("Coach", t);
            Set(c, "coachImage", image);
            Set(hover, "coachImage", image.transform);
            Set(c, "coachNameText", Label("Name", t));
            var level = Obj("Difficulty", t, typeof(UIGradient));
            Set(c, "difficultyTag", level.GetComponent<UIGradient>());
            Set(c, "difficultyText", Label("Text", level.transform));
            // The hover component points back to the ButtonCoach on its own card.
            Set(hover, "coachHolder", c);
            Set(hover, "playerIconHolder", Obj("PlayerIcons", t).transform);
            // iconPlayerPrefab is a public field, so it is set directly rather than through Set.
            hover.iconPlayerPrefab = icon;
            Set(cs, "coachPrefab", coach);
        }

        /// <summary>A dancer card: name, avatar, crown, feedback labels, stars and the star labels.</summary>
        static GameObject PlayerCard()
        {
            // The card has a MotionDataReader and an AudioSource but no movement detector; the
            // caller adds one detector per controller type.
            var card = Prefab("PlayerCard", typeof(PlayerCardController), typeof(MotionDataReader), typeof(AudioSource));
            var p = card.GetComponent<PlayerCardController>();
            var t = card.transform;
            Set(p, "imageBackground", Add<Image>("Background", t));
            Set(p, "imageGlow", Add<Image>("Glow", t));
            // The avatar is handed over twice, once as its Image and once as its transform.
            var avatar = Add<Image>("Avatar", t);
            Set(p, "imageAvatar", avatar);
            Set(p, "avatarTransform", avatar.transform);
            Set(p, "textPlayerName", Label("PlayerName", t));
            // The crown label, which reads "Leader", starts hidden.
            Set(p, "crownObject", Hidden(Label("Crown", t, "Leader").gameObject));
            Set(p, "feedbackPivot", Obj("FeedbackPivot", t));
            p.scorePosition = Obj("Feedback", t);
            p.labelPlaceholder = Obj("Label", t);
            var stars = Obj("Stars", t).transform;
            // Five star anchors, Star0 to Star4, sit under Stars.
            p.starPosition = Enumerable.Range(0, 5).Select(i => Obj("Star" + i, stars)).ToArray();
            // The star labels are made under Prefabs rather than on the card, so they stay as
            // templates outside it. The loop below gives each one a LabelController and a clip
            // event at 2 that calls DestroyObject by name.
            p.superstarLabelPrefab = Label("SuperstarLabel", Prefabs, "SUPERSTAR").gameObject;
            p.megastarLabelPrefab = Label("MegastarLabel", Prefabs, "MEGASTAR").gameObject;
            p.ultrastarLabelPrefab = Label("UltrastarLabel", Prefabs, "ULTRASTAR").gameObject;
            // Each star label's clip ends by removing the label.
            foreach (var label in new[] { p.superstarLabelPrefab, p.megastarLabelPrefab, p.ultrastarLabelPrefab })
                label.AddComponent<LabelController>().gameObject.AddComponent<ClipEvents>().functions.Add((2f, nameof(LabelController.DestroyObject)));
            var shake = Label("ShakeLabel", Prefabs, "SHAKE!").gameObject;
            shake.AddComponent<ShakeMoveController>();
            // The success and fail marks are hidden children of the shake label.
            Set(shake.GetComponent<ShakeMoveController>(), "shakeSuccess", Hidden(Label("Success", shake.transform, "GREAT!").gameObject));
            Set(shake.GetComponent<ShakeMoveController>(), "shakeFail", Hidden(Label("Fail", shake.transform, "X").gameObject));
            Set(p, "shakeLabelPrefab", shake);
            var freestyle = Label("FreestyleLabel", Prefabs, "FREESTYLE!").gameObject;
            freestyle.AddComponent<FreestyleMoveController>();
            Set(p, "freestyleLabelPrefab", freestyle);
            Set(p, "finishPerfectLabelPrefab", Label("FinishPerfectLabel", Prefabs, "PERFECT FINISH!").gameObject);
            // The returned card becomes the mobile card once the caller adds its detector.
            return card;
        }
    }
}
