/*
 * Tracks who is in the session and shows it in the lobby. ConnectJoycons grows
 * StateDataController.joyconConnectedPlayers to the controller count, then calls
 * CheckConnectedJoycons. That method binds each empty slot to an unconnected saved profile, or to
 * a newly created one, raises NetworkEvents.PlayerJoin and spawns a JoyconController for that
 * index. Callback_OnJoinSuccessful handles onPlayerJoin: it shows a notification, makes the first
 * player leader and switches the selected profile to them, adds a widget, and adds a player card
 * mid-song. Callback_OnLogout removes the widget and the connected entry, and SaveData writes a
 * freshly created profile once through cardCreated.
 */
using DarkRift;
using DarkRift.Server.Unity;
using DG.Tweening;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;




public class PlayerHandler : MonoBehaviour, IDataPersistance
{
    [SerializeField]
    private GameObject playerWidgetPrefab;

    [SerializeField]
    private GameObject playersPanel;

    [SerializeField]
    private GameObject notificationPlayerPrefab;

    [SerializeField]
    private GameObject notificationPanel;

    /// <summary>
    /// Static, so this map outlives the component and is shared by every instance; entries leave it
    /// only on logout.
    /// </summary>
    public static Dictionary<string, GameObject> playerIdToWidget = new Dictionary<string, GameObject>();

    private int devPlayersCount = 0;
    [SerializeField]
    private int playersCount;

    [SerializeField]
    private GameObject joyconControllerHolder;

    [SerializeField]
    private GameObject joyconControllerPrefab;

    /// <summary>
    /// Hand-off from CheckConnectedJoycons to SaveData: the card of a just-created profile, its
    /// name, and cardCreated telling SaveData to copy them once.
    /// </summary>
    private PlayerCard cardReference;

    private string playerCardName;

    private bool cardCreated = false;

    private void Awake()
    {
        // Removed in OnDestroy with a new delegate of the same target and method, which delegate
        // removal matches by equality.
        GlobalCallbacks.Callback_OnLogout += new GlobalCallbacks.OnLogout(this.Callback_OnLogout);
       
    }


    // Start is called before the first frame update
    void Start()
    {
        StateDataController.isPlayingSong = false;
        NetworkEvents.current.onPlayerJoin += Callback_OnJoinSuccessful;
        GlobalCallbacks.Callback_OnJoyconConnected += new GlobalCallbacks.OnJoyconConnected(ConnectedJoycon);
        MenuEvents.current.onCheckConnectedJoycons += CheckConnectedJoycons;
        MenuEvents.current.onConnectJoycons += ConnectJoycons;
        MenuEvents.current.onTryToConnect += ConnectJoycons;
       
    }


    private void OnDestroy()
    {
        GlobalCallbacks.Callback_OnJoyconConnected -= new GlobalCallbacks.OnJoyconConnected(this.ConnectedJoycon);
        NetworkEvents.current.onPlayerJoin -= Callback_OnJoinSuccessful;
        GlobalCallbacks.Callback_OnLogout -= new GlobalCallbacks.OnLogout(this.Callback_OnLogout);
        MenuEvents.current.onCheckConnectedJoycons -= CheckConnectedJoycons;
        MenuEvents.current.onConnectJoycons -= ConnectJoycons;
        MenuEvents.current.onTryToConnect -= ConnectJoycons;
    }


    private void ConnectedJoycon(ushort joyconId)
    {
        Debug.Log("Connected a joycon with ID: " + joyconId);
    }


    //Gives every newly paired Joy-Con a slot, then maps the free slots to players
    private void ConnectJoycons()
    {
        // Slots already present; only indices from here on are new.
        int connectedCount = StateDataController.joyconConnectedPlayers != null ? StateDataController.joyconConnectedPlayers.Length : 0;
        // Array.Resize keeps existing entries, creates the array when it is null, and trims it
        // when there are fewer controllers. New slots start null, which CheckConnectedJoycons
        // treats as unassigned; for example, 2 slots and 3 controllers add one null slot at index
        // 2.
        System.Array.Resize(ref StateDataController.joyconConnectedPlayers, JoyconManager.Instance.j.Count);
        for (int i = connectedCount; i < StateDataController.joyconConnectedPlayers.Length; i++)
        {
            // Announces each new index through GlobalCallbacks; ConnectedJoycon here only logs it.
            GlobalCallbacks.Callback_OnJoyconConnected?.Invoke((ushort)i);
        }
        CheckConnectedJoycons();
    }


