/*
 * Bridges a DarkRift server to the game's menu and gameplay events. Start subscribes to client
 * connect and disconnect and to MenuEvents and NetworkEvents. Those handlers push tagged messages
 * either to every connected client or to the single client mapped to a player id. Incoming
 * messages from each client go through OnMessageReceived, which either answers the request
 * directly or re-raises it as a local event. Two dictionaries hold the shared state:
 * clientIDtoPlayer is filled on connect and keyed by connection id, and playerIdToClient is filled
 * only on Login. StateDataController.activePlayers is kept in step with playerIdToClient.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using DarkRift;
using DarkRift.Server;
using DarkRift.Server.Unity;
using MongoDB.Driver;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;
using MongoDB.Bson;
using MultiplayerGameModels;

public class ServerManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance in Awake; any later instance destroys its own GameObject, so only
    /// one is registered.
    /// </summary>
    public static ServerManager Instance;
    /// <summary>
    /// Read in Start from an XmlUnityServer component on the same GameObject; Start assumes that
    /// component is present.
    /// </summary>
    private XmlUnityServer xmlServer;
    private DarkRiftServer server;

    /// <summary>
    /// Holds one entry per connected client, added in OnClientConnected and removed on disconnect.
    /// The User's userId stays null until that client sends Login.
    /// </summary>
    public Dictionary<int, User> clientIDtoPlayer = new Dictionary<int, User>();
    /// <summary>
    /// Filled only by Login. When the same player id logs in from another connection, the entry is
    /// overwritten to point at the newest client.
    /// </summary>
    public Dictionary<string, IClient> playerIdToClient = new Dictionary<string, IClient>();

    public int maxNumberOfPlayers = 2;

    private void Awake()
    {
        //Destroy this if there's already a ServerManager, otherwise set this as the main one
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        // Keeps the server and both client maps alive across scene loads.
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        xmlServer = GetComponent<XmlUnityServer>();

        server = xmlServer.Server;
        server.ClientManager.ClientConnected += OnClientConnected;
        server.ClientManager.ClientDisconnected += OnClientDisconnected;

        // Each MenuEvents and NetworkEvents subscription here has a matching unsubscribe in
        // OnDestroy, so a new one must be added to both places.
        MenuEvents.current.onLoadedSongs += SendSongList;
        MenuEvents.current.onSendMenuToDevice += SendMenuToDevices;
        MenuEvents.current.onSendMessage += SendMessageToDevices;
        MenuEvents.current.onGetStar += SendStarToDevice;
        MenuEvents.current.onSendMovementData += SendMovementDataToDevice;
        MenuEvents.current.onRequestMovementData += RequestMovementDataToDevice;
        MenuEvents.current.onResetMovement += SendResetMovementToDevice;
        NetworkEvents.current.onSendSongDataToDevices += SendSongDataToDevices;
    }

    private void OnDestroy()
    {
        if (server == null) return; // destroyed in Awake as a second ServerManager: Start never subscribed
        server.ClientManager.ClientConnected -= OnClientConnected;
        server.ClientManager.ClientDisconnected -= OnClientDisconnected;
        MenuEvents.current.onLoadedSongs -= SendSongList;
        MenuEvents.current.onSendMenuToDevice -= SendMenuToDevices;
        MenuEvents.current.onSendMessage -= SendMessageToDevices;
        MenuEvents.current.onGetStar -= SendStarToDevice;
        MenuEvents.current.onSendMovementData -= SendMovementDataToDevice;
        MenuEvents.current.onRequestMovementData -= RequestMovementDataToDevice;
        MenuEvents.current.onResetMovement -= SendResetMovementToDevice;
        NetworkEvents.current.onSendSongDataToDevices -= SendSongDataToDevices;
    }

    void OnClientDisconnected(object sender, ClientDisconnectedEventArgs e)
    {
        Debug.Log("Player Disconnected");
        
        if(clientIDtoPlayer.ContainsKey((int)e.Client.ID))
        {
            MultiplayerGameModels.UserLogout user = new MultiplayerGameModels.UserLogout();
            user.id = clientIDtoPlayer[(int)e.Client.ID].userId;
            // The connection entry is removed first, so it is gone even when the early returns
            // below skip the logout.
            clientIDtoPlayer.Remove((int)e.Client.ID);
            // A client that disconnects before logging in has no user id, so no logout is raised.
            if (user.id == null) return;
            // If the player id now maps to a different live connection, because the same player
            // logged in again elsewhere, that newer session is left intact and no logout fires.
            if (playerIdToClient.TryGetValue(user.id, out IClient liveClient) && liveClient != e.Client) return;
            playerIdToClient.Remove(user.id);
            // The logout callback runs before the player is taken out of activePlayers, so
            // listeners still find the player there.
            GlobalCallbacks.Callback_OnLogout.Invoke(user);
        
            if(StateDataController.activePlayers.Contains(user.id))
            {
                StateDataController.activePlayers.Remove(user.id);
            }
        }
    }

    void OnClientConnected(object sender, ClientConnectedEventArgs e)
    {
        Debug.Log("Player Connected");

        // Messages from this client are handled from now on, even before Login. The Login case
        // indexes clientIDtoPlayer and relies on the entry added just below.
        e.Client.MessageReceived += OnMessageReceived;
        // This guard prevents Add from throwing if the id is already present.
        if (!clientIDtoPlayer.ContainsKey((int)e.Client.ID))
        {
            User user = new User();
            user.client = e.Client;
            
            clientIDtoPlayer.Add((int)e.Client.ID, user);
        }
        
        // Every new connection receives an empty PlayerConnected message that carries only its
        // tag.
        MultiplayerGameModels.NullData emptyMessage = new MultiplayerGameModels.NullData();
        using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.PlayerConnected, emptyMessage))
        {
            e.Client.SendMessage(message, SendMode.Reliable);
        }
    }
    
    /// <summary>
    /// SendPlayerCards, SendSong, ReloadSonglist and OnUserLoginSuccessful each wrap one payload in
    /// a tagged message and send it reliably to a single client. The using block disposes the
    /// message after the send.
    /// </summary>
    void SendPlayerCards(MultiplayerGameModels.PlayerCardSend playerCard, IClient client)
    {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.Cards, playerCard))
            {
                client.SendMessage(message, SendMode.Reliable);
            }
    }

    void SendSong(MultiplayerGameModels.SongData songData, IClient client)
    {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.SongList, songData))
            {
                client.SendMessage(message, SendMode.Reliable);
            }
    }
    
    void ReloadSonglist(MultiplayerGameModels.NullData nullData, IClient client)
    {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.ReloadSongList, nullData))
            {
                client.SendMessage(message, SendMode.Reliable);
            }
    }
    
    /// <summary>
    /// Every connected client, logged in or not, receives one SongList message per entry in
    /// StateDataController.songs, followed by a ReloadSongList message. For 3 songs and 2 clients
    /// that is 8 messages, 4 per client, and each reload is sent after that client's songs.
    /// </summary>
    void SendSongList()
    {
        Debug.Log("RELOADING SONGLISTS ON ALL DEVICES");

        foreach(KeyValuePair<int, User> clientInfo in clientIDtoPlayer)
        {
            foreach(KeyValuePair<string, Song> song in StateDataController.songs)
            {
                MultiplayerGameModels.SongData songData = new MultiplayerGameModels.SongData();
                songData.codeName = song.Value.codeName;
                songData.name = song.Value.name;
                songData.difficulty = song.Value.difficulty;
                songData.coachesCount = song.Value.players;
                songData.artist = song.Value.artist;

                SendSong(songData, clientInfo.Value.client);
            }

            MultiplayerGameModels.NullData nullData = new MultiplayerGameModels.NullData();
            ReloadSonglist(nullData, clientInfo.Value.client);
        }

    }

    /// <summary>
    /// Builds one MenuData payload and sends it to every connected client, creating a new Message
    /// per client and disposing it after its send.
    /// </summary>
    void SendMenuToDevices(string menuCodeName, string aditionalInfo)
    {
        MultiplayerGameModels.MenuData menuData = new MultiplayerGameModels.MenuData();
        menuData.codeName = menuCodeName;
        menuData.info = aditionalInfo;
        
        foreach (KeyValuePair<int, User> targetClient in clientIDtoPlayer)
        {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.GoMenu, menuData))
            {
                Debug.Log("Sending menu: " + menuCodeName);
                targetClient.Value.client.SendMessage(message, SendMode.Reliable);
            }
        }
    }
    
    void SendMessageToDevices(string messageString)
    {
        MultiplayerGameModels.MessageData messageData = new MultiplayerGameModels.MessageData();
        messageData.message = messageString;
        
        foreach (KeyValuePair<int, User> targetClient in clientIDtoPlayer)
        {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.Message, messageData))
            {
                Debug.Log("Sending message: " + messageData);
                targetClient.Value.client.SendMessage(message, SendMode.Reliable);
            }
        }
    }
    
    /// <summary>
    /// The player-targeted sends (star, movement data and movement reset) look the player up in
    /// playerIdToClient and do nothing for an id that has not logged in.
    /// </summary>
    void SendStarToDevice(string playerId)
    {
        MultiplayerGameModels.PlayerIdData playerIdData = new MultiplayerGameModels.PlayerIdData();
        playerIdData.playerId = playerId;
        
        if (playerIdToClient.ContainsKey(playerId)) {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.GivePlayerStar, playerIdData))
            {
                Debug.Log("Sending star to player ID: " + playerIdData.playerId);
                playerIdToClient[playerId].SendMessage(message, SendMode.Reliable);
            }
        }
    }
    
    /// <summary>
    /// Broadcasts the requested time window to all clients. Replies come back tagged
    /// MovementDataDev and are handled in OnMessageReceived.
    /// </summary>
    void RequestMovementDataToDevice(double movementTime, double movementDuration)
    {
        MultiplayerGameModels.MovementDataDevRequest movementDataDevRequest = new MultiplayerGameModels.MovementDataDevRequest();
        movementDataDevRequest.movementTime = movementTime;
        movementDataDevRequest.movementDuration = movementDuration;
      
        foreach (KeyValuePair<int, User> targetClient in clientIDtoPlayer)
        {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.MovementDataDevRequest, movementDataDevRequest))
            {
                targetClient.Value.client.SendMessage(message, SendMode.Reliable);
            }
        }
    }
    
    void SendMovementDataToDevice(Vector3 movementData, string playerId, string movementType, double movementDuration)
    {
        MultiplayerGameModels.MovementDataSend movementDataSend = new MultiplayerGameModels.MovementDataSend();
        movementDataSend.movementX = movementData.x;
        movementDataSend.movementY = movementData.y;
        movementDataSend.movementZ = movementData.z;
        movementDataSend.playerId = playerId;
        movementDataSend.movementType = movementType;
        movementDataSend.movementDuration = movementDuration;

        if (playerIdToClient.ContainsKey(playerId)) {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.MovementData, movementDataSend))
            {
                playerIdToClient[playerId].SendMessage(message, SendMode.Reliable);
            }
        }
    }
    
    void SendResetMovementToDevice(string playerId)
    {
        MultiplayerGameModels.PlayerIdSend playerIdData = new MultiplayerGameModels.PlayerIdSend();
        playerIdData.playerId = playerId;

        if (playerIdToClient.ContainsKey(playerId)) {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.MovementReset, playerIdData))
            {
                playerIdToClient[playerId].SendMessage(message, SendMode.Reliable);
            }
        }
    }
    
    /// <summary>
    /// Sends the same song-start payload to every connected client.
    /// </summary>
    void SendSongDataToDevices(MultiplayerGameModels.SongStartDataSend songData)
    {

        foreach (KeyValuePair<int, User> targetClient in clientIDtoPlayer)
        {
            using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.SongStart, songData))
            {
                targetClient.Value.client.SendMessage(message, SendMode.Reliable);
            }
        }
    }
    
    void OnUserLoginSuccessful(MultiplayerGameModels.UserLoginSuccessful joinSuccessful, IClient client)
    {
        using (Message message = Message.Create((ushort)MultiplayerEnums.Tags.LoginSuccessful, joinSuccessful))
        {
            client.SendMessage(message, SendMode.Reliable);
        }
    }

    /// <summary>
    /// Runs for every message from any client. The message and its reader are disposed when the
    /// switch ends. Cases without a payload never touch the reader, and tags without a case are
    /// ignored.
    /// </summary>
    void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        using (Message message = e.GetMessage())
        using (DarkRiftReader reader = message.GetReader())
        switch (message.Tag)
        { 
            //NEW PLAYER REQUESTING USER CARDS ONCE IT HAS CONNECTED
            case (ushort)MultiplayerEnums.Tags.UserCardsRequest:
                
                // Sends one PlayerCard per saved profile whose key is not in
                // StateDataController.connectedPlayers. Each card goes as its own message, and
                // only to the requesting client.
                foreach(KeyValuePair<string,GameData> profileData  in DataPersistanceManager.instance.GetAllProfilesGameData())
                {
                    if(!StateDataController.connectedPlayers.Contains(profileData.Key))
                    {
                        MultiplayerGameModels.PlayerCardSend playerCard = new MultiplayerGameModels.PlayerCardSend();
                        playerCard.playerId = profileData.Key;
                        playerCard.username = profileData.Value.playerName;
                        playerCard.avatar = profileData.Value.avatarName;
                        playerCard.color = profileData.Value.color;

                        SendPlayerCards(playerCard, e.Client);   
                    }
                }
                break;

            //OLD PLAYER REQUESTING SONGS ONCE ON CONNECT
            case (ushort)MultiplayerEnums.Tags.SongListRequest:
                
                // Unlike SendSongList, this reply goes only to the requester and is not followed
                // by a ReloadSongList message.
                foreach(KeyValuePair<string, Song> song in StateDataController.songs)
                {
                    MultiplayerGameModels.SongData songData = new MultiplayerGameModels.SongData();
                    songData.codeName = song.Value.codeName;
                    songData.name = song.Value.name;
                    songData.difficulty = song.Value.difficulty;
                    songData.coachesCount = song.Value.players;
                    songData.artist = song.Value.artist;

                    SendSong(songData, e.Client);
                }
                
                break;
                
            //ADD USER TO CLIENT LIST
            case (ushort)MultiplayerEnums.Tags.Login:
                MultiplayerGameModels.UserLogin userLogin = reader.ReadSerializable<MultiplayerGameModels.UserLogin>();

                // If this connection was logged in under a different id, that old id is released
                // first. This happens only if the old id still points at this connection, so a
                // session already taken over by another connection is not logged out.
                if(clientIDtoPlayer.ContainsKey((int)e.Client.ID))
                {
                    string oldId = clientIDtoPlayer[(int)e.Client.ID].userId;
                    if (oldId != null && oldId != userLogin.userId && playerIdToClient.TryGetValue(oldId, out IClient oldClient) && oldClient == e.Client)
                    {
                        playerIdToClient.Remove(oldId);
                        StateDataController.activePlayers.Remove(oldId);
                        GlobalCallbacks.Callback_OnLogout.Invoke(new MultiplayerGameModels.UserLogout { id = oldId });
                    }
                    // From here on the code indexes clientIDtoPlayer by this client's id directly,
                    // relying on the entry added in OnClientConnected. The indexer throws
                    // KeyNotFoundException if that entry is absent.
                    clientIDtoPlayer[(int)e.Client.ID].userId = userLogin.userId;
                }
                
                // The last login wins: an id already mapped to another connection is repointed at
                // this one. That older connection's later disconnect then skips the logout because
                // of the check in OnClientDisconnected.
                if(!playerIdToClient.ContainsKey(clientIDtoPlayer[(int)e.Client.ID].userId))
                {
                    playerIdToClient.Add(clientIDtoPlayer[(int)e.Client.ID].userId, e.Client);
                }
                else
                {
                    playerIdToClient[clientIDtoPlayer[(int)e.Client.ID].userId] = e.Client;
                }
                
                // The Contains check keeps activePlayers free of duplicates when a player logs in
                // again.
                if(!StateDataController.activePlayers.Contains(clientIDtoPlayer[(int)e.Client.ID].userId))
                {
                    StateDataController.activePlayers.Add(clientIDtoPlayer[(int)e.Client.ID].userId);
                }
                
                // Every connected client, including the sender and clients not yet logged in, is
                // told the new player's id.
                foreach (KeyValuePair<int, User> targetClient in clientIDtoPlayer)
                {
                    MultiplayerGameModels.UserLoginSuccessful joinSuccessful = new MultiplayerGameModels.UserLoginSuccessful();
                    joinSuccessful.id = clientIDtoPlayer[(int)e.Client.ID].userId;
                    OnUserLoginSuccessful(joinSuccessful, targetClient.Value.client);
                }
                
                // Raised after both maps and activePlayers are updated, so listeners see the
                // player already registered.
                NetworkEvents.current.PlayerJoin(clientIDtoPlayer[(int)e.Client.ID].userId);
                
                break;
                
            //MOVE MESSAGE
            case (ushort)MultiplayerEnums.Tags.Motion:
                
                // Motion and MovementDataDev are forwarded to GameDevicesEvents. Button, Scored
                // and SelectedCoach go to MenuEvents, with coach selection marked as coming from
                // "mobile".
                MultiplayerGameModels.MotionData motionData = reader.ReadSerializable<MultiplayerGameModels.MotionData>();
                GameDevicesEvents.current.DoReceiveMovementData(motionData.motion, motionData.playerId);
                
                break;
            
            //MENUS
            case (ushort)MultiplayerEnums.Tags.Button:
                
                MultiplayerGameModels.ButtonData buttonData = reader.ReadSerializable<MultiplayerGameModels.ButtonData>();
                MenuEvents.current.DoGoMenu(buttonData.actionName, buttonData.actionMenuId);
                
                break;
            
            
            //SCORING
            case (ushort)MultiplayerEnums.Tags.Scored:
                
                MultiplayerGameModels.ScoreDataSend scoreData = reader.ReadSerializable<MultiplayerGameModels.ScoreDataSend>();
                Debug.Log("SCORING: " + scoreData.score.ToString() + ", PLAYER: " + scoreData.playerId);
                MenuEvents.current.DoScorePoints(scoreData.score, scoreData.playerId);
                
                break;
            
            //COACH SELECTION
            case (ushort)MultiplayerEnums.Tags.SelectedCoach:
                
                MultiplayerGameModels.CoachSelectDataSend coachSelectData = reader.ReadSerializable<MultiplayerGameModels.CoachSelectDataSend>();
                Debug.Log("Selected coach: " + coachSelectData.coachId + ", BY: " + coachSelectData.playerId);
                MenuEvents.current.DoSelectCoachFromPlayer(coachSelectData.coachId, coachSelectData.playerId, "mobile");
                
                break;
            
            //RECALCULATE MOVEMENT DATA WITH DEVICE COORDINATES
            case (ushort)MultiplayerEnums.Tags.MovementDataDev:

                MultiplayerGameModels.MovementDataDev movementDataDev = reader.ReadSerializable<MultiplayerGameModels.MovementDataDev>();
                Debug.Log("Received motion data at time: " + movementDataDev.time.ToString());
                // Device coordinates arrive as separate x, y and z values and are rebuilt into a
                // Vector3 before being passed on with the sample time.
                Vector3 motionDataDev = new Vector3(movementDataDev.x, movementDataDev.y, movementDataDev.z);
                GameDevicesEvents.current.DoReceiveMovementDataDev(motionDataDev, movementDataDev.time);

                break;
        }
    }
}
