/*
 * Scene-wide event hub: one component publishes itself through the static current field in Awake,
 * other scripts add handlers to its C# events, and any script raises an event by calling the
 * matching public method on current. Every raise method works the same way: if the event has at
 * least one subscriber it calls them synchronously, in the order they were added, with the
 * method's arguments passed on unchanged; with no subscribers it does nothing. The events cover
 * menus and the sidebar, previews, song and song-pack loading and downloads, beats, coach
 * selection, devices and Joy-Con input, gameplay scoring and movement, and customization rewards
 * and mojo.
 */
using DarkRift;
using Unity.VisualScripting;
using UnityEngine;

public class MenuEvents : MonoBehaviour
{
    /// <summary>
    /// Holds whichever instance ran Awake last, so a second MenuEvents in the scene replaces the
    /// first. It is null until some Awake has run, and Unity does not order Awake calls across
    /// objects by default, so a script that reads MenuEvents.current in its own Awake can find it
    /// null. Nothing here resets it when the component is destroyed.
    /// </summary>
    public static MenuEvents current;

    // Preview
    public event System.Action<bool, string, Vector2> onPreviewPlay;

    // Sidebar
    public event System.Action onSidebarHover;
    /// <summary>
    /// Every member declared with the event keyword can only be added to or removed from outside
    /// this class with += and -=. Only this class can invoke it, which is why each one has a public
    /// raise method below. A handler is removed only by passing the same delegate that was added.
    /// </summary>
    public event System.Action onSidebarUnhover;
    public event System.Action<string> onSidebarButtonClick;
    public event System.Action onNewCard;

    public event System.Action<string> onOpenOptionsMenu;
    public event System.Action<string> onSetSongToPlay;

    public event System.Action onContinue;
    public event System.Action<string> onEnableSidebar;
    public event System.Action<string> onShowPreview;
    public event System.Action<string> onOpenPopUp;

    public event System.Action onCheckUserInfo;
    public event System.Action onLoadUserData;

    public event System.Action onTryToConnect;

    public event System.Action onLowBeat;
    public event System.Action onHighBeat;
    public event System.Action<int> onSelectedCoach;
    public event System.Action<int> onBeat;

    public event System.Action<int> onMenuBeat;
    
    public event System.Action<string> onMenuOpen;
    public event System.Action onMenuLoad;
    public event System.Action<string, string> onGoMenu;

    public event System.Action<string> onSelectedCard;

    public event System.Action<string, string> onSelectCustomizationElement;

    public event System.Action onCardCreated;

    public event System.Action onPreviewReady;

    public event System.Action<string> onSelectSong;

    //Download
    public event System.Action<DownloadManager.SongDataDownload> onSongAddToQueue;
    public event System.Action onNextSongToDownload;
    public event System.Action<DownloadManager.SongDataDownload> onSongDownload;

    // Map
    public event System.Action<string> onLoadSong;
    public event System.Action onLoadNextSong;

    // Song Pack
    public event System.Action<string> onLoadSongPack;
    public event System.Action onLoadNextSongPack;
    public event System.Action<string> onPlayPreviewDownload;


    // Songs
    public event System.Action onReloadSongs;
    public event System.Action onLoadedSongs;

    // Song Packs
    public event System.Action onReloadSongPacks;
    public event System.Action onLoadedSongPacks;

    // Open Song Pack
    public event System.Action<string, bool> onOpenSongPack;

    // Go back menu
    public event System.Action onBackPressed;

    public event System.Action onMapPrepared;
    public event System.Action<string, string> onSendMenuToDevice;

    public event System.Action<string, string> onSelectedCoachInDevice;

    public event System.Action onPlaySong;

    public event System.Action<string> onSendMessage;
    public event System.Action<string> onGetStar;

    public event System.Action onPause;

    /// <summary>
    /// Argument order is position, player id, movement type, then duration, exactly as
    /// SendMovementData passes them.
    /// </summary>
    public event System.Action<Vector3, string, string, double> onSendMovementData;
    public event System.Action<double, double> onRequestMovementData;