    private void CheckConnectedJoycons()
    {
        
        Debug.Log("Looking for conected players with joycon");
        // Declared outside the slot loop, so each slot resumes the profile scan where the previous
        // slot stopped.
        int profileCount = 0;
        if (StateDataController.joyconConnectedPlayers != null)
        {
            
            for (int i = 0; i < StateDataController.joyconConnectedPlayers.Length; i++)
            {
                // Slots already bound to a profile are skipped, and nothing is bound once 16
                // players are connected.
                if (StateDataController.connectedPlayers.Count < 16 && StateDataController.joyconConnectedPlayers[i] == null)
                {
                    bool playerFound = false;

                    // The loop ends only when the slot is bound, either to a profile not in
                    // connectedPlayers or to a new one once the scan runs out. For example, with
                    // profiles A and B, A connected and two empty slots, slot 0 gets B and slot 1
                    // gets a new profile.
                    while (!playerFound)
                    {
                        if (profileCount < DataPersistanceManager.instance.GetAllProfilesGameData().Count)
                        {
                            string profileKey = DataPersistanceManager.instance.GetAllProfilesGameData().ElementAt(profileCount).Key;
                            if (!StateDataController.connectedPlayers.Contains(profileKey))
                            {
                                NetworkEvents.current.PlayerJoin(profileKey);
                                StateDataController.joyconConnectedPlayers[i] = profileKey;
                                playerFound = true;

                            }
                            profileCount++;
                        }
                        else
                        {
                            //If the count goes above the amount of profiles then create a new profile and assign it to the joycon
                            string newPlayerName = "newPlayer_" + UnityEngine.Random.Range(0, 1000);
                            PlayerCard newPlayer = new PlayerCard();
                            newPlayer.username = newPlayerName;
                            newPlayer.avatarName = "manedwulf";
                            newPlayer.colorName = "golden";
                            newPlayer.feedbackStyleName = "legacy";
                            newPlayer.playerAlias = "A new player";

                            //Lets the SaveData method know it should save this player the next time it saves
                            cardCreated = true;
                            cardReference = newPlayer;
                            playerCardName = newPlayerName;

                            //Get the postion of the new player profile

                            DataPersistanceManager.instance.NewGame();
                            DataPersistanceManager.instance.SaveGame();

                            // The slot and PlayerJoin use the selected profile id that the
                            // persistence manager reports after NewGame and SaveGame, not
                            // newPlayerName.
                            string newId = DataPersistanceManager.instance.GetSelectedProfileId();

                            StateDataController.joyconConnectedPlayers[i] = newId;

                            NetworkEvents.current.PlayerJoin(newId);

                            playerFound = true;

                            
                        }
                    }
                    
                    // One JoyconController per newly bound slot, given its index so its menu
                    // events carry it.
                    GameObject jcController = Instantiate(joyconControllerPrefab, joyconControllerHolder.transform);
                    jcController.GetComponent<JoyconController>().SetJoyconNumber(i);
                }
            }
        }
    }

    public void LoadData(GameData data)
    {
        
    }

    public void SaveData(ref GameData data)
    {
        

        //Saves the newly created player profile when the flag is set
        if (cardCreated)
        {
            Debug.Log("SAVING: " + playerCardName);
            data.playerName = cardReference.username;
            data.avatarName = cardReference.avatarName;
            data.color = cardReference.colorName;
            data.alias = cardReference.playerAlias;   
            data.feedbackStyle = cardReference.feedbackStyleName;
            // Clearing the flag keeps later saves from writing this card again.
            cardCreated = false;
        }
      
       
    }

    public void NewDevPlayer()
    {
        // Only opens the "connection-panel" popup through MenuEvents; no player is created here.
        MenuEvents.current.DoOpenPopUp("connection-panel");
    }


