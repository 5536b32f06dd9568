// The downloads area of the GameMenu scene: the online store (MenuSongDownloaderController with its list, filters
// and preview panel, the ButtonSongDownloader prefab), the DownloadingWindow's internals, and the song packs
// (MenuSongPacks with the installed and online pack tiles, MenuSongPackPopup with its six ButtonSongStatic tiles).
using System;
using System.Linq;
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
        /// Fills the downloader panel and the downloading window kept in Shared, then calls
        /// SongPacks. Both objects must already be in Shared and carry MenuSongDownloaderController
        /// and DownloadingWindow respectively.
        /// </summary>
        static void Downloads()
        {
            // The store: search, order, filters, the downloadable songs and the selected song's preview.
            var panel = (GameObject)Shared["menuDownloader"];
            var store = panel.GetComponent<MenuSongDownloaderController>();
            var t = panel.transform;
            // The panel gets its own AudioSource next to the controller.
            panel.AddComponent<AudioSource>();
            var input = Add<TMP_InputField>("SearchInput", t);
            // A TMP_InputField shows typed text through textComponent, so a label is made and used
            // as that component.
            input.textComponent = Label("Text", input.transform);
            Set(store, "inputText", input);
            var order = Add<TMP_Dropdown>("DropdownOrder", t);
            // Four sort options in index order: 0 Newest first, 1 Oldest first, 2 A to Z, 3 Z to
            // A.
            order.options = new[] { "Newest first", "Oldest first", "A to Z", "Z to A" }.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
            // captionText is the label that shows the currently chosen option.
            order.captionText = Label("Caption", order.transform);
            Set(store, "dropdownOrder", order);
            Set(store, "buttonFilters", TextButton("ButtonFilters", t, "Filters"));
            var filtersMenu = Obj("MenuFilters", t, typeof(MenuDownloadFilters));
            var filters = filtersMenu.GetComponent<MenuDownloadFilters>();
            // The filter ids and the toggles built from them share one order, so toggle i belongs
            // to filterIds[i].
            var ids = new[] { "vip", "season", "installed", "not installed" };
            Set(filters, "songDownloader", store);
            Set(filters, "filterIds", ids);
            // Spaces become hyphens in each toggle's name, so "not installed" gives
            // Filter-not-installed. This keeps every name a single word that a host command, whose
            // line is split at spaces, can pass to Find.
            Set(filters, "toggleFilters", ids.Select(id => { var f = Add<Toggle>("Filter-" + id.Replace(' ', '-'), filtersMenu.transform); Label("Text", f.transform, id); return f; }).ToArray());
            Set(filters, "buttonApply", TextButton("ButtonApply", filtersMenu.transform, "Apply"));
            Set(store, "menuFilters", filtersMenu);
            Set(store, "loadingAnimation", Label("Loading", t, "Loading songs...").gameObject);
            Set(store, "noConnectionObject", Label("NoConnection", t, "No connection to the server").gameObject);
            var list = Obj("SongList", t);
            Set(store, "songListDownloable", list);
            Set(store, "songsHolder", Obj("Songs", list.transform).transform);

            // The preview panel starts hidden.
            var preview = Obj("Preview", t).transform;
            preview.gameObject.SetActive(false);
            Set(store, "previewPanel", preview.gameObject);
            Set(store, "imageCoverPreview", Add<Image>("Cover", preview));
            Set(store, "textSongName", Label("Title", preview));
            Set(store, "textSongArtist", Label("Artist", preview));
            Set(store, "vipTag", Label("VipTag", preview, "VIP").gameObject);
            Set(store, "buttonDownload", TextButton("ButtonDownload", preview, "Download"));
            Set(store, "buttonRedownload", TextButton("ButtonRedownload", preview, "Redownload"));
            Set(store, "buttonDelete", TextButton("ButtonDelete", preview, "Delete"));
            Set(store, "loadingObject", Label("LoadingPreview", preview, "Loading preview...").gameObject);
            var video = Obj("VideoPreview", preview, typeof(VideoPlayer), typeof(CanvasGroup)).GetComponent<VideoPlayer>();
            // The preview video renders into a 640 by 360 texture with a depth buffer of 0 bits.
            video.targetTexture = new RenderTexture(640, 360, 0);
            Set(store, "videoPreview", video);
            Set(store, "musicPreview", Add<AudioSource>("MusicPreview", preview));
            var showPreview = Add<Toggle>("ToggleShowPreview", t);
            Label("Text", showPreview.transform, "Show video preview");
            Set(store, "toggleShowPreview", showPreview);

            // The tile template used for each downloadable song.
            var tile = Prefab("ButtonSongDownloader", typeof(Button), typeof(AudioSource), typeof(ButtonSongDownloader));
            var button = tile.GetComponent<ButtonSongDownloader>();
            Set(button, "coverImage", Add<Image>("Cover", tile.transform));
            Set(button, "loadingImage", Add<Image>("Loading", tile.transform));
            Set(button, "textSongName", Label("Title", tile.transform));
            Set(button, "textArtist", Label("Artist", tile.transform));
            // Each tag label is named after its field with the first letter raised (tagSeason
            // gives TagSeason) and starts hidden through Hidden.
            foreach (var (field, label) in new[] { ("tagNewVersion", "New version"), ("tagSeason", "Season"), ("tagInstalled", "Installed"), ("tagMod", "Mod"), ("tagEarlyAccess", "VIP"), ("buttonCheck", "Queued") })
                Hidden(button, field, Label(char.ToUpper(field[0]) + field.Substring(1), tile.transform, label).gameObject);
            Set(button, "buttonDownload", TextButton("ButtonDownload", tile.transform, "Download").gameObject);
            // The finished tile becomes the store's template.
            Set(store, "songCoverDownloadPrefab", tile);

            // The downloading window: the song, its cover, the progress bar and text.
            var window = ((GameObject)Shared["downloadSongsWindow"]).GetComponent<DownloadingWindow>();
            // The window object must already carry DownloadingWindow; its labels, cover and
            // progress bar are added as its children.
            Set(window, "textSongName", Label("TextSongName", window.transform));
            Set(window, "textDownloadProgress", Label("TextProgress", window.transform));
            Set(window, "imageCover", Add<Image>("Cover", window.transform));
            // The progress bar is a plain Image here.
            Set(window, "barFill", Add<Image>("ProgressBar", window.transform));
            Set(window, "downloadIconAnimation", Label("DownloadIcon", window.transform, "downloading").gameObject);

            // The packs are built last, after the store and the window.
            SongPacks();
        }

        /// <summary>
        /// Installed packs go to the songs reader's BundleSongPacksReader under InstalledPacks, and
        /// online packs go to MenuSongPacks under OnlinePacks. Both kinds use tiles made by
        /// PackTile, and the pop-up is built after them.
        /// </summary>
        static void SongPacks()
        {
            var panel = (GameObject)Shared["menuSongPacks"];
            var packs = panel.GetComponent<MenuSongPacks>();
            var installed = Obj("InstalledPacks", panel.transform);
            var reader = songsReader.GetComponent<BundleSongPacksReader>();
            Set(reader, "songPackCoverPrefab", PackTile<ButtonSongPackInfoSetter>("SongPackTile"));
            Set(reader, "songPacksHolder", installed);
            Set(reader, "songpackListObject", panel);
            Set(packs, "onlineSongPackCoverPrefab", PackTile<ButtonSongPackOnline>("OnlineSongPackTile"));
            Set(packs, "onlineSongPacksHolder", Obj("OnlinePacks", panel.transform));

            var popupObject = Obj("SongPackPopup", panel.transform, typeof(CanvasGroup), typeof(MenuSongPackPopup));
            // The pop-up starts hidden.
            popupObject.SetActive(false);
            var popup = popupObject.GetComponent<MenuSongPackPopup>();
            var p = popupObject.transform;
            Set(popup, "windowImage", Add<Image>("Window", p));
            var cover = Add<Image>("Cover", p);
            // The cover's CanvasGroup has alpha 0, so the cover stays invisible until something
            // raises it.
            cover.gameObject.AddComponent<CanvasGroup>().alpha = 0;
            Set(popup, "coverImage", cover);
            Set(popup, "textSongPackName", Label("Name", p));
            Set(popup, "textSongPackDescription", Label("Description", p));
            Set(popup, "textMadeBy", Label("MadeBy", p));
            Set(popup, "textPagesCount", Label("Pages", p));
            Set(popup, "buttonPrevious", TextButton("ButtonPrevious", p, "<"));
            Set(popup, "buttonNext", TextButton("ButtonNext", p, ">"));
            Set(popup, "buttonClose", TextButton("ButtonClose", p, "Close"));
            var songs = Obj("Songs", p).transform;
            Set(popup, "songsHolder", songs);
            // Six inactive song tiles are placed in the pop-up's holder ahead of time.
            for (int i = 0; i < 6; i++) StaticSong(songs).SetActive(false);
            // The template is made under Prefabs and, unlike the six tiles above, stays active.
            Set(popup, "songCoverPrefab", StaticSong(Prefabs));
            // Get reads back the template set on the line before, so the online field holds that
            // very same object.
            Set(popup, "onlineSongCoverPrefab", Get(popup, "songCoverPrefab"));
            Set(packs, "songPackPopup", popupObject);
        }

        /// <summary>A pack tile (installed or online): cover, song count, and the name, description and author shown on hover.</summary>
        static GameObject PackTile<T>(string name) where T : Component
        {
            // Both tile types receive the same field names below, so T must have every one of
            // them.
            var tile = Prefab(name, typeof(Button), typeof(T));
            var c = tile.GetComponent<T>();
            var t = tile.transform;
            var cover = Add<Image>("Cover", t);
            // As in the pop-up, the cover starts fully transparent.
            cover.gameObject.AddComponent<CanvasGroup>().alpha = 0;
            Set(c, "coverImage", cover);
            Set(c, "imageHolder", Add<Image>("Holder", t));
            Set(c, "lightColor", Add<Image>("Light", t));
            Set(c, "songPackText", Label("SongCount", t));
            // Name, description and author share one Info group, and its CanvasGroup is what gets
            // handed over.
            var info = Obj("Info", t, typeof(CanvasGroup), typeof(Image));
            Set(c, "canvasInfo", info.GetComponent<CanvasGroup>());
            Set(c, "textSongPackName", Label("Name", info.transform));
            Set(c, "textSongPackDescription", Label("Description", info.transform));
            Set(c, "textMadeBy", Label("MadeBy", info.transform));
            // The tile's showTimeDelay is 0.05.
            Set(c, "showTimeDelay", 0.05f);
            return tile;
        }

        /// <summary>A song tile of the pack pop-up: cover, title, difficulty, stars, download and queued marks, tags.</summary>
        static GameObject StaticSong(Transform parent)
        {
            // Made under the given parent; SongPacks calls this six times for the pop-up's holder
            // and once for Prefabs.
            var tile = Obj("SongTile", parent, typeof(Button), typeof(ButtonSongStatic));
            var song = tile.GetComponent<ButtonSongStatic>();
            var t = tile.transform;
            var cover = Add<Image>("Cover", t);
            // This cover's CanvasGroup keeps its default alpha of 1.
            cover.gameObject.AddComponent<CanvasGroup>();
            Set(song, "coverImage", cover);
            Set(song, "songTitle", Label("Title", t));
            // The bar image is the child of a Difficulty object and gets a blank sprite.
            var difficulty = Add<Image>("Bar", Obj("Difficulty", t).transform);
            difficulty.sprite = Blank("difficulty");
            Set(song, "difficultyBar", difficulty);
            Set(song, "imageStars", Add<Image>("Stars", t));
            // hoverOutline is handed over as a RectTransform.
            Set(song, "hoverOutline", (RectTransform)Obj("HoverOutline", t).transform);
            // Each label is named after its field with the first letter raised (buttonCheck gives
            // ButtonCheck), and each starts hidden.
            foreach (var (field, label) in new[] { ("buttonDownload", "Download"), ("buttonCheck", "Queued"), ("tagSeason", "Season"), ("tagEarlyAccess", "VIP") })
                Hidden(song, field, Label(char.ToUpper(field[0]) + field.Substring(1), t, label).gameObject);
            return tile;
        }

        /// <summary>
        /// Deactivates the object before handing it to the field, so every tag and mark built
        /// through this method starts hidden.
        /// </summary>
        static void Hidden(Component owner, string field, GameObject go)
        {
            go.SetActive(false);
            Set(owner, field, go);
        }
    }
}