    public event System.Action<string> onResetMovement;

    public event System.Action<int, string> onScorePoints;

    /// <summary>
    /// Raised by DoSelectCoachFromPlayer with three strings, not by DoSelectCoachFromDevice; that
    /// method raises onSelectedCoachInDevice with two.
    /// </summary>
    public event System.Action<string, string, string> onSelectedCoachFromDevice;

    public event System.Action onConnectJoycons;

    public event System.Action onCheckConnectedJoycons;

    public event System.Action<int, string> onJoyconButtonPressed;
    public event System.Action<double, bool, bool> onSelectedMovement;
    public event System.Action<double, double> onShowMovement;

    //CUSTOMIZACION
    public event System.Action<string, string> OnHoverRewardButton;
    public event System.Action<string> OnDeleteProfile;
    public event System.Action<string, string> OnChangeMenuSong;
    public event System.Action<string> OnShowMovePreview;
    public event System.Action<int> OnSelectMoveIndex;
    public event System.Action<int, string> OnSetMove;
    public event System.Action<string, string> OnDirectDownload;
    public event System.Action<string> OnStartDownload;
    public event System.Action<string> OnSongDownloaded;
    public event System.Action<int> OnEraseClip;
    public event System.Action<string> OnAddClip;
    public event System.Action OnPreviewPlaying;
    public event System.Action OnPreviewStopPlaying;
    public event System.Action<EnumIds.Activity> OnActivityStart;
    public event System.Action onShowMojo;
    public event System.Action<int, string, string> onUnlockReward;
    public event System.Action<int> onAddMojo;
    public event System.Action onShowNotEnoughMojo;
    public event System.Action<string, int> OnSectionButtonClick;
    public event System.Action<string> OnCoverHover;
    public event System.Action OnUpdateCursor;
    public event System.Action<bool> OnShowCursor;
    public event System.Action<string> OnShowVipMessage;
    public event System.Action OnUpdateProfilePicture;
    public event System.Action OnGameLoaded;
    public event System.Action OnClosePreview;
    public event System.Action OnCloseSeachMenu;
    public event System.Action OnStopGameplay;

    public event System.Action OnOpenSearch;

    /// <summary>
    /// The seven positional arguments follow the order of DoSetInfoPreviewDownload. Several are
    /// strings and two are bools, so swapping any of them in a caller or handler still compiles but
    /// delivers wrong values.
    /// </summary>
    public event System.Action<string, string, string, Sprite, bool, string, bool> onSetInfoPreviewDownload;

    private void Awake()
    {
        // Runs once per instance when Unity wakes the component; registering here lets subscribers
        // reach the hub from Start onward.
        current = this;
    }

    /// <summary>
    /// Raises OnHoverRewardButton, with name first and description second.
    /// </summary>
    public void ShowRewardInfo(string name, string description)
    {
        // The null test is how a C# event shows it has no subscribers; invoking a null event would
        // throw NullReferenceException, so with no listeners the call silently does nothing.
        if(OnHoverRewardButton != null)
        {
            OnHoverRewardButton(name, description);
        }
    }

    public void DeleteProfile(string profile)
    {
        if(OnDeleteProfile != null)
        {
            OnDeleteProfile(profile);
        }
    }

    /// <summary>
    /// Raises OnChangeMenuSong with rewardType first and songName second, so handlers must take
    /// them in that order.
    /// </summary>
    public void ChangeMenuSong(string rewardType,string songName)
    {
        if(OnChangeMenuSong != null)
        {
            OnChangeMenuSong(rewardType, songName);
        }
    }

    public void ShowMovePreview(string moveCode)
    {
        if(OnShowMovePreview != null)
        {
            OnShowMovePreview(moveCode);
        }
    }

    public void SelectMoveIndex(int moveIndex)
    {
        if (OnSelectMoveIndex != null)
        {
            OnSelectMoveIndex(moveIndex);
        }
    }

    public void SetMove(int moveIndex,string clipCode)
    {
        if (OnSetMove != null)
        {
            OnSetMove(moveIndex, clipCode);
        }
    }

