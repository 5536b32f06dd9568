// The accounts part of the GameMenu scene: the login and register pop-ups, the user pop-up (MenuUserWelcome), the
// top bar's profile button, the account message window, UserDataHandler's references and the star-player panels
// (home star players, the song page's top scorer, the top-player rows). The filler completes their plain parts.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneBuilder;

namespace Host
{
    public static partial class GameMenuScene
    {
        static void Accounts()
        {
            var login = Object.FindObjectOfType<MenuUserLogin>(true);
            var register = Overlay<MenuUserRegister>("RegisterWindow", popups, "registerWindow");
            Set(login, "menuRegister", register);
            Set(register.GetComponent<MenuUserRegister>(), "menuLogin", login.gameObject);

            var welcome = Object.FindObjectOfType<MenuUserWelcome>(true);
            welcome.gameObject.AddComponent<AudioSource>();
            foreach (var tag in new[] { "tagVip", "tagHelper", "tagCrew" }) Set(welcome, tag, Blank(tag));
            Share(Shared["dialogWindowsWait"], "dialogWindowsUpload");
            Share(Blank("profile_default"), "profileDefault");


            Share(Prefab("StarPlayer", typeof(PanelStarPlayer)), "starPlayerPrefab");
            var top = Prefab("TopPlayer", typeof(MenuTopPlayer)).GetComponent<MenuTopPlayer>();
            Set(top, "squareTop", Blank("square_top"));
            Set(top, "squareSelf", Blank("square_self"));
            Share(top.gameObject, "topPlayerPrefab");
            var songInfo = Object.FindObjectOfType<MenuSongInfo>(true);
            if (songInfo != null) Share(Obj("PanelPlayerOfTheWeek", songInfo.transform, typeof(PanelDancerOfTheWeek)), "panelPlayerOfTheWeek");
        }
    }
}
