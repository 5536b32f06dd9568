// The songs area of the GameMenu scene: the song cover prefabs, the SongsReader's references, the songs grid
// (MenuSongsController), the preview players, the search menu, the home screen with its rows and season banner,
// the transition to the song info page and the page itself.
using System;
using System.Collections;
using System.Collections.Generic;
using Lean.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class GameMenuScene
    {
        /// <summary>
        /// Builds both cover prefabs first, since the SongsReader and the search both take them,
        /// and calls Home and SongInfo at the end. The Shared lookups below need those keys already
        /// registered by the scene's other builders.
        /// </summary>
        static void Songs()
        {
            var cover = SongCover("SongCover", false);
            var fastCover = SongCover("SongCoverFast", true);
            var options = (GameObject)Shared["menuOptions"];

            // The songs grid: favourites above, every installed song below, with the zoom buttons.
            var songsPanel = (GameObject)Shared["menuSongs"];
            // The panel's MenuSongsController has to exist already; only its fields are filled in
            // here.
            var songs = songsPanel.GetComponent<MenuSongsController>();
            var favorites = Add<GridLayoutGroup>("Favorites", songsPanel.transform);
            // The main grid sits one level down, inside a SongList object, while the favourites
            // grid is a direct child of the panel.
            var grid = Add<GridLayoutGroup>("Songs", Obj("SongList", songsPanel.transform).transform);
            Set(songs, "gridSongs", grid);
            Set(songs, "gridFavoriteSongs", favorites);
            Set(songs, "buttonMinus", TextButton("ButtonZoomOut", songsPanel.transform, "-"));
            Set(songs, "buttonPlus", TextButton("ButtonZoomIn", songsPanel.transform, "+"));
            Set(songs, "hasZoomProperty", true);
            // The shared preview player must already carry a PreviewPlayerController, because
            // Preview fetches that component rather than adding it.
            Preview((GameObject)Shared["previewPlayer"], options, "PreviewSkill");

            // The search: its result covers are the SongsReader's fast covers.
            var search = (GameObject)Shared["menuSearch"];
            var bar = search.GetComponent<SearchbarController>();
            var section = Obj("SectionSongs", search.transform);
            var results = Obj("Results", section.transform);
            var input = Add<TMP_InputField>("SearchInput", search.transform);
            input.textComponent = Label("Text", input.transform);
            Set(bar, "songCoverPrefab", fastCover);
            Set(bar, "songsHolder", results);
            Set(bar, "inputText", input.gameObject);
            Set(bar, "menuSectionSongs", section);
            // This token's object name, SearchResults, is the placeholder written into the results
            // label's translation below.
            Set(bar, "tokenResults", Add<LeanToken>("SearchResults", search.transform));
            var count = Label("TextResults", search.transform);
            // The braces mark the token, so the label reads the current SearchResults value
            // through LocalizedText.
            count.gameObject.AddComponent<LocalizedText>().translation = "{SearchResults} songs found";
            Set(bar, "textResult", count);
            Set(bar, "closeMenu", TextButton("ButtonClose", search.transform, "Close"));
            // The search opens from a button on the main menu, not from inside its own panel.
            TextButton("ButtonSearch", mainMenu, "Search").onClick.AddListener(bar.OpenMenu);
            var searchPreview = Obj("SearchPreviewPlayer", search.transform, typeof(PreviewPlayerController));
            // The search preview is deactivated before Preview fills it, so it stays hidden until
            // something activates it.
            searchPreview.SetActive(false);
            Set(bar, "previewPlayer", searchPreview);
            // A separate skill token, SearchPreviewSkill, keeps this preview's skill text apart
            // from the grid preview's PreviewSkill.
            Preview(searchPreview, options, "SearchPreviewSkill");
            // The bar and MenuSearchSongsController both receive the same preview object.
            Set(search.AddComponent<MenuSearchSongsController>(), "previewPlayer", searchPreview);

            // The songsReader object must already hold a BundleSongsReader. A MotionDataReader is
            // added next to it.
            var reader = songsReader.GetComponent<BundleSongsReader>();
            songsReader.AddComponent<MotionDataReader>();
            // The add-songs prefab is a button whose ButtonAddSongs is given the id "download".
            var addSongs = Prefab("ButtonAddSongs", typeof(Button), typeof(ButtonAddSongs));
            Set(addSongs.GetComponent<ButtonAddSongs>(), "buttonId", "download");
            Label("Text", addSongs.transform, "Add songs");
            Set(reader, "songCoverPrefab", cover);
            Set(reader, "songCoverFastPrefab", fastCover);
            Set(reader, "addSongsButtonPrefab", addSongs);
            Set(reader, "songsHolder", grid.gameObject);
            Set(reader, "favoriteSongsHolder", favorites.gameObject);
            Set(reader, "songListObject", songsPanel);
            // The field name seachHolder is used as the reader declares it. It receives the same
            // Results object the search bar fills.
            Set(reader, "seachHolder", results);

            // Home rows use the normal cover; only the search results use the fast one.
            Home(cover);
            SongInfo();
        }

        /// <summary>The home screen: season banner, then tabbed rows (New, Popular, Recommended, Legacy, Star players, Local).</summary>
        static void Home(GameObject cover)
        {
            var homePanel = (GameObject)Shared["menuHome"];
            var home = homePanel.GetComponent<MenuHome>();
            // The season data reader goes on the managers object, not on the home panel.
            managers.AddComponent<SeasonDataReader>();

            // The season info overlay is created under popups and registered as seasonInfoMenu.
            var seasonInfo = Overlay<MenuSeasonInfo>("MenuSeasonInfo", popups, "seasonInfoMenu");
            Set(seasonInfo.GetComponent<MenuSeasonInfo>(), "buttonContinue", TextButton("ButtonContinue", seasonInfo.transform, "Continue"));
            var banner = Obj("Banner", homePanel.transform, typeof(CanvasGroup), typeof(BannerSeason)).GetComponent<BannerSeason>();
            Set(banner, "buttonDiscover", TextButton("ButtonDiscover", banner.transform, "Discover").gameObject);
            // The home fades the season banner through that banner's own CanvasGroup.
            home.imageCanvasGroup = banner.GetComponent<CanvasGroup>();
            home.imageSongCanvasGroup = Add<CanvasGroup>("SongBanner", homePanel.transform);
            Set(home, "imageSongBackground", Add<Image>("Background", home.imageSongCanvasGroup.transform));

            home.scrollRect = Add<ScrollRect>("Scroll", homePanel.transform);
            // Tabs and pages both go inside the scroll content, so they scroll together.
            home.scrollRect.content = Obj("Content", home.scrollRect.transform).GetComponent<RectTransform>();
            var tabs = Obj("Tabs", home.scrollRect.content);
            var pages = Obj("Pages", home.scrollRect.content).transform;
            // Each row is (name, holder field, button field). Local has no button field, so its
            // tab is built but never handed to the home.
            var rows = new[] { ("New", "newSongsHolder", "buttonNewSongs"), ("Popular", "popularSongsHolder", "buttonPopularSongs"),
                ("Recommended", "recommendedSongsHolder", "buttonRecommendedSongs"), ("Legacy", "legacySongsHolder", "buttonLegacySongs"),
                ("StarPlayers", "starPlayersHolder", "buttonStarPlayers"), ("Local", "localSongsHolder", null) };
            foreach (var (name, holder, button) in rows)
            {
                // Each tab gets an AudioSource and a ButtonSectionPage in section "home", and that
                // page shows the tab's own label text.
                var tab = TextButton("Tab" + name, tabs.transform, name);
                tab.gameObject.AddComponent<AudioSource>();
                var page = tab.gameObject.AddComponent<ButtonSectionPage>();
                Set(page, "sectionId", "home");
                Set(page, "textTabName", tab.GetComponentInChildren<TextMeshProUGUI>());
                if (button != null) Set(home, button, tab.transform);
                // Each row's holder is a page under Pages named after the row, for example
                // "NewSongs" or "LocalSongs".
                Set(home, holder, Obj(name + "Songs", pages).transform);
            }
            // The tabs controller wakes before the home (its Start selects the first tab; the home's Start then picks its own).
            var tabsController = Add<MenuTabsController>("HomeTabs", homePanel.transform.parent);
            // Taking the home panel's sibling index puts the controller just before the panel. For
            // example, with the panel at index 3, the controller moves to 3 and the panel shifts
            // to 4.
            tabsController.transform.SetSiblingIndex(homePanel.transform.GetSiblingIndex());
            Set(tabsController, "pageArea", pages);
            Set(tabsController, "pageAreaName", "home");
            Set(home, "menuTabs", tabsController);
            Set(home, "songCoverPrefab", cover);
        }

        static void SongInfo()
        {
            // The transition object comes from Shared and gets its own AudioSource for the two
            // sounds played below.
            var transition = ((GameObject)Shared["transitionToInfo"]).GetComponent<MenuTransitionToInfo>();
            transition.gameObject.AddComponent<AudioSource>();
            Set(transition, "imagesBackground", new[] { Add<Image>("Background", transition.transform) });
            Set(transition, "imagesTitle", new[] { Add<Image>("Title", transition.transform) });
            // The timings run from each time the object is shown: sound 0 at 0 s, the song info
            // opens at 0.5 s, sound 1 at 0.6 s, and the object is disabled at 1 s.
            transition.gameObject.AddComponent<ClipEvents>().events = new List<(float, Action)>
            {
                (0f, () => transition.PlaySound(0)), (0.5f, transition.OpenSongInfo), (0.6f, () => transition.PlaySound(1)), (1f, transition.DisableObject),
            };

            var infoObject = (GameObject)Shared["menuSongInfo"];
            var info = infoObject.GetComponent<MenuSongInfo>();
            var t = info.transform;
            // Each label is named after its field minus the "text" prefix. For example,
            // textCountPlayedTimes becomes CountPlayedTimes, because char 4 is upper-cased and the
            // rest is taken from index 5. All of them start empty.
            foreach (var (field, text) in new[] { ("textScore", ""), ("textPlayerName", ""), ("textPlayerTitle", ""), ("textGame", ""), ("textCountPlayedTimes", ""), ("textCountTotalStars", "") })
                Set(info, field, Label(char.ToUpper(field[4]) + field.Substring(5), t, text));
            foreach (var (field, sprite) in new[] { ("labelSuperstar", "label_superstar"), ("labelMegastar", "label_megastar"), ("labelUltrastar", "label_ultrastar") })
                Set(info, field, Blank(sprite));
            // Player sets the info's videoPreviewSource, videoImage and musicPreviewSource, and
            // returns the video for the MainPreviewController below.
            var video = Player(info, t);
            var scores = Obj("Scores", t).transform;
            Set(info, "scoresPanel", scores.gameObject);
            var feedback = Obj("Feedback", scores).transform;
            // Six bar labels go into both arrays in the same order, so index i is the same bar in
            // each.
            var labels = new TextMeshProUGUI[6];
            for (int i = 0; i < 6; i++) labels[i] = Label("Bar" + i, feedback);
            Set(info, "feedbackPerformance", labels);
            Set(info, "feedbackPerformanceTransform", Array.ConvertAll(labels, l => l.rectTransform));
            Set(info, "buttonDance", TextButton("ButtonDance", t, "Dance"));
            Set(info, "buttonAddFavorites", TextButton("ButtonAddFavorites", t, "Add to favorites"));
            Set(info, "buttonRemoveFavorites", TextButton("ButtonRemoveFavorites", t, "Remove from favorites"));
            Set(info, "buttonChallenge", TextButton("ButtonChallenge", t, "Challenge").gameObject);
            Set(info, "textTop1", Label("TextTop1", t, "You are the top player!").gameObject);
            Set(info, "textNoScores", Label("TextNoScores", t, "No scores yet").gameObject);
            Set(info, "finishMoveObject", Label("FinishMove", scores, "Finish move").gameObject);
            Set(info, "goldMovesHolder", Obj("GoldMoves", scores));
            Set(info, "panelPlayerOfTheWeek", Obj("TopScorer", t, typeof(PanelDancerOfTheWeek)));
            var board = Obj("WorldLeaderboard", t, typeof(VerticalLayoutGroup));
            Set(info, "worldLeaderBoard", board);
            Set(info, "topPlayerHolder", Obj("TopPlayers", board.transform));
            Set(info, "topPlayerPrefab", Prefab("TopPlayer", typeof(MenuTopPlayer)));
            // The gold-move prefab holds the image plus both sprites, and swaps between the passed
            // and failed looks.
            var gold = Prefab("GoldMove", typeof(GoldMoveComponent)).GetComponent<GoldMoveComponent>();
            Set(gold, "imageGoldMove", Add<Image>("Image", gold.transform));
            Set(gold, "spriteGoldMove", Blank("gold_move"));
            Set(gold, "spriteFailedGoldMove", Blank("gold_move_failed"));
            Set(info, "goldMovePrefab", gold.gameObject);
            var tag = Prefab("ButtonTag", typeof(Button), typeof(ButtonTag));
            Set(tag.GetComponent<ButtonTag>(), "tagText", Label("Text", tag.transform));
            Set(info, "buttonTagPrefab", tag);
            var tags = Obj("Tags", t).transform;
            // Artist and all have no header; the other holders get a Header label with the given
            // text.
            foreach (var (field, header) in new[] { ("artistTagsHolder", null), ("madeByTagsHolder", "Made by"), ("performanceTagsHolder", "Performance"), ("choreoTagsHolder", "Choreo"),
                ("pictosTagsHolder", "Pictos"), ("assetsTagsHolder", "Assets"), ("editingTagsHolder", "Editing"), ("allTagsHolder", null) })
            {
                // Dropping the first char and the "TagsHolder" suffix (10 chars, hence length
                // minus 11) gives the name. For example, artistTagsHolder (16 chars) takes
                // Substring(1, 5) = "rtist", which becomes "Artist".
                var holder = Obj(char.ToUpper(field[0]) + field.Substring(1, field.Length - 11), tags);
                if (header != null) Label("Header", holder.transform, header);
                Set(info, field, holder);
            }

            var main = infoObject.AddComponent<MainPreviewController>();
            Set(main, "videoPreviewSource", video);
            // This reads back the music source that Player put on the info page, so the page and
            // MainPreviewController share one video and one music source. It must run after
            // Player.
            Set(main, "musicPreviewSource", Get(info, "musicPreviewSource"));
            Set(main, "MenuSongInfo", infoObject);
            Set(main, "MenuSelectCoach", (GameObject)Shared["coachSelectionMenu"]);
        }

        /// <summary>A song cover (grid, favourites and home rows; the fast one for search results).</summary>
        static GameObject SongCover(string name, bool fast)
        {
            // Both ButtonSongInfoSetter and ButtonSongCover receive the same blur, coach, gradient
            // and title objects under their own field names.
            var cover = Prefab(name, typeof(Button), typeof(ButtonSongInfoSetter), typeof(ButtonSongCover), typeof(ButtonTopOnFocus));
            var t = cover.transform;
            var info = cover.GetComponent<ButtonSongInfoSetter>();
            var look = cover.GetComponent<ButtonSongCover>();
            Set(info, "isFastCover", fast);
            Set(info, "coverImage", Add<Image>("Cover", t));
            var blur = Add<Image>("CoverBlur", t);
            Set(info, "blurImage", blur);
            Set(look, "coverBlurObject", blur.gameObject);
            var coach = Obj("Coach", t);
            Set(info, "coachImage", Add<Image>("CoachImage", coach.transform));
            Set(look, "coachObject", coach);
            var gradient = Add<Image>("Gradient", t);
            Set(info, "gradientColor", gradient);
            Set(look, "gradientObject", gradient.gameObject);
            Set(look, "lightObject", Add<Image>("Light", t).gameObject);
            var title = Obj("Title", t);
            var text = Label("Text", title.transform);
            Set(info, "songTitleCoverHolder", title);
            Set(info, "songTitleCover", text);
            Set(look, "textHolder", title);
            Set(look, "textSongName", text);
            var stars = Add<Image>("Stars", t);
            // Resources.Load returns null when no sprite exists at that path, and the stars image
            // then shows no sprite.
            stars.sprite = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_00");
            Set(info, "imageStars", stars);
            Set(info, "difficultyBar", Add<Image>("Difficulty", t));
            // Five labels are built hidden. Each is named after its field with the first letter
            // upper-cased, for example vipOutline becomes VipOutline.
            foreach (var (field, label) in new[] { ("vipOutline", "VIP"), ("tagSeason", "Season"), ("tagEarlyAccess", "Early access"), ("buttonDownload", "Download"), ("buttonCheck", "Queued") })
            {
                var tagObject = Label(char.ToUpper(field[0]) + field.Substring(1), t, label).gameObject;
                tagObject.SetActive(false);
                Set(info, field, tagObject);
            }
            return cover;
        }

        /// <summary>A floating song preview: art, title, artist, difficulty, stars, the preview video and music.</summary>
        static void Preview(GameObject go, GameObject parentMenu, string skillToken)
        {
            // The target must already have a PreviewPlayerController; only a Button is added here.
            go.AddComponent<Button>();
            var preview = go.GetComponent<PreviewPlayerController>();
            var t = go.transform;
            Set(preview, "coverImage", Add<Image>("Cover", t));
            Set(preview, "songTitle", Label("Title", t));
            Set(preview, "songArtist", Label("Artist", t));
            Set(preview, "difficultyBar", Add<Image>("Difficulty", t));
            Set(preview, "imageStars", Add<Image>("Stars", t));
            Set(preview, "tokenSkill", Add<LeanToken>(skillToken, t));
            // The skill label's translation is just the token in braces, so it shows that token's
            // value.
            Label("TextSkill", t).gameObject.AddComponent<LocalizedText>().translation = "{" + skillToken + "}";
            Set(preview, "soundEffectsSource", Add<AudioSource>("Sounds", t));
            Set(preview, "parentMenu", parentMenu);
            Player(preview, t);
            // Only the first Preview call registers beatSender. That call reuses any
            // BeatSenderComponent in the scene, inactive ones included, or else adds one to the
            // menu music's object. Later calls skip this step.
            if (!Shared.ContainsKey("beatSender"))
                Share(UnityEngine.Object.FindObjectOfType<BeatSenderComponent>(true) ?? ((AudioSource)Shared["menuMusic"]).gameObject.AddComponent<BeatSenderComponent>(), "beatSender");
        }

        /// <summary>A preview's players: the video (drawn into a render texture, shown by a faded image) and the music.</summary>
        static VideoPlayer Player(Component owner, Transform parent)
        {
            var video = Add<VideoPlayer>("VideoPreview", parent);
            // The video renders into a 640×360 texture with no depth buffer.
            video.targetTexture = new RenderTexture(640, 360, 0);
            Set(owner, "videoPreviewSource", video);
            Set(owner, "videoImage", Add<CanvasGroup>("VideoImage", parent));
            Set(owner, "musicPreviewSource", Add<AudioSource>("MusicPreview", parent));
            return video;
        }

        /// <summary>
        /// TextButton is a labelled button with no extra components.
        /// </summary>
        static Button TextButton(string name, Transform parent, string text)
        {
            var button = Add<Button>(name, parent);
            Label("Text", button.transform, text);
            return button;
        }

        /// <summary>What an animation clip does in the scene: its events, called at their times from when the object is shown
        /// (in a prefab, by function name on the object's components, as Unity's animation events are, so clones call their own).</summary>
        public class ClipEvents : MonoBehaviour
        {
            /// <summary>
            /// The listed actions are called directly. The entries in functions are sent by name to
            /// the object's components with SendMessage, so each clone reaches its own components.
            /// </summary>
            public List<(float time, Action action)> events = new List<(float, Action)>();
            public List<(float time, string function)> functions = new List<(float, string)>();

            void OnEnable()
            {
                // Every enable starts all timers from zero. Unity stops these coroutines when the
                // object is deactivated, so hiding it cancels any events still pending.
                foreach (var (time, action) in events) StartCoroutine(At(time, action));
                foreach (var (time, function) in functions) StartCoroutine(At(time, () => SendMessage(function)));
            }

            IEnumerator At(float time, Action action)
            {
                // WaitForSeconds counts scaled time, so the time scale stretches or shrinks the
                // delays.
                yield return new WaitForSeconds(time);
                action();
            }
        }

        /// <summary>A label showing a translation with its tokens filled in (Lean's localized text component).</summary>
        public class LocalizedText : MonoBehaviour
        {
            public string translation;

            void OnEnable()
            {
                // The label subscribes only while enabled and refreshes at once, so it shows the
                // current language without waiting for a change.
                LeanLocalization.OnLocalizationChanged += Refresh;
                Refresh();
            }

            /// <summary>
            /// Unsubscribing on disable keeps hidden or destroyed labels from being refreshed.
            /// </summary>
            void OnDisable() => LeanLocalization.OnLocalizationChanged -= Refresh;

            /// <summary>
            /// The translation string doubles as the fallback, so an entry with no translation
            /// shows the string itself.
            /// </summary>
            void Refresh() => GetComponent<TMP_Text>().text = LeanLocalization.GetTranslationText(translation, translation);
        }
    }
}