    /// <summary>
    /// This step passes both the code name and the title; OnStartDownload and OnSongDownloaded,
    /// raised by the next two methods, carry only the code name.
    /// </summary>
    public void DoDirectDownload(string songCodeName, string songTitle)
    {
        if (OnDirectDownload != null)
        {
            OnDirectDownload(songCodeName, songTitle);
        }
    }

    public void DoSongStartDownload(string songCodeName)
    {
        if (OnStartDownload != null)
        {
            OnStartDownload(songCodeName);
        }
    }

    public void SongDownloaded(string songCodeName)
    {
        if (OnSongDownloaded != null)
        {
            OnSongDownloaded(songCodeName);
        }
    }

    public void EraseClip(int moveIndex)
    {
        if (OnEraseClip != null)
        {
            OnEraseClip(moveIndex);
        }
    }

    public void AddClip(string clipCode)
    {
	    // The null-conditional form behaves like the explicit null test used elsewhere: nothing
	    // happens when there are no subscribers.
	    OnAddClip?.Invoke(clipCode);
    }

    public void DoPreviewPlaying()
    {
        if(OnPreviewPlaying != null)
        {
            OnPreviewPlaying();
        }
    }

    public void DoPreviewStopPlaying()
    {
        if (OnPreviewStopPlaying != null)
        {
            OnPreviewStopPlaying();
        }
    }

    /// <summary>
    /// Raises OnActivityStart with the enum value unchanged; this method applies no filtering by
    /// activity.
    /// </summary>
    public void DoStartActivity(EnumIds.Activity activity)
    {
        if (OnActivityStart != null)
        {
            OnActivityStart(activity);
        }
    }
    
    public void SectionButtonClick(string sectionId, int buttonIndex)
    {
        if (OnSectionButtonClick != null)
        {
            OnSectionButtonClick(sectionId, buttonIndex);
        }
    }

    public void CoverHover(string songCodeName)
    {
        if (OnCoverHover != null)
        {
            OnCoverHover(songCodeName);
        }
    }

    public void DoUpdateCursor()
    {
        if (OnUpdateCursor != null)
        {
            OnUpdateCursor();
        }
    }

    public void DoShowCursor(bool show)
    {
        if (OnShowCursor != null)
        {
            OnShowCursor(show);
        }
    }
    
    public void DoShowVipMessage(string type)
    {
        if (OnShowVipMessage != null)
        {
            OnShowVipMessage(type);
        }
    }

    public void DoUpdateProfilePicture()
    {
        if (OnUpdateProfilePicture != null)
        {
            OnUpdateProfilePicture();
        }
    }

    /// <summary>
    /// Raises OnGameLoaded, despite the different method name.
    /// </summary>
    public void DoInGameLoaded()
    {
        if (OnGameLoaded != null)
        {
            OnGameLoaded();
        }
    }

    public void DoClosePreview()
    {
        if (OnClosePreview != null)
        {
            OnClosePreview();
        }
    }

    public void DoCloseSeachMenu()
    {
        if (OnCloseSeachMenu != null)
        {
            OnCloseSeachMenu();
        }
    }

    public void StopGameplay()
    {
        if(OnStopGameplay != null)
        {
            OnStopGameplay();
        }
    }

    public void DoShowMojo()
    {
        if (onShowMojo != null)
        {
            onShowMojo();
        }
    }

    /// <summary>
    /// Passes the price, type and code name straight to the handlers. This method checks no mojo
    /// balance; the not-enough case is raised separately through DoShowNotEnoughMojo.
    /// </summary>
    public void DoUnlockReward(int price, string type, string codeName)
    {
        if (onUnlockReward != null)
        {
            onUnlockReward(price, type, codeName);
        }
    }

    /// <summary>
    /// Forwards the isOnline flag as given, so handlers decide between the two cases.
    /// </summary>
    public void OpenSongPack(string songPackCodeName, bool isOnline)
    {
        if (onOpenSongPack != null)
        {
            onOpenSongPack(songPackCodeName, isOnline);
        }
    }

