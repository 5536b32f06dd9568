// Profiles in the GameMenu scene: the welcome screen with the first dancer card, the Dancer Cards panel with its
// profile list and card editor (rewards bought with Mojo), the Mojo counter and current-profile badge of the main
// menu, the customization catalogue, and the prefabs the game loads from Resources (avatars, feedback, stars).
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;
using Object = UnityEngine.Object;

namespace Host
{
    public static partial class GameMenuScene
    {
        /// <summary>
        /// Registers the profile prefab factories first, then gives the customization reader its
        /// catalogue, then builds the welcome flow, the main-menu Mojo counter and profile badge,
        /// and the Dancer Cards panel, with the card editor built last.
        /// </summary>
        static void Profiles()
        {
            RegisterProfilePrefabs();
            // The catalogue is a TextAsset loaded from the Resources path
            // "Customization/catalogue" and handed to the reader as its data list.
            managers.AddComponent<CustomizationDataReader>().dataListJSON = Resources.Load<TextAsset>("Customization/catalogue");

            // Welcome screen → first dancer card → download info
            var welcome = Object.FindObjectOfType<WelcomeScreenMenu>(true);
            // The intro holds the welcome title, message, images and Continue button, and the
            // welcome menu references it as welcomeMenu.
            var intro = Obj("Welcome", welcome.transform).transform;
            Label("Title", intro, "Welcome to JDEXE!");
            Label("Message", intro, "Create your dancer card to start dancing.");
            Set(welcome, "welcomeMenu", intro.gameObject);
            Set(welcome, "imageWulf", Add<Image>("ImageWulf", intro).gameObject);
            Set(welcome, "imageShine", Add<Image>("ImageShine", intro).gameObject);
            Set(welcome, "buttonContinue", TextButton("ButtonContinue", intro, "Continue"));

            // The card creator starts inactive and is reached through the welcome menu's
            // createProfileMenu field.
            var create = Obj("CreateProfile", welcome.transform, typeof(MenuCreateProfile));
            create.SetActive(false);
            var cp = create.GetComponent<MenuCreateProfile>();
            Set(welcome, "createProfileMenu", create);
            var card = Obj("Card", create.transform).transform;
            Set(cp, "imageCardOutline", Add<Image>("CardOutline", card));
            // Gives the creator three layered background images, named by capitalising each field:
            // BackgroundFar, BackgroundMedium and BackgroundClose.
            CardBackgrounds(cp, card, "backgroundFar", "backgroundMedium", "backgroundClose");
            Set(cp, "avatarHolder", Obj("AvatarHolder", card));
            Set(cp, "textPlayerName", Label("PlayerName", card));
            Set(cp, "textAlias", Label("Alias", card));
            var form = Obj("Form", create.transform).transform;
            Set(cp, "inputName", Add<TMP_InputField>("InputName", form));
            Set(cp, "colorPanel", Obj("Colors", form));
            Set(cp, "avatarPanel", Obj("Avatars", form));
            Set(cp, "backgroundPanel", Obj("Backgrounds", form));
            Set(cp, "buttonSave", TextButton("ButtonSave", form, "Save").gameObject);
            // The creator's tile prefab is the ButtonMenuUnlockable variant, not the ButtonReward
            // tiles the card editor uses.
            Set(cp, "unlockableButtonPrefab", UnlockableTile());
            // menuEditCard points at the creator's own object, the same one the welcome menu holds
            // as createProfileMenu.
            Set(cp, "menuEditCard", create);
            // The starting colour and background selections are given by code name as plain
            // strings.
            Set(cp, "colorSelected", "golden");
            Set(cp, "backgroundSelected", "wulfgdl");
            // The download-info screen starts inactive and is reached through the creator's
            // menuDownloadInfo field; its Continue button is wired to its MenuDownloadInfo.
            var info = Obj("DownloadInfo", welcome.transform, typeof(MenuDownloadInfo));
            info.SetActive(false);
            Set(cp, "menuDownloadInfo", info);
            Label("Message", info.transform, "Your dancer card is ready! Get songs in the Download menu.");
            Set(info.GetComponent<MenuDownloadInfo>(), "buttonContinue", TextButton("ButtonContinue", info.transform, "Continue"));

            // Main menu: Mojo counter and current-profile badge
            var mojo = Obj("MojoCounter", mainMenu, typeof(CanvasGroup), typeof(AudioSource), typeof(MojoPlayerController));
            // The counter's CanvasGroup and RectTransform are looked up on the counter's own
            // object rather than created separately.
            var counter = mojo.GetComponent<MojoPlayerController>();
            Set(counter, "textMojo", Label("Mojo", mojo.transform));
            Set(counter, "canvasGroup", mojo.GetComponent<CanvasGroup>());
            Set(counter, "rect", mojo.GetComponent<RectTransform>());
            // The profile badge shows the current profile's avatar, gradient and name on the main
            // menu.
            var badge = Obj("ButtonProfile", mainMenu, typeof(ButtonProfile)).GetComponent<ButtonProfile>();
            Set(badge, "imageAvatar", Add<Image>("Avatar", badge.transform));
            Set(badge, "imageGradient", Add<Image>("Gradient", badge.transform));
            Set(badge, "textPlayerName", Label("Name", badge.transform));

            // Dancer Cards: the selected card, the profiles window and the card editor
            var cards = Object.FindObjectOfType<DancerCardsMenu>(true);
            var d = cards.transform;
            // The shown card carries DancerCardMovement, and every card part below is parented to
            // it.
            var shown = Obj("Card", d, typeof(DancerCardMovement)).transform;
            Set(cards, "cardBackground", Add<Image>("CardBackground", shown));
            // The Dancer Cards panel gets the same three background layers as the first dancer
            // card.
            CardBackgrounds(cards, shown, "backgroundFar", "backgroundMedium", "backgroundClose");
            Set(cards, "avatarBackground", Add<Image>("AvatarBackground", shown));
            Set(cards, "avatarHolder", Obj("AvatarHolder", shown));
            Set(cards, "textCard", Label("TextCard", shown));
            Set(cards, "playerAlias", Label("Alias", shown));
            var stats = Obj("Stats", shown).transform;
            Set(cards, "playerName", Label("PlayerName", stats));
            Set(cards, "totalStars", Label("Stars", stats));
            Set(cards, "totalSongs", Label("Songs", stats));
            Set(cards, "totalCalories", Label("Calories", stats));
            var rewards = Obj("Rewards", shown).transform;
            // Sets rewardColor, rewardScoring, rewardStars and rewardMusic, each to an Image named
            // after its reward, such as "Color", under Rewards.
            foreach (var r in new[] { "Color", "Scoring", "Stars", "Music" }) Set(cards, "reward" + r, Add<Image>(r, rewards));
            Set(cards, "buttonEdit", TextButton("ButtonEdit", d, "Edit Card").gameObject);
            Set(cards, "buttonNewCard", TextButton("ButtonNewCard", d, "New Card").gameObject);
            Set(cards, "buttonChangeProfile", TextButton("ButtonChangeProfile", d, "Change Profile").gameObject);
            var window = Obj("ProfilesWindow", d);
            // The profiles window starts inactive and is opened through the menuProfiles field.
            window.SetActive(false);
            Set(cards, "menuProfiles", window);
            var bars = Obj("ProfileBars", window.transform);
            Set(cards, "profileBarsHolder", bars);
            // The window's New Card button is a child of the profile-bar holder, so it sits among
            // the bars that fill it.
            var newCard = TextButton("ButtonNewCardWindow", bars.transform, "New Card").gameObject;
            newCard.AddComponent<ButtonPlayerNewCard>();
            Set(cards, "buttonNewCardWindow", newCard);
            Set(cards, "profileBarPrefab", ProfileBar());
            Set(cards, "menuEdit", CardEditor(cards));
        }

