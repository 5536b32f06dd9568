// The GameMenu scene: the event buses and managers, the menu shell (MenuHandler with its screens, MenusController
// with the sidebar menus, pop-ups, dialogs, notifications), gameplay and results. Each area of the game adds its
// own part in a file of its own beside this one; the generic filler completes the remaining references.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class GameMenuScene
    {
        /// <summary>The places each area's part of the scene hangs from.</summary>
        static Transform canvas, menus, mainMenu, menuOptions, popups, fullscreenPopups, notifications;
        /// <summary>
        /// The two scene-root objects Managers() creates. They hang from no parent, so Build's
        /// final loop over the scene's roots is what fills them.
        /// </summary>
        static GameObject managers, songsReader;

        /// <summary>
        /// Build must run in this order. Shell creates canvas, menus, mainMenu, menuOptions, popups
        /// and notifications, and shares entries such as "menuSettings" and "dialogWindowsWait";
        /// the area parts after it look these up, so none of them can run before Shell. FillAll
        /// runs last, so it only meets the references the parts above left empty.
        /// </summary>
        public static void Build()
        {
            // Shared holds the objects by the names they are shared under. Clearing it first means
            // a second build cannot resolve a name to an object made by an earlier build.
            Shared.Clear();
            Events();
            Managers();
            Shell();
            // Each area of the game adds its part here, in a file of its own.
            Players();
            Settings();
            JdMaker();
            Profiles();
            Songs();
            // Accounts comes after Shell because it finds the inactive MenuUserLogin and
            // MenuUserWelcome that Shell made. It also shares Dialogs' "dialogWindowsWait" a
            // second time, as "dialogWindowsUpload".
            Accounts();
            Downloads();
            Dancing();
            Results();
            // Canvas and Prefabs are filled first and by name. The loop below skips both, so no
            // object is filled twice.
            FillAll(canvas.gameObject);
            FillAll(Prefabs.gameObject);
            // The list of roots is taken before any root is filled. Only roots of the active scene
            // are filled, so objects another scene left loaded (such as the boot scene's
            // TransitionEvents) are not touched.
            foreach (var root in EngineLoop.Roots().Where(r => r.scene == UnityEngine.SceneManagement.SceneManager.GetActiveScene()).ToList())
                if (root.transform != canvas && root.transform != Prefabs) FillAll(root);
        }

        /// <summary>The event buses come first, so their Awake sets `current` before any menu wakes.</summary>
        static void Events()
        {
            // One root object carries all five event buses, so they wake together before the
            // menus.
            var events = Obj("Events", null, typeof(MenuEvents), typeof(GameEvents), typeof(CreationEvents), typeof(GameDevicesEvents), typeof(NetworkEvents));
            if (TransitionEvents.current is null) events.AddComponent<TransitionEvents>();   // else the boot scene's stays current, with the fade subscribed to it
            var colors = events.AddComponent<GameColors>();
            // One colour per sidebar id. The ids must match the ones Shell gives the sidebar
            // items, so that every menu id has a colour. Each literal is a full #RRGGBB string, so
            // TryParseHtmlString succeeds for each entry.
            var menuColors = new[] { ("home", "#FF8A00"), ("songs", "#00B4FF"), ("song-packs", "#B400FF"), ("download", "#00D26A"), ("dancer-cards", "#FF3C78"), ("jd-maker", "#FFD200"), ("settings", "#9A9A9A") }
                .Select(c => { ColorUtility.TryParseHtmlString(c.Item2, out var color); return new GameColors.MenuColor { menuId = c.Item1, color = color }; }).ToList();
            Set(colors, "menuColors", menuColors);
            // A scene-level EventSystem, which Unity UI needs before pointer events reach handlers
            // such as MashupHoverTrigger.
            Obj("EventSystem", null, typeof(EventSystem));
        }

        static void Managers()
        {
            managers = Obj("Managers", null, typeof(DataPersistanceManager), typeof(DownloadManager), typeof(UserDataHandler), typeof(PopupsHandler),
                typeof(DatabaseMongoDB), typeof(SongDataManager), typeof(GameDataManager), typeof(AudioSource));
            songsReader = Obj("SongsReader", null, typeof(BundleSongsReader), typeof(BundleSongPacksReader));
            // Options › Storage reloads the songs: the reader's serialized list (empty in a scene) must be there.
            Set(songsReader.GetComponent<BundleSongsReader>(), "songPath", new System.Collections.Generic.List<string>());
        }

        static void Shell()
        {
            // The canvas is a scene root. Every UI part below hangs from it, directly or through
            // menus, mainMenu or popups.
            canvas = Obj("Canvas", null, typeof(Canvas)).transform;
            // Share returns the object it is given and registers it under every name listed. Here,
            // fields named "menus" and "menuObject" both resolve to this one object.
            menus = Share(Obj("Menus", canvas), "menus", "menuObject").transform;
            var handler = canvas.gameObject.AddComponent<MenuHandler>();
            var music = Obj("MenuMusic", canvas, typeof(AudioSource), typeof(BeatSenderComponent));
            var menuMusic = Share(music.GetComponent<AudioSource>(), "menuMusic", "musicMenu");
            Share(music.GetComponent<BeatSenderComponent>(), "beatSender");
            // The clip name comes from a fresh GameData's default menuSong. It is looked up in the
            // Resources folders that GameHost.Start collected from src.
            menuMusic.clip = Resources.Load<AudioClip>("Music/MenuSongs/" + new GameData().menuSong);
            menuMusic.loop = true;
            var topBar = Obj("TopBar", canvas).transform;
            Set(handler, "buttonLogin", Button("ButtonLogin", topBar, "Login", typeof(AudioSource), typeof(ButtonAnimations)));
            Set(handler, "buttonUser", Share(UserButton(topBar, false), "iconProfile"));
            Set(handler, "buttonExit", Button("ButtonExit", topBar, "Exit", typeof(AudioSource), typeof(ButtonAnimations)));
            // Every ButtonAnimations under the top bar, inactive ones included, gets the
            // "strip-top" type and its own label. The Mashup Creator button that Settings adds
            // later uses ButtonUI, so this loop does not reach it.
            foreach (var strip in topBar.GetComponentsInChildren<ButtonAnimations>(true))
            {
                Set(strip, "buttonType", "strip-top");
                Set(strip, "text", strip.GetComponentInChildren<TMP_Text>(true));
            }

            var splash = Screen<SplashScreenController>("SplashScreen");
            Title(splash.GetComponent<SplashScreenController>());
            // The splash screen is both a screen field and the activeMenu. MenuHandler starts with
            // it, while every other screen Screen() made stays inactive.
            Set(handler, "splashScreen", splash);
            Set(handler, "welcomeScreen", Screen<WelcomeScreenMenu>("WelcomeScreen"));
            var connection = Screen<ConnectionInfoMenu>("ConnectionInfo");
            Set(handler, "connectionInfo", connection);
            // Continue on the connection screen asks for the "main-menu" action. Players later
            // adds a ButtonContinue component to this same object, which it finds by the name
            // "ButtonContinue".
            Set(Button("ButtonContinue", connection.transform, "Continue", typeof(ButtonMenu)).GetComponent<ButtonMenu>(), "actionName", "main-menu");
            mainMenu = Screen<MenusController>("MainMenu").transform;
            Set(handler, "mainMenu", mainMenu.gameObject);
            Set(handler, "activeMenu", splash);
            Share(mainMenu.gameObject, "menuController");

            menuOptions = Share(Obj("MenuOptions", mainMenu), "menuOptions").transform;
            var sidebarComplete = Share(Obj("SidebarComplete", mainMenu), "sidebarComplete");
            var sidebarCompact = Share(Obj("SidebarCompact", mainMenu), "sidebarCompact");
            // The complete sidebar is shown first. Both sidebars get an item for every id below,
            // so switching between them loses no entry.
            sidebarCompact.SetActive(false);
            // The same seven ids as GameColors' menuColors in Events.
            foreach (var (id, label) in new[] { ("home", "Home"), ("songs", "Songs"), ("song-packs", "Song Packs"), ("download", "Download"), ("dancer-cards", "Dancer Cards"), ("jd-maker", "JD Maker"), ("settings", "Settings") })
            {
                SidebarItem<ButtonMenuOption>(sidebarComplete.transform, id, label);
                SidebarItem<ButtonSidebarComponent>(sidebarCompact.transform, id, label);
            }
            var controller = mainMenu.GetComponent<MenusController>();
            var back = Button("ButtonBack", mainMenu, "Back", typeof(AudioSource), typeof(ButtonCornerAnimations));
            Set(back.GetComponent<ButtonCornerAnimations>(), "buttonType", "back");
            Set(back.GetComponent<ButtonCornerAnimations>(), "text", back.GetComponentInChildren<TMP_Text>(true));
            Set(controller, "buttonBack", back);
            Set(controller, "buttonReloadData", Button("ButtonReloadData", mainMenu, "Reload data"));
            Set(Button("ButtonControllers", mainMenu, "Controllers", typeof(ButtonOpenMenu)).GetComponent<ButtonOpenMenu>(), "menuNameToOpen", "connection-info");

            // Home is the only panel left active; Panel() deactivates every other one. The
            // controller's current and last menu both start as home, with matching ids.
            var home = Panel<MenuHome>("MenuHome", "Home", "menuHome");
            home.SetActive(true);
            Set(controller, "currentMenu", home);
            Set(controller, "lastMenu", home);
            Set(controller, "currentMenuId", 1);
            Set(controller, "lastMenuId", 1);
            Panel<MenuSongsController>("MenuSongs", "Songs", "menuSongs");
            Panel<MenuSongPacks>("MenuSongPacks", "Song Packs", "menuSongPacks");
            Panel<MenuSongDownloaderController>("MenuDownloader", "Download", "menuDownloader");
            Panel<DancerCardsMenu>("MenuDancerCards", "Dancer Cards", "menuDancerCards");
            Panel<MenuSettings>("MenuSettings", "Settings", "menuSettings");
            Panel<MenuJDMaker>("MenuJDMaker", "JD Maker", "menuJdMaker");
            Overlay<SearchbarController>("MenuSearch", mainMenu, "menuSearch");
            Overlay<PreviewPlayerController>("PreviewPlayer", mainMenu, "previewPlayer");
            Overlay<MenuTransitionToInfo>("TransitionToInfo", menus, "transitionToInfo");
            Overlay<MenuTransitionActivity>("TransitionActivity", menus, "transitionActivity");
            Overlay<MenuSongInfo>("MenuSongInfo", menus, "menuSongInfo");
            Overlay<MenuModeChallengeForTheTop>("MenuChallengeForTheTop", menus, "challengeFTTMenu");
            // CoachSelectionController is shared under three names, so fields spelled any of these
            // ways all reach it.
            Overlay<CoachSelectionController>("MenuCoachSelection", menus, "coachSelectionMenu", "menuCoachSelection", "coachSelection");

            // Gameplay is shared under four names and also given the "GameController" tag, so it
            // can be reached by tag as well as by field. It starts inactive.
            var gameplay = Share(Obj("Gameplay", canvas, typeof(GameController), typeof(PauseMenu)), "gameplayObject", "gameUi", "GameController", "gameController");
            gameplay.tag = "GameController";
            gameplay.SetActive(false);
            // The recap hangs from the canvas, not from menus, so hiding the menu screens does not
            // hide it.
            Overlay<SongRecapController>("Recap", canvas, "recapScreen");

            // Accounts and Players hang their pop-ups here and find them again by name, as in
            // popups.Find("ConnectionPanel").
            popups = Obj("PopUps", canvas).transform;
            Overlay<MenuUserLogin>("LoginWindow", popups, "loginWindow", "windowLogin");
            Overlay<MenuUserWelcome>("UserWelcomeWindow", popups, "userWelcomeWindow");
            Overlay<ConnectionInfoPopup>("ConnectionPanel", popups, "connectionPanel");
            Overlay<DownloadingWindow>("DownloadingWindow", popups, "downloadSongsWindow");
            fullscreenPopups = Share(Obj("FullscreenPopups", canvas), "fullscreenPopupsPanel", "popupsHolder").transform;
            notifications = Share(Obj("Notifications", canvas), "notificationPanel").transform;
            // Dialogs runs inside Shell, so "dialogWindowsWait" is already shared when Accounts
            // reuses it.
            Dialogs();
            Messages();
            // The slide-in that plays while the menu scene loads, and the cursor drawn over everything.
            Add<TransitionMenuLoadController>("TransitionMenuLoad", canvas);
            Obj("Cursor", canvas, typeof(Image), typeof(CursorFollow));
        }

        /// <summary>A top-level screen that MenuHandler switches on and off: inactive until opened.</summary>
        static GameObject Screen<T>(string name) where T : Component
        {
            var go = Obj(name, menus, typeof(T));
            go.SetActive(false);
            return go;
        }

        /// <summary>A menu panel under the main menu's options, with its class and title, inactive until opened.</summary>
        static GameObject Panel<T>(string name, string title, params string[] sharedNames) where T : Component
        {
            // Every sidebar panel also carries MenuPanelAnimations. It hangs from menuOptions, so
            // Shell must set menuOptions before its first Panel call.
            var go = Obj(name, menuOptions, typeof(T), typeof(MenuPanelAnimations));
            Label("Title", go.transform, title);
            go.SetActive(false);
            Share(go, sharedNames);
            return go;
        }

        /// <summary>A window or menu outside the sidebar panels, inactive until opened.</summary>
        static GameObject Overlay<T>(string name, Transform parent, params string[] sharedNames) where T : Component
        {
            var go = Obj(name, parent, typeof(T));
            go.SetActive(false);
            Share(go, sharedNames);
            return go;
        }

        static void SidebarItem<T>(Transform parent, string id, string label) where T : Component
        {
            // The three fields are set by name on whichever T is given. Both ButtonMenuOption and
            // ButtonSidebarComponent are therefore expected to have buttonId, textModeName and
            // background.
            var item = Obj("sidebar-" + id, parent, typeof(Button), typeof(AudioSource), typeof(T));
            var component = item.GetComponent<T>();
            Set(component, "buttonId", id);
            Set(component, "textModeName", Label("Text", item.transform, label));
            Set(component, "background", Add<Image>("Background", item.transform));
        }

        /// <summary>The dialog prefabs the game instantiates (info, confirm, error, wait, delete, VIP).</summary>
        static void Dialogs()
        {
            // Four prefabs serve seven names. The info dialog also serves VIP notices, and the
            // confirm dialog also serves deletes.
            Share(Dialog("DialogInfo", false), "dialogWindowsInfo", "dialogWindowInfo", "dialogWindowsVip");
            Share(Dialog("DialogConfirm", true), "dialogWindowsConfirm", "dialogWindowsDelete", "dialogWindowDelete");
            Share(Dialog("DialogError", false), "dialogWindowsError");
            Share(Dialog("DialogWait", false), "dialogWindowsWait");
        }

        static GameObject Dialog(string name, bool withCancel)
        {
            // Prefab builds under the Prefabs root, which Build fills after the canvas.
            var dialog = Prefab(name, typeof(DialogWindowComponent), typeof(AudioSource));
            var component = dialog.GetComponent<DialogWindowComponent>();
            // These fields are public, so they are assigned directly rather than through Set.
            component.textMessage = Label("Message", dialog.transform);
            component.buttonConfirm = Add<Button>("ButtonConfirm", dialog.transform);
            component.textButtonConfirm = Label("Text", component.buttonConfirm.transform, "OK");
            component.buttonCancel = Add<Button>("ButtonCancel", dialog.transform);
            component.textButtonCancel = Label("Text", component.buttonCancel.transform, "Cancel");
            // Every dialog has a cancel button, so buttonCancel is never left empty. Only the
            // confirm dialog shows it.
            component.buttonCancel.gameObject.SetActive(withCancel);
            return dialog;
        }
    }
}