    /// <summary>
    /// The quantity is not checked here, so zero or negative values reach the handlers unchanged.
    /// </summary>
    public void DoAddMojo(int quantity)
    {
        if (onAddMojo != null)
        {
            onAddMojo(quantity);
        }
    }

    public void DoShowNotEnoughMojo()
    {
        if (onShowNotEnoughMojo != null)
        {
            onShowNotEnoughMojo();
        }
    }

    public void DoLoadUserData()
    {
        if (onLoadUserData != null)
        {
            onLoadUserData();
        }
    }

    public void DoCheckUserInfo()
    {
        if (onCheckUserInfo != null)
        {
            onCheckUserInfo();
        }
    }

    public void DoOpenPopUp(string id)
    {
        if (onOpenPopUp != null)
        {
            onOpenPopUp(id);
        }
    }

    /// <summary>
    /// Both values are doubles and are passed in the order time, duration.
    /// </summary>
    public void DoShowMovement(double time, double duration)
    {
        if (onShowMovement != null)
        {
            onShowMovement(time, duration);
        }
    }

    /// <summary>
    /// Passes time, active and isGoldMove in that order; the two bools are positional, so swapping
    /// them compiles silently.
    /// </summary>
    public void DoSelectMovement(double time, bool active, bool isGoldMove)
    {
        if (onSelectedMovement != null)
        {
            onSelectedMovement(time, active, isGoldMove);
        }
    }

    public void DoContinue()
    {
        if (onContinue != null)
        {
            onContinue();
        }
    }

    /// <summary>
    /// Raises onNewCard, which is a different event from onCardCreated raised by DoCreateCard.
    /// </summary>
    public void DoNewCard()
    {
        if (onNewCard != null)
        {
            onNewCard();
        }
    }

    public void DoLoadNextSongPack()
    {
        if (onLoadNextSongPack != null)
        {
            onLoadNextSongPack();
        }
    }

    public void DoLoadNextSong()
    {
        if (onLoadNextSong != null)
        {
            onLoadNextSong();
        }
    }

    public void DoShowPreview(string songCode)
    {
        if (onShowPreview != null)
        {
            onShowPreview(songCode);
        }
    }

    public void DoEnableSidebar(string type)
    {
        if (onEnableSidebar != null)
        {
            onEnableSidebar(type);
        }
    }

    public void DoOpenOptionsMenu(string menuId)
    {
        if (onOpenOptionsMenu != null)
        {
            onOpenOptionsMenu(menuId);
        }
    }

    public void DoSetSongToPlay(string songCodeName)
    {
        if (onSetSongToPlay != null)
        {
            onSetSongToPlay(songCodeName);
        }
    }

    public void SidebarButtonClick(string id)
    {
        if (onSidebarButtonClick != null)
        {
            onSidebarButtonClick(id);
        }
    }

    public void DoOpenSearch()
    {
	    OnOpenSearch?.Invoke();
    }

    public void SidebarHover()
    {
        if (onSidebarHover != null)
        {
            onSidebarHover();
        }
    }

    public void SidebarUnhover()
    {
        if (onSidebarUnhover != null)
        {
            onSidebarUnhover();
        }
    }

    /// <summary>
    /// Raises onPreviewPlay; the separately named DoPlayPreview raises onPreviewReady instead.
    /// </summary>
    public void PreviewPlay(bool isSeachPreview, string songCodeName, Vector2 videoPosition)
    {
        if (onPreviewPlay != null)
        {
            // The log sits inside the subscriber check, so it is written only when someone is
            // listening, and before any handler runs.
            Debug.Log("PLAYER SET POSITION: " + videoPosition);
            onPreviewPlay(isSeachPreview, songCodeName, videoPosition);
        }
    }

    public void JoyconButtonPressed(int joyconNumber, string pressedButton)
    {
        if (onJoyconButtonPressed != null)
        {
            onJoyconButtonPressed(joyconNumber, pressedButton);
        }
    }

