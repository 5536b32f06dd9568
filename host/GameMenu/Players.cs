// The players' part of the GameMenu scene: PlayerHandler with the players panel (a chip per player, an add-player
// button), its chip, notification and Joy-Con controller prefabs; the connection screen (the PC's code, the
// controller-app link, the controller modes, Continue) and the connection pop-up.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class GameMenuScene
    {
        static void Players()
        {
            var handler = Add<PlayerHandler>("Players", canvas);
            var panel = Share(Obj("PlayersPanel", handler.transform), "panelPlayers", "playersPanel");
            panel.SetActive(false);
            Set(handler, "notificationPanel", notifications.gameObject);
            Set(handler, "joyconControllerHolder", Obj("JoyconControllers", handler.transform));
            Set(handler, "joyconControllerPrefab", Prefab("JoyconController", typeof(JoyconController)));
            Set(handler, "notificationPlayerPrefab", Prefab("PlayerNotification", typeof(NotificationComponent)));
            var chip = Prefab("PlayerChip", typeof(WidgetPlayerComponent), typeof(GrowAndShrinkEnableDisable));
            var crown = Obj("Outline", chip.transform);
            Label("Crown", crown.transform, "leader");
            Set(chip.GetComponent<WidgetPlayerComponent>(), "outline", crown);
            Set(handler, "playerWidgetPrefab", chip);
            var addPlayer = Add<Button>("ButtonAddPlayer", panel.transform);
            Label("Text", addPlayer.transform, "+");
            addPlayer.onClick.AddListener(handler.NewDevPlayer);

            var screen = menus.Find("ConnectionInfo").gameObject;
            screen.AddComponent<AudioSource>();
            Label("Title", screen.transform, "Connect your controllers");
            ConnectionInfo(screen.GetComponent<ConnectionInfoMenu>(), screen.transform);
            ControllerModes(Add<ControllerMenu>("ControllerMenu", screen.transform));
            screen.transform.Find("ButtonContinue").gameObject.AddComponent<ButtonContinue>();

            var popup = popups.Find("ConnectionPanel").gameObject;
            popup.AddComponent<AudioSource>();
            popup.AddComponent<CanvasGroup>();
            var info = popup.GetComponent<ConnectionInfoPopup>();
            ConnectionInfo(info, popup.transform);
            var close = Add<Button>("ButtonClose", popup.transform);
            Label("Text", close.transform, "Close");
            Set(info, "buttonClose", close);
        }

        /// <summary>The code and link shared by the connection screen and pop-up (ipText, textLocalIp, buttonQr).</summary>
        static void ConnectionInfo(MonoBehaviour info, Transform parent)
        {
            Label("Caption", parent, "Enter this code in the JDEXE Controller app");
            Set(info, "ipText", Label("Code", parent));
            Set(info, "textLocalIp", Label("LocalIp", parent));
            var qr = Obj("ButtonControllerApp", parent, typeof(Button), typeof(ButtonControllerDevice)).GetComponent<Button>();
            Label("Text", qr.transform, "Get the controller app");
            Set(info, "buttonQr", qr);
        }

        /// <summary>ControllerMenu: a button per controller mode (its label first, as the menu fades it) with the
        /// panel it opens, and the pivots the modes slide between. Each mode shows itself in with ButtonSelectDevice
        /// (its label as the title, its panel's text as the description).</summary>
        static void ControllerModes(ControllerMenu menu)
        {
            var modes = new[] { ("Phone", "Open the JDEXE Controller app and enter the code"), ("Joycon", "Pair a Joy-Con to join"), ("Mouse", "Dance holding the mouse") };
            Set(menu, "pivots", Enumerable.Range(0, 5).Select(i => Obj("Pivot" + i, menu.transform)).ToArray());
            Set(menu, "controllerModes", modes.Select((m, i) =>
            {
                var button = Obj("Mode" + m.Item1, menu.transform, typeof(Button), typeof(ButtonSelectDevice)).GetComponent<Button>();
                Set(button.GetComponent<ButtonSelectDevice>(), "title", Label("Text", button.transform, m.Item1));
                button.onClick.AddListener(() => menu.SelectMode(i));
                return button.gameObject;
            }).ToArray());
            Set(menu, "controllerModesOpen", modes.Select((m, i) =>
            {
                var open = Obj("Mode" + m.Item1 + "Open", menu.transform);
                Set(((GameObject[])Get(menu, "controllerModes"))[i].GetComponent<ButtonSelectDevice>(), "description", Label("Text", open.transform, m.Item2));
                open.SetActive(false);
                return open;
            }).ToArray());
        }
    }
}