    private void Callback_OnJoinSuccessful(string playerId)
    {
        Debug.Log("NEW PLAYER: " + playerId);

    
        

        NotificationComponent notification = Instantiate(notificationPlayerPrefab, notificationPanel.transform).GetComponent<NotificationComponent>();
        GameData playerData;
        // The notification and the widget take their name, avatar and color from this
        // saved-profile lookup.
        DataPersistanceManager.instance.GetAllProfilesGameData().TryGetValue(playerId, out playerData);

        notification.SetNotificationText(playerData.playerName + " has joined the game");

        notification.SetNotificationImage(playerData.avatarName, playerData.color);
        notification.SetNotificationType(0);


        //If the player is the first on the connected players list it is considered the leader and will be changed to their own profile
        bool isLeader = false;
        // The leader is whoever joins while connectedPlayers is empty. The id is added to that
        // list only further down, so this check must come before the Add.
        if (StateDataController.connectedPlayers.Count == 0)
        {
            StateDataController.leaderPlayer = playerId;
            isLeader = true;
            if (DataPersistanceManager.instance.GetAllProfilesGameData().ContainsKey(playerId))
            {   
                DataPersistanceManager.instance.ChangeSelectedProfileId(playerId);
                DataPersistanceManager.instance.SaveGame();
                // Read after the profile switch and save, then stored in PlayerPrefs under
                // "lastMenuSong".
                PlayerPrefs.SetString("lastMenuSong", DataPersistanceManager.instance.GetCurrentGameData().menuSong);
                Debug.Log("Changing player to: " + playerData.playerName);
                GlobalCallbacks.SetOnProfileChange(playerId);
            }
        }
       

        // With 16 players already connected, no widget is made and the id is not added to
        // connectedPlayers.
        if (StateDataController.connectedPlayers.Count < 16)
        {
            var widget = Instantiate(playerWidgetPrefab, playersPanel.transform);
            
            widget.GetComponent<WidgetPlayerComponent>().SetWidgetInfo(playerData.playerName, playerData.avatarName, playerData.color, isLeader);

            // On a repeated join for the same id a new widget is still created, but the map keeps
            // the first one.
            if (!playerIdToWidget.ContainsKey(playerId))
            {
                playerIdToWidget.Add(playerId, widget);
            }

            //Scuffed way to update the layout so that the new widget can appear
            //Gets swapped off in a sequence function
            Sequence widgetSequence = DOTween.Sequence();
            widgetSequence.AppendCallback(delegate() { playersPanel.SetActive(false); });
            widgetSequence.AppendInterval(0.01f);
            widgetSequence.AppendCallback(delegate () { playersPanel.SetActive(true); });
            StateDataController.connectedPlayers.Add(playerId);
            LayoutRebuilder.ForceRebuildLayoutImmediate(playersPanel.GetComponent<RectTransform>());
        }

        if (StateDataController.isPlayingSong)
        {
            // A player joining mid-song gets default card data (coach 0, controller "mobile") and
            // a card from GameController, once per id. The "dancing" menu is sent in every case.
            if (!StateDataController.selectedCoachByPlayerId.ContainsKey(playerId))
            {
                PlayerCardData newPlayerCardData = new PlayerCardData();
                newPlayerCardData.coachId = 0;
                newPlayerCardData.controllerType = "mobile";
                StateDataController.selectedCoachByPlayerId.Add(playerId, newPlayerCardData);
                StateDataController.gameController.GetComponent<GameController>().CreatePlayerCard(playerId);
            }

            MenuEvents.current.SendMenuToDevice("dancing", "");
        }


    }

    private void Callback_OnLogout(MultiplayerGameModels.UserLogout message)
    {

        Debug.Log("PLAYER LEFT: " + message.id);

       


        if (StateDataController.connectedPlayers.Contains(message.id))
        {
            StateDataController.connectedPlayers.Remove(message.id);
        }


        // The same off/on panel toggle as on join, used to refresh the layout after a player
        // leaves.
        Sequence widgetSequence = DOTween.Sequence();
        widgetSequence.AppendCallback(delegate () { playersPanel.SetActive(false); });
        widgetSequence.AppendInterval(0.01f);
        widgetSequence.AppendCallback(delegate () { playersPanel.SetActive(true); });
        GameData playerData;
        // Looked up before the widget is destroyed; only the leave notification uses it.
        DataPersistanceManager.instance.GetAllProfilesGameData().TryGetValue(message.id, out playerData);

        //Destroy the widget of the logged out player
        if (playerIdToWidget.ContainsKey(message.id))
        {
            GameObject widget;
            if (playerIdToWidget.TryGetValue(message.id, out widget))
            {
                Destroy(widget);
            }
            playerIdToWidget.Remove(message.id);
        }

        // The leave notification appears only for ids in activePlayers; a player who was only
        // connected is removed without one.
        if (StateDataController.activePlayers.Contains(message.id)) {
            StateDataController.connectedPlayers.Remove(message.id);
            NotificationComponent notification = Instantiate(notificationPlayerPrefab, notificationPanel.transform).GetComponent<NotificationComponent>();
            notification.SetNotificationText(playerData.playerName + " has left the game");
            notification.SetNotificationImage(playerData.avatarName, playerData.color);
            notification.SetNotificationType(1);
        }
    }

}