    public void CheckConnectedJoycons()
    {
        if (onCheckConnectedJoycons != null)
        {
            onCheckConnectedJoycons();
        }
    }

    public void ConnectJoycons()
    {
        if (onConnectJoycons != null)
        {
            onConnectJoycons();
        }
    }

    public void TryToConnect()
    {
        if (onTryToConnect != null)
        {
            onTryToConnect();
        }
    }

    /// <summary>
    /// Forwards score and player id untouched; any totals are up to the handlers.
    /// </summary>
    public void DoScorePoints(int score, string playerId)
    {
        if (onScorePoints != null)
        {
            onScorePoints(score, playerId);
        }
    }
    /// <summary>
    /// Takes only the player id, so handlers receive no other detail about the reset.
    /// </summary>
    public void SendResetMovement(string playerId)
    {
        if (onResetMovement != null)
        {
            onResetMovement(playerId);
        }
    }

    public void SendMovementData(Vector3 movementData, string playerId, string movementType, double movementDuration)
    {
        if (onSendMovementData != null)
        {
            onSendMovementData(movementData, playerId, movementType, movementDuration);
        }
    }

    /// <summary>
    /// Takes the movement time first and its duration second, both doubles.
    /// </summary>
    public void RequestMovementData(double movementTime, double movementDuration)
    {
        if (onRequestMovementData != null)
        {
            onRequestMovementData(movementTime, movementDuration);
        }
    }

    public void DoPauseGameplay()
    {
        if (onPause != null)
        {
            onPause();
        }
    }

    public void DoGetStar(string playerId)
    {
        if(onGetStar != null)
        {
            onGetStar(playerId);
        }
    }

    public void DoSendMessage(string message)
    {
        if (onSendMessage != null)
        {
            onSendMessage(message);
        }
    }

    public void DoPlaySong()
    {
        if (onPlaySong != null)
        {
            onPlaySong();
        }
    }

    /// <summary>
    /// Raises onSelectedCoachInDevice, with the coach id still a string; DoSelectCoach raises a
    /// separate event with an int id.
    /// </summary>
    public void DoSelectCoachFromDevice(string coachIdString,string playerId)
    {
        if (onSelectedCoachInDevice != null)
        {
            onSelectedCoachInDevice(coachIdString, playerId);
        }
    }

    public void SendMenuToDevice(string menuName, string aditionalData)
    {
        if (onSendMenuToDevice != null)
        {
            onSendMenuToDevice(menuName, aditionalData);
        }
    }

    /// <summary>
    /// LoadedSongs and LoadedSongPacks raise the completion events; ReloadSongs and ReloadSongPacks
    /// raise the separate reload events.
    /// </summary>
    public void LoadedSongs()
    {
        if (onLoadedSongs != null)
        {
            onLoadedSongs();
        }
    }

    public void LoadedSongPacks()
    {
        if(onLoadedSongPacks != null)
        {
            onLoadedSongPacks();
        }
    }

    public void ReloadSongs()
    {
	    onReloadSongs?.Invoke();
    }

    public void ReloadSongPacks()
    {
        if (onReloadSongPacks != null)
        {
            onReloadSongPacks();
        }
    }

    public void PlayPreviewDownload(string songCodeName)
    {
        if (onPlayPreviewDownload != null)
        {
            onPlayPreviewDownload(songCodeName);
        }
    }

    /// <summary>
    /// Forwards all seven values in declaration order to onSetInfoPreviewDownload.
    /// </summary>
    public void DoSetInfoPreviewDownload(string songCodeName, string songName, string songArtist, Sprite coverImage, bool isVipSong, string songType, bool isInstalled)
    {
        if (onSetInfoPreviewDownload != null)
        {
            onSetInfoPreviewDownload(songCodeName, songName, songArtist, coverImage, isVipSong, songType, isInstalled);
        }
    }

    /// <summary>
    /// The download steps use three separate events: adding song data to the queue, asking for the
    /// next queued song, and starting a download of given song data. Each raise method forwards its
    /// argument unchanged.
    /// </summary>
    public void DoSongAddToQueue(DownloadManager.SongDataDownload songData)
    {
        if (onSongAddToQueue != null)
        {
            onSongAddToQueue(songData);
        }
    }