        /// <summary>
        /// Builds one inactive editor object carrying both EditDanceCardController and
        /// MenuCustomization; each panel is set on both, and the object is returned for the panel's
        /// menuEdit field.
        /// </summary>
        static GameObject CardEditor(DancerCardsMenu cards)
        {
            var editor = Obj("EditDancerCard", cards.transform, typeof(EditDanceCardController), typeof(MenuCustomization));
            editor.SetActive(false);
            var e = editor.GetComponent<EditDanceCardController>();
            var tabsBar = editor.GetComponent<MenuCustomization>();
            var t = editor.transform;
            Set(e, "dancerCardsMenu", cards.gameObject);
            var preview = Obj("Card", t).transform;
            // The preview card gets only the far and medium background layers.
            CardBackgrounds(e, preview, "backgroundFar", "backgroundMedium");
            Set(e, "avatarHolder", Obj("AvatarHolder", preview));
            Set(e, "textPlayerName", Label("PlayerName", preview));
            Set(e, "textAlias", Label("Alias", preview));
            var stars = Obj("Stars", preview).transform;
            // Creates four star slots, Slot0 to Slot3, under the holder given as starsHolder.
            for (int i = 0; i < 4; i++) Obj("Slot" + i, stars);
            Set(e, "starsHolder", stars);
            Set(e, "feedbackPreviewHolder", Obj("Feedback", preview).transform);

            var tabs = Obj("Tabs", t).transform;
            var page = Obj("PlayerInfo", t);
            Set(e, "inputName", Add<TMP_InputField>("InputName", page.transform));
            Set(tabsBar, "panelPlayerInfo", page);
            // For each pair, creates Panel{name}, assigns it to the editor's field and to the tab
            // bar's panel{name}, and adds a Tab{name} button as button{name}; for ("stylePanel",
            // "ScoringEffects") this yields PanelScoringEffects, stylePanel, panelScoringEffects
            // and buttonScoringEffects.
            foreach (var (field, name) in new[] { ("aliasesPanel", "Aliases"), ("colorPanel", "Colors"), ("avatarPanel", "Avatars"), ("backgroundPanel", "Backgrounds"), ("stylePanel", "ScoringEffects"), ("starPanel", "StarStyles"), ("musicPanel", "MenuTracks") })
            {
                var panel = Obj("Panel" + name, t);
                Set(e, field, panel);
                Set(tabsBar, "panel" + name, panel);
                Set(tabsBar, "button" + name, TextButton("Tab" + name, tabs, name));
            }
            // The tabs are section buttons too: the editor previews the scoring effects on the fifth (index 4).
            Set(tabsBar, "buttonPlayerInfo", TextButton("TabPlayerInfo", tabs, "Player Info"));
            // Runs after TabPlayerInfo is created, so each child of Tabs, the Player Info tab
            // included, gets an AudioSource and a section component with the same section and menu
            // ids.
            foreach (Transform tab in tabs)
            {
                tab.gameObject.AddComponent<AudioSource>();
                var section = tab.gameObject.AddComponent<ButtonSextionComponent>();
                Set(section, "sectionId", "dancer-card");
                Set(section, "menuId", "dancer-cards");
                // Passing true also finds the label when the tab or its text is inactive.
                Set(section, "textModeName", tab.GetComponentInChildren<TextMeshProUGUI>(true));
            }
            Set(e, "textRewardName", Label("RewardName", t));
            Set(e, "textRewardDescription", Label("RewardDescription", t));
            Set(e, "textRewardsCount", Label("RewardsUnlocked", t));
            Set(e, "buttonSave", TextButton("ButtonSave", t, "Save").gameObject);
            Set(e, "buttonCancel", TextButton("ButtonCancel", t, "Cancel").gameObject);
            Set(e, "buttonDelete", TextButton("ButtonDelete", t, "Delete").gameObject);
            // The three editor tile prefabs are built by RewardTile and differ only in name.
            Set(e, "aliasButtonPrefab", RewardTile("AliasTile"));
            Set(e, "avatarButtonPrefab", RewardTile("AvatarTile"));
            Set(e, "unlockableButtonPrefab", RewardTile("RewardTile"));
            return editor;
        }

