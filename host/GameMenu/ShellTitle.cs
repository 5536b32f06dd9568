// The shell's title screen ("press start") and its small pieces: labelled buttons, the coach bubbles that flash on
// the menu beat, the VIP look, and the message windows and notification prefab of the dialogs.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class GameMenuScene
    {
        /// <summary>The title screen: logo, start and loading texts, Login/User buttons, three coaches with beat bubbles.</summary>
        static void Title(SplashScreenController title)
        {
            var t = title.transform;
            Set(title, "buttonLogo", Button("ButtonLogo", t, "JDEXE"));
            Set(title, "buttonLogin", Button("ButtonLogin", t, "Login"));
            Set(title, "buttonUser", UserButton(t, true));
            var start = Label("TextStart", t, "Press Enter to start").gameObject;
            Set(title, "textStart", start);
            Set(start.AddComponent<GrowAndShrinkLoop>(), "growAmount", 1.1f);
            Set(start.GetComponent<GrowAndShrinkLoop>(), "timeToGrow", 1f);
            Set(title, "textLoading", Hidden(Label("TextLoading", t, "Loading songs...").gameObject));
            Set(title, "iconLoading", Hidden(Obj("IconLoading", t, typeof(Image), typeof(AnimationLoading))));
            // The breathing banner (its coaches and sweep), a second sweep and a spinning decoration.
            var coaches = Obj("Coaches", t).transform;
            var banner = Add<BannerController>("Banner", t);
            Set(banner, "coaches", coaches);
            foreach (var sweep in new Component[] { banner, Add<AnimationSweep>("Sweep", t) })
                foreach (var (field, x) in new[] { ("swipeStartPos", -1200f), ("swipeEndPos", 1200f) })
                {
                    var pos = Obj(field, sweep.transform).transform;
                    pos.localPosition = new Vector3(x, 0, 0);
                    Set(sweep, field, pos);
                }
            Set(Add<AnimationSpin>("Spin", t), "rotationTime", 10f);
            Set(title, "textVersion", Label("TextVersion", t));
            for (int i = 0; i < 3; i++)
            {
                var coach = Add<SplashCoachComponent>("Coach" + i, coaches);
                var bubble = Add<Image>("Bubble", coach.transform);
                bubble.color = new Color(1, 1, 1, 0);
                Set(coach, "bubbleBeat", bubble);
                Set(coach, "idBeat", i);
                Set(title, "coach" + i, coach.transform);
            }
            Set(title, "wulfVIP", Hidden(Obj("WulfVIP", t, typeof(Image))));
            Set(title, "badgeVIP", Hidden(Label("BadgeVIP", t, "VIP").gameObject));
        }

        static GameObject Hidden(GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        /// <summary>A button with a text label (and any more components).</summary>
        static Button Button(string name, Transform parent, string label, params Type[] more)
        {
            var button = Add<Button>(name, parent);
            foreach (var type in more) button.gameObject.AddComponent(type);
            Label("Text", button.transform, label);
            return button;
        }

        /// <summary>The user's profile button (name and picture; opens the user pop-up), hidden until logged in.</summary>
        static Button UserButton(Transform parent, bool onTitle)
        {
            var button = Button("ButtonUser", parent, "", typeof(ButtonMyProfile));
            var profile = button.GetComponent<ButtonMyProfile>();
            Set(profile, "textUsername", button.GetComponentInChildren<TextMeshProUGUI>(true));
            Set(profile, "imageProfile", Add<Image>("ImageProfile", button.transform));
            Set(profile, "splashButton", onTitle);
            Hidden(button.gameObject);
            return button;
        }

        /// <summary>The session message window (ban / session closed) and the notification prefabs (player joined/left;
        /// download done, cheer).</summary>
        static void Messages()
        {
            var window = Overlay<SolbeVelMessageWindow>("MessageWindow", popups, "solbeVelMessageWindow");
            Set(window.GetComponent<SolbeVelMessageWindow>(), "messageText", Label("Message", window.transform));
            Set(window.GetComponent<SolbeVelMessageWindow>(), "buttonOk", Button("ButtonOk", window.transform, "OK"));

            var notification = Share(Prefab("NotificationPlayer", typeof(NotificationComponent)), "notificationPlayerPrefab");
            Set(notification.GetComponent<NotificationComponent>(), "textNotification", Label("Text", notification.transform));
            Set(notification.GetComponent<NotificationComponent>(), "iconJoined", Label("IconJoined", notification.transform, "joined").gameObject);
            Set(notification.GetComponent<NotificationComponent>(), "iconLeft", Label("IconLeft", notification.transform, "left").gameObject);

            var info = Share(Prefab("NotificationInfo", typeof(NotificationDownloadComponent), typeof(Image), typeof(FadedBarAnimation)), "notificationDownloadPrefab", "notificationCheerPrefab");
            Set(info.GetComponent<NotificationDownloadComponent>(), "textNotification", Label("Text", info.transform));
            Set(info.GetComponent<NotificationDownloadComponent>(), "typeIcons", new[] { "downloading", "completed", "cheer" }
                .Select(type => Label("Icon", info.transform, type).gameObject).ToArray());
        }
    }
}