    /// <summary>
    /// Takes no argument; handlers must already know which song comes next.
    /// </summary>
    public void DoNextSongToDownload()
    {
        onNextSongToDownload?.Invoke();
    }

    public void DoLoadSong(string songCode)
    {
        if (onLoadSong != null)
        {
            onLoadSong(songCode);
        }
    }

    public void DoSongDownload(DownloadManager.SongDataDownload songData)
    {
        if (onSongDownload != null)
        {
            onSongDownload(songData);
        }
    }

    public void DoSelectSong(string songCodeName)
    {
        if (onSelectSong != null)
        {
            onSelectSong(songCodeName);
        }
    }

    public void DoMapPrepared()
    {
        if (onMapPrepared != null)
        {
            onMapPrepared();
        }
    }

    /// <summary>
    /// Raises onBackPressed.
    /// </summary>
    public void GoBack()
    {
        if (onBackPressed != null)
        {
            onBackPressed();
        }
    }

    /// <summary>
    /// Raises onPreviewReady, not onPreviewPlay.
    /// </summary>
    public void DoPlayPreview()
    {
        if (onPreviewReady != null)
        {
            onPreviewReady();
        }
    }

    /// <summary>
    /// Raises onCardCreated, a separate event from onNewCard raised by DoNewCard.
    /// </summary>
    public void DoCreateCard()
    {
        if (onCardCreated != null)
        {
            onCardCreated();
        }
    }

    public void DoSelectCustomizationElement(string rewardType, string rewardCode)
    {
        if (onSelectCustomizationElement != null)
        {
            onSelectCustomizationElement(rewardType, rewardCode);
        }
    }

    public void DoSelectCard(string id)
    {
        if (onSelectedCard != null)
        {
            onSelectedCard(id);
        }
    }

    /// <summary>
    /// Forwards the action name first and the menu id second to onGoMenu.
    /// </summary>
    public void DoGoMenu(string actionName, string actionMenuId)
    {
        if (onGoMenu != null)
        {
            onGoMenu(actionName, actionMenuId);
        }
    }

    /// <summary>
    /// Raises onMenuLoad, not onMenuOpen, which DoOpenMenu raises with a menu name.
    /// </summary>
    public void DoEndLoadTransition()
    {
        if (onMenuLoad != null)
        {
            onMenuLoad();
        }
    }

    public void DoOpenMenu(string menuName)
    {
        if (onMenuOpen != null)
        {
            onMenuOpen(menuName);
        }
    }

    /// <summary>
    /// For example, with handlers A and then B subscribed, DoBeat(4) calls A(4) and then B(4); if A
    /// throws, B is skipped and the exception reaches the caller of DoBeat. DoMenuBeat raises a
    /// separate event with its own id.
    /// </summary>
    public void DoBeat(int id)
    {
        if (onBeat != null)
        {
            onBeat(id);
        }
    }
    
    public void DoMenuBeat(int id)
    {
        if (onMenuBeat != null)
        {
            onMenuBeat(id);
        }
    }

    /// <summary>
    /// DoLowBeat and DoHighBeat carry no id, unlike DoBeat and DoMenuBeat.
    /// </summary>
    public void DoLowBeat()
    {
        if (onLowBeat != null)
        {
            onLowBeat();
        }
    }

    public void DoHighBeat()
    {
        if (onHighBeat != null)
        {
            onHighBeat();
        }
    }

    public void DoSelectCoach(int id)
    {
        if (onSelectedCoach != null)
        {
            onSelectedCoach(id);
        }
    }

    /// <summary>
    /// Raises onSelectedCoachFromDevice with id, player id and controller type in that order.
    /// </summary>
    public void DoSelectCoachFromPlayer(string id, string playerId, string controllerType)
    {
        if (onSelectedCoachFromDevice != null)
        {
            onSelectedCoachFromDevice(id, playerId, controllerType);
        }
    }

}