        static void CardBackgrounds(Component c, Transform card, params string[] fields)
        {
            foreach (var f in fields) Set(c, f, Add<Image>(char.ToUpper(f[0]) + f.Substring(1), card));
        }

        /// <summary>A ButtonReward tile of the card editor: name, image, lock with price, VIP lock, selected mark.</summary>
        static GameObject RewardTile(string name)
        {
            // The tile's ButtonReward is wired to the Animator on the same object.
            var tile = Prefab(name, typeof(Button), typeof(Animator), typeof(ButtonReward));
            var c = tile.GetComponent<ButtonReward>();
            Set(c, "animator", tile.GetComponent<Animator>());
            Set(c, "rewardImage", Add<Image>("Image", tile.transform));
            Set(c, "rewardNameText", Label("Name", tile.transform));
            // The price label is parented under the lock label, so deactivating lockedObject hides
            // the price as well.
            var locked = Label("Locked", tile.transform, "Locked");
            Set(c, "lockedObject", locked.gameObject);
            Set(c, "priceText", Label("Price", locked.transform));
            // The VIP lock, selected mark and unlock animation each pass through Hidden, and the
            // object it returns is what gets stored.
            Set(c, "vipLockedObject", Hidden(Label("VipLocked", tile.transform, "VIP").gameObject));
            Set(c, "selectedIcon", Hidden(Label("Selected", tile.transform, "Selected").gameObject));
            Set(c, "unlockAnimationObject", Hidden(Obj("UnlockAnimation", tile.transform)));
            return tile;
        }

        /// <summary>A ButtonMenuUnlockable tile of the first dancer card.</summary>
        static GameObject UnlockableTile()
        {
            // Unlike RewardTile, this tile has no Animator and no VIP lock, marks selection with
            // outlineSelector, and has a description panel with its own CanvasGroup.
            var tile = Prefab("UnlockableTile", typeof(Button), typeof(ButtonMenuUnlockable));
            var c = tile.GetComponent<ButtonMenuUnlockable>();
            Set(c, "rewardImage", Add<Image>("Image", tile.transform));
            Set(c, "rewardNameText", Label("Name", tile.transform));
            var locked = Label("Locked", tile.transform, "Locked");
            Set(c, "lockedObject", locked.gameObject);
            Set(c, "priceText", Label("Price", locked.transform));
            Set(c, "outlineSelector", Hidden(Label("Selected", tile.transform, "Selected").gameObject));
            Set(c, "descriptionPanel", Obj("Description", tile.transform, typeof(CanvasGroup)));
            Set(c, "unlockAnimationObject", Hidden(Obj("UnlockAnimation", tile.transform)));
            return tile;
        }

        static GameObject ProfileBar()
        {
            // Each profile bar in the window is built from this prefab, with
            // ButtonElementAnimations added beside ButtonProfileBar.
            var bar = Prefab("ProfileBar", typeof(Button), typeof(ButtonProfileBar), typeof(ButtonElementAnimations));
            var c = bar.GetComponent<ButtonProfileBar>();
            Set(c, "imageAvatar", Add<Image>("Avatar", bar.transform));
            Set(c, "textPlayerName", Label("Name", bar.transform));
            Set(c, "selectedMark", Hidden(Label("Selected", bar.transform, "Selected").gameObject));
            return bar;
        }

        /// <summary>The prefabs the game loads by Resources path: avatars, scoring feedback and stars. They are assets,
        /// so they live in an inactive container kept across scene loads.</summary>
        static void RegisterProfilePrefabs()
        {
            // Registers one factory per MenuUnlockable found under GameData/Avatars, keyed by its
            // code name.
            foreach (var avatar in Resources.LoadAll<MenuUnlockable>("GameData/Avatars"))
            {
                // The code name is read now, at registration, so each factory keeps its own value
                // even if the asset changes later.
                string code = avatar.codeName;
                Resources.Register("Sprites/Avatars/Prefabs/" + code, () =>
                {
                    // The avatar object is an Image under the shared container, with its sprite
                    // loaded from "Sprites/Avatars Static/" plus the code name.
                    var go = Obj(code, ResourcesContainer(), typeof(Image));
                    go.GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Avatars Static/" + code);
                    return go;
                });
            }
            // Registers one feedback factory for each of the seven kinds; each object shows its
            // kind in upper case and gets TagX, TagOk and TagGreat children.
            foreach (var kind in new[] { "yeah", "perfect", "super", "good", "ok", "x", "goldenX" })
                Resources.Register("Feedback/legacy/" + kind, () =>
                {
                    var go = Obj(kind, ResourcesContainer(), typeof(Animator), typeof(FeedbackController));
                    go.AddComponent<TextMeshProUGUI>().text = kind.ToUpperInvariant();
                    var feedback = go.GetComponent<FeedbackController>();
                    (feedback.tagX, feedback.tagOk, feedback.tagGreat) = (Hidden(Obj("TagX", go.transform)), Hidden(Obj("TagOk", go.transform)), Hidden(Obj("TagGreat", go.transform)));
                    // "x" and "goldenX" give a score of 0, "ok" gives 1, and "yeah", "perfect",
                    // "super" and "good" give 2.
                    feedback.currentScore = kind == "x" || kind == "goldenX" ? 0 : kind == "ok" ? 1 : 2;
                    // A gold move's "yeah" shakes the screen (its clip's event).
                    if (kind == "yeah") go.AddComponent<CommandShake>().gameObject.AddComponent<ClipEvents>().functions.Add((0f, nameof(CommandShake.ShakeScreen)));
                    return go;
                });
            // Each of the five star kinds is a single Image whose sprite comes from Blank(kind).
            foreach (var kind in new[] { "empty", "star", "superstar", "megastar", "ultrastar" })
                Resources.Register("Stars/jdnext/" + kind, () => { var star = Add<Image>(kind, ResourcesContainer()); star.sprite = Blank(kind); return star.gameObject; });
        }

        /// <summary>
        /// Each factory above calls this when it runs, so all registered objects share one root
        /// named "[Resources]", found by name among EngineLoop.Roots() or created on first use.
        /// </summary>
        static Transform ResourcesContainer()
        {
            foreach (var root in EngineLoop.Roots())
                if (root.name == "[Resources]") return root.transform;
            var container = new GameObject("[Resources]");
            // Created inactive so the objects built under it are inactive in the hierarchy, and
            // DontDestroyOnLoad keeps it across scene loads.
            container.SetActive(false);
            Object.DontDestroyOnLoad(container);
            return container.transform;
        }
    }
}
