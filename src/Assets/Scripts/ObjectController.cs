/*
 * Turns incoming chat messages into on-screen chatter cards: each new chatter gets a card
 * instantiated from userPrefab, and later messages update that card's text, emote, status badge
 * and avatar. OnChatMessage is the single entry point. It strips the raw message down to its tag
 * block, handles team-only song commands, filters out a fixed set of names, and either updates the
 * matching known chatter or hands off to NewUser. Five parallel lists (usernames, users,
 * messageOrder, userUsedYeah, userUsedPerfect) share one index per chatter, and CheckPool uses the
 * message stamps to swap pooled cards with the least recently active visible one. Persistent
 * avatar and point data live in usersData and are written out through the saveData event after
 * each change.
 */
using Coffee.UIEffects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

/// <summary>
/// Keeps every on-screen chatter card in step with chat: per-chatter state lives in parallel lists
/// that are only appended to, so an index taken from usernames stays valid for the life of the
/// component.
/// </summary>
public class ObjectController : MonoBehaviour
{
    // - Team tool methods
    /// <summary>
    /// Giving a username, this method checks the object id of the username passed as an agument
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public int GetUserId(string name)
    {
        // Starts at 0, so the result is 0 both for the first chatter and for a name that was never
        // added.
        int userIDindex = 0;
        foreach (string username in usernames)
        {
            if (name == username)
            {
                // Names are added only when not already present, so at most one entry matches and
                // the loop finds that entry.
                userIDindex = (usernames.IndexOf(username));
            }
        }
        return userIDindex;
    }
    /// <summary>
    /// Giving an id, it returns the corresponding user from the "users" list
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public GameObject GetUserObject(int id)
    {
        // Same index space as usernames, so GetUserId's result can be passed straight in; an id
        // outside 0..Count-1 makes the List indexer throw.
        return users[id];
    }
    // - Editable variables in unity inpsector
    
    public GameObject userPrefab;
    /// <summary>
    /// Holds no reference in this class's own code path; cards are parented under
    /// usersHolder.holders instead.
    /// </summary>
    public GameObject userHolder;
    public GameObject streamController;
    public GameObject simonObject;

    /// <summary>
    /// Parent object for chatters that are off screen; CheckPool compares a card's parent with this
    /// object to decide whether to swap it into a visible slot.
    /// </summary>
    public GameObject usersPool;

    /// <summary>
    /// Prefab and parent for the 500-point coin reward; each spawned coin is told the chatter and
    /// the value.
    /// </summary>
    public GameObject ixsatoToCoinPrefab;
    public GameObject ixsatoToCoinSpawner;
    /// <summary>
    /// Prefab and parent for the 10-point coin given with Simon Says and freestyle; distinct from
    /// the private mojoSpawner field below, which is used for song events.
    /// </summary>
    public GameObject MojoPrefab;
    public GameObject MojoSpawner;

    /// <summary>
    /// Raised after every change to usersData (new user, avatar switch or purchase); loadData is
    /// raised once in Start.
    /// </summary>
    public UnityEvent saveData;
    public UnityEvent loadData;

    //Editable variables in unity inpsector for debugging
    [SerializeField] private List<string> usernames = new List<string>();
    /// <summary>
    /// Card objects, index-matched to usernames; messageOrder, userUsedYeah and userUsedPerfect use
    /// the same index.
    /// </summary>
    [SerializeField] private List<GameObject> users = new List<GameObject>();
    /// <summary>
    /// Value of messageCounter at each chatter's latest message; each incoming message stamps at
    /// most one slot, so stamps are distinct and a lower stamp means less recent activity.
    /// </summary>
    [SerializeField] private List<int> messageOrder = new List<int>();
    /// <summary>
    /// Per-song slay flags: the first slay sets userUsedYeah, the second sets userUsedPerfect;
    /// "!next" clears both, while freestyle clears only userUsedYeah.
    /// </summary>
    private List<bool> userUsedYeah = new List<bool>();
    private List<bool> userUsedPerfect = new List<bool>();


    /// <summary>
    /// Persistent store of names, points and owned avatars; its indices (userDataIndex) are
    /// separate from the card list indices.
    /// </summary>
    [SerializeField] private Users usersData;
    [SerializeField] private Songs songData;
    // -

    [SerializeField] private string[] dataUsername;
    /// <summary>
    /// Declared for the inspector, but not read or written by any method in this class.
    /// </summary>
    [SerializeField] private int[][] dataAvatars;
    [SerializeField] private List<string> dataSongs;
    // -

    // - Editable variables in unity inpsector for debugging
    [SerializeField] private List<string> userSongsPool;

    /// <summary>
    /// Visible slot parents; NewUser uses holders[0..6], so at least seven entries are needed.
    /// </summary>
    [SerializeField] private UsersHolder usersHolder;

    

    /// <summary>
    /// Each array is indexed with Random.Range(0, 6), which yields 0 to 5, so both need at least
    /// six objects.
    /// </summary>
    [SerializeField] private GameObject[] simonSaysObjects;
    [SerializeField] private GameObject[] simonSays10Objects;
    [SerializeField] private GameObject freestyleObject;
    [SerializeField] private GameObject mojoParticles;
    [SerializeField] private GameObject mojoSpawner;

    /// <summary>
    /// Score popups instantiated under a card's score object; only yeahPrefab and perfectPrefab are
    /// used here.
    /// </summary>
    [SerializeField] private GameObject perfectPrefab;
    [SerializeField] private GameObject superPrefab;
    [SerializeField] private GameObject goodPrefab;
    [SerializeField] private GameObject okPrefab;
    [SerializeField] private GameObject xPrefab;
    [SerializeField] private GameObject yeahPrefab;

    /// <summary>
    /// Number of cards ever created; it only grows, so it also picks the holder slot for new cards.
    /// </summary>
    [SerializeField] private int userCount;
    /// <summary>
    /// Incremented once per OnChatMessage call, including messages from filtered names, and copied
    /// into messageOrder as the activity stamp.
    /// </summary>
    [SerializeField] private int messageCounter;

    /// <summary>
    /// Reset to true at the end of every message; the username loop sets it to false when the
    /// sender is already known, which suppresses NewUser.
    /// </summary>
    private bool addUser = true;
    /// <summary>
    /// Cards created once userCount reaches this value all go to holders[6], the slot after the six
    /// visible ones.
    /// </summary>
    private const int _chattersInScreen = 6;
    /// <summary>
    /// Cleared when a Simon Says or freestyle reward starts, and set again only through
    /// EnableSimonDice, so only one such round runs at a time.
    /// </summary>
    private bool simonSaysOn = true; //if true you can play simon says

    /// <summary>
    /// Handle of the latest particle timer; AddPointsToAllActiveUsers starts a new one each call
    /// without stopping the previous one.
    /// </summary>
    private Coroutine mojoCoroutine;
    // -

    private void Start()
    {
        // Lets listeners fill usersData before the first chat message arrives.
        loadData.Invoke();
    }
    /// <summary>
    /// Re-arms Simon Says and freestyle after a round; until this is called, those rewards are
    /// ignored.
    /// </summary>
    public void EnableSimonDice()
    {
        simonSaysOn = true;
    }
    // - Main function that receives a message from a user

    public void OnChatMessage(string pChatter, string pMessage, string rawMessage, string chatColor)
    {
        // Counted before any filtering, so stamps advance even for ignored senders.
        messageCounter++;
        // - Only the IRC tags (before the first space) tell the status and rewards, not the chatter's text
        rawMessage = rawMessage.Split(' ')[0];
        // Reset every message; the status block below sets it to true only for a known chatter
        // with a mod, subscriber or vip tag.
        streamController.GetComponent<StreamController>().isVIPuser = false;
        // - Special words to change song (only useable by the stream team)

        if (pChatter == "hostuser" || pChatter == "teamuser1" || pChatter == "teamuser2" || pChatter == "teamuser3")
        {
            if (pMessage.StartsWith("!next"))
            {
                // At the last song, nothing happens: no advance, no coin, and the slay flags are
                // not reset.
                if (songData.currentSong != songData.maxSongs)
                {
                    songData.NextSong();
                    mojoSpawner.GetComponent<MojoSpawner>().SendCoinToUser();
                    // Resets the per-song slay limits and re-shows every card's energy icon; this
                    // relies on userUsedYeah and users having equal length, which NewUser keeps.
                    for (int i = 0; i < userUsedYeah.Count; i++)
                    {
                        userUsedYeah[i] = false;
                        userUsedPerfect[i] = false;
                        users[i].GetComponent<UserChat>().GetEnergyObject().SetActive(true);

                    }
                }
            }
            // "!skip" calls SkipSong before NextSong and leaves the slay flags untouched, unlike
            // "!next".
            if (pMessage.StartsWith("!skip"))
            {
                if (songData.currentSong != songData.maxSongs)
                {
                    mojoSpawner.GetComponent<MojoSpawner>().SkipSong();
                    songData.NextSong();
                }
            }
        }
        // -

        if (pChatter != "hostuser" && pChatter != "streamlabs" && pChatter != "nightbot" && pChatter != "own3d" && pChatter != "streamelements")
        {
            // - First iteration if the list is emtpy
            if (usernames.Count == 0)
            {
                // addUser is already true at this point because the end of every call resets it;
                // this keeps the empty-list case explicit.
                addUser = true;
            }
            // -

            foreach (string username in usernames)
            {
                // The list is never changed inside this loop, so a foreach over it is allowed;
                // NewUser runs only after the loop ends.
                if (pChatter == username)
                {
                    // - Get user index
                    int userDataIndex = 0;
                    // Linear search of the store by name; if the name is missing, the index stays
                    // 0 and the first stored user's data is used.
                    for (int i = 0; i < usersData.usersCount; i++)
                    {
                        if (usersData.names[i] == pChatter)
                        {
                            userDataIndex = i;
                        }
                    }
                    // -

                    users[usernames.IndexOf(username)].GetComponent<UserChat>().SetChatter(pChatter, pMessage);

                    // Marks this chatter as most recently active; it must be done before CheckPool
                    // so the chatter is not chosen as the oldest.
                    messageOrder[usernames.IndexOf(username)] = messageCounter;

                    // If this chatter's card is in the pool, it is swapped into a visible slot so
                    // the message is seen.
                    CheckPool(username);

                    //EMOTE CONTROLLER
                    #region "EMOTES"

                    if (pMessage.Contains(":O") || pMessage.Contains(":o") || pMessage.Contains(":0"))
                    {
                        // Checks run in order and the first match wins; for example "hola :D"
                        // shows emote 3, not 5, because the greeting test comes before ":D".
                        StartCoroutine(EmoteTimer(username, 1));

                    }
                    else if (pMessage.Contains(";)"))
                    {
                        StartCoroutine(EmoteTimer(username, 2));

                    }
                    else if (pMessage.Contains("hola") || pMessage.Contains("hello") || pMessage.Contains("Hola") || pMessage.Contains("Hello"))
                    {
                        StartCoroutine(EmoteTimer(username, 3));

                    }
                    else if (pMessage.Contains(":)"))
                    {
                        StartCoroutine(EmoteTimer(username, 4));

                    }
                    else if (pMessage.Contains(":D"))
                    {
                        StartCoroutine(EmoteTimer(username, 5));

                    }
                    else if (pMessage.Contains("<3"))
                    {
                        StartCoroutine(EmoteTimer(username, 6));

                    }
                    else if (pMessage.Contains("mmm"))
                    {
                        StartCoroutine(EmoteTimer(username, 7));

                    }
                    else if (pMessage.Contains("slay") || pMessage.Contains("felicidades"))
                    {
                        StartCoroutine(EmoteTimer(username, 8));

                    }
                    else if (pMessage.Contains("uwu") || pMessage.Contains("UwU"))
                    {
                        StartCoroutine(EmoteTimer(username, 9));
                    }
                    else
                    {
                        // With no emote match, the animator is set back to emote 0; no EmoteTimer
                        // is started.
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetEmoteObject().GetComponent<Animator>().SetInteger("emote", 0);
                    }
                    #endregion
                    // - Change the color and information to depending on UserStatus
                    if (rawMessage.Contains("mod=1"))
                    {
                        // The tags are checked in priority mod, then subscriber, then vip, and
                        // exactly one badge ends up shown; for example "mod=1;subscriber=1" shows
                        // only MOD.
                        streamController.GetComponent<StreamController>().isVIPuser = true;
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetSUBObject().SetActive(false);
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetVIPObject().SetActive(false);
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetMODObject().SetActive(true);
                    }
                    else if (rawMessage.Contains("subscriber=1"))
                    {
                        streamController.GetComponent<StreamController>().isVIPuser = true;
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetSUBObject().SetActive(true);
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetVIPObject().SetActive(false);
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetMODObject().SetActive(false);
                    }
                    else if (rawMessage.Contains("vip=1"))
                    {
                        streamController.GetComponent<StreamController>().isVIPuser = true;
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetSUBObject().SetActive(false);
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetVIPObject().SetActive(true);
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetMODObject().SetActive(false);
                    }
                    else
                    {
                        streamController.GetComponent<StreamController>().isVIPuser = false;
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetSUBObject().SetActive(false);
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetVIPObject().SetActive(false);
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetMODObject().SetActive(false);
                    }
                    // - 



                    // - Data processing
                    if (rawMessage.Contains("custom-reward-id=") || pMessage.StartsWith("!"))
                    {
                        // Any command or reward hides the normal chat bubble; text without "!" and
                        // without a reward tag skips this whole block.
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().SetChatInactive();

                        // - Change avatar reward (also working with code)
                        int result;
                        //new avatar from list ID
                        if (rawMessage.Contains("custom-reward-id=51e58f73-2750-44a6-b531-4a22cb56686f") || pMessage.Contains("!avatar"))
                        {
                            // TryParse runs on the whole message, so a redemption whose text is
                            // just "12" selects avatar 12, while "!avatar 12" fails to parse and
                            // falls through to a random owned avatar.
                            if (int.TryParse(pMessage, out result) == true)
                            {
                                int newAvatarId = int.Parse(pMessage, System.Globalization.NumberStyles.Integer);
                                bool available = false;
                                // Ownership is a scan of the chatter's row in the two-dimensional
                                // collection, limited to GetUserAvatarCount entries; a number that
                                // is not owned leaves available false.
                                for (int i = 0; i < usersData.GetUserAvatarCount(userDataIndex); i++)
                                {
                                    if (newAvatarId == usersData.GetUserAvatarFullCollection()[userDataIndex, i])
                                    {
                                        available = true;
                                    }
                                }
                                // An owned premium avatar is refused to plain chatters, while
                                // mods, subscribers and vips may use any owned avatar.
                                if (available == true)
                                {
                                    // The store and the ID label are updated right away, while the
                                    // sprite swaps only when the shrink tween completes and calls
                                    // ChangeAvatar.
                                    if (rawMessage.Contains("subscriber=1") || rawMessage.Contains("vip=1") || rawMessage.Contains("mod=1"))
                                    {
                                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarObject().transform.DOScale(0, 0.6f).SetEase(Ease.InBack).OnComplete(() => { ChangeAvatar(usernames, username, newAvatarId); });
                                        usersData.SetUserAvatar(userDataIndex, newAvatarId);
                                        SetAvatarIDLabel(username, newAvatarId);
                                    }
                                    else if (usersData.isAvatarPremium[newAvatarId] == false)
                                    {
                                        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarObject().transform.DOScale(0, 0.6f).SetEase(Ease.InBack).OnComplete(() => { ChangeAvatar(usernames, username, newAvatarId); });
                                        usersData.SetUserAvatar(userDataIndex, newAvatarId);
                                        SetAvatarIDLabel(username, newAvatarId);

                                    }
                                    else
                                    {
                                        // Messages are shown on the chatter's own card through
                                        // ShowMessage, not sent back to chat.
                                        ShowMessage(username, "Tienes que ser SUB o VIP para usar este avatar");
                                    }
                                }
                                else
                                {
                                    ShowMessage(username, "No tienes este avatar aún");
                                }
                            }
                            else //new avatar from random ID
                            {
                                // Draws random ids until one is both owned and allowed for this
                                // chatter's status, so it needs at least one such avatar in the
                                // chatter's collection.
                                int avatarIdRand = 0;
                                bool isSubOrVip = false;
                                bool changeToAvatar = false;

                                // Both flags are cleared at the top of each pass, so only the
                                // current draw decides whether the loop ends.
                                do
                                {
                                    changeToAvatar = false;
                                    isSubOrVip = false;
                                    // The integer Random.Range excludes its upper bound, so ids
                                    // run from 0 to avatars.Length - 1.
                                    avatarIdRand = UnityEngine.Random.Range(0, usersData.avatars.Length);
                                    for (int i = 0; i < usersData.GetUserAvatarCount(userDataIndex); i++)
                                    {
                                        if (avatarIdRand == usersData.GetUserAvatarFullCollection()[userDataIndex, i])
                                        {
                                            changeToAvatar = true;
                                        }
                                    }
                                    if (usersData.isAvatarPremium[avatarIdRand] == true && (rawMessage.Contains("subscriber=1") || rawMessage.Contains("vip=1") || rawMessage.Contains("mod=1")))
                                    {
                                        isSubOrVip = true;
                                    }
                                    else if (usersData.isAvatarPremium[avatarIdRand] == false)
                                    {
                                        isSubOrVip = true;
                                    }
                                } while (changeToAvatar == false || isSubOrVip == false);
                                // The lambda captures avatarIdRand after the loop has finished, so
                                // the tween callback uses the final drawn id.
                                users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarObject().transform.DOScale(0, 0.6f).SetEase(Ease.InBack).OnComplete(() => { ChangeAvatar(usernames, username, avatarIdRand); });
                                usersData.SetUserAvatar(userDataIndex, avatarIdRand);
                                SetAvatarIDLabel(username, avatarIdRand);
                            }
                            // Saved for both the numbered and the random path, including when the
                            // numbered path only showed a refusal.
                            saveData.Invoke();
                        }
                        else if (rawMessage.Contains("custom-reward-id=ff82912b-65a9-4fee-b1c6-56a97beb596e") || pMessage.Contains("!slay"))
                        {
                            // First slay per song sets score 5 with the yeah popup and hides the
                            // energy icon; second sets score 4 with the perfect popup; a third is
                            // refused.
                            if (!userUsedYeah[usernames.IndexOf(username)])
                            {
                                streamController.GetComponent<StreamController>().currentScore = 5;
                                Instantiate(yeahPrefab, users[usernames.IndexOf(username)].GetComponent<UserChat>().GetScoreObject().transform);
                                users[usernames.IndexOf(username)].GetComponent<UserChat>().GetEnergyObject().SetActive(false);
                                userUsedYeah[usernames.IndexOf(username)] = true;
                            }
                            else if (!userUsedPerfect[usernames.IndexOf(username)])
                            {
                                streamController.GetComponent<StreamController>().currentScore = 4;
                                Instantiate(perfectPrefab, users[usernames.IndexOf(username)].GetComponent<UserChat>().GetScoreObject().transform);
                                userUsedPerfect[usernames.IndexOf(username)] = true;
                            }
                            else
                            {
                                ShowMessage(username, "Solo puedes usar 2 slay por canción");
                            }

                        }
                        else if (rawMessage.Contains("custom-reward-id=04d942e5-0b2d-47e4-aabf-e2e2c2cc879f") || pMessage.Contains("!new"))
                        {
                            // Costs 100 points; with 99 or fewer the chatter sees the not-enough
                            // message and nothing changes.
                            if (usersData.GetUserPoints(userDataIndex) >= 100)
                            {
                                // Proceeds only if something is left to unlock: the chatter owns
                                // fewer than all avatars and either has a mod, subscriber or vip
                                // tag or some non-premium avatar is still unowned; for example, a
                                // plain chatter who owns every free avatar but no premium ones is
                                // refused.
                                if (usersData.GetUserAvatarCount(userDataIndex) != usersData.avatars.Length && (rawMessage.Contains("subscriber=1") || rawMessage.Contains("vip=1") || rawMessage.Contains("mod=1") || Enumerable.Range(0, usersData.avatars.Length).Any(a => !usersData.isAvatarPremium[a] && !Enumerable.Range(0, usersData.GetUserAvatarCount(userDataIndex)).Any(i => usersData.GetUserAvatarFullCollection()[userDataIndex, i] == a))))
                                {
                                    int avatarIdRand = 0;

                                    bool isSubOrVip = false;
                                    bool changeToAvatar = false;
                                    // This loop ends on an unowned, allowed id, the reverse of the
                                    // avatar-change loop; the guard above ensures such an id
                                    // exists.
                                    do
                                    {
                                        changeToAvatar = false;
                                        isSubOrVip = false;
                                        avatarIdRand = UnityEngine.Random.Range(0, usersData.avatars.Length);
                                        for (int i = 0; i < usersData.GetUserAvatarCount(userDataIndex); i++)
                                        {
                                            if (avatarIdRand == usersData.GetUserAvatarFullCollection()[userDataIndex, i])
                                            {
                                                changeToAvatar = true;
                                            }
                                        }
                                        if (usersData.isAvatarPremium[avatarIdRand] == true && (rawMessage.Contains("subscriber=1") || rawMessage.Contains("vip=1") || rawMessage.Contains("mod=1")))
                                        {
                                            isSubOrVip = true;
                                        }
                                        else if (usersData.isAvatarPremium[avatarIdRand] == false)
                                        {
                                            isSubOrVip = true;
                                        }
                                    } while (changeToAvatar || isSubOrVip == false);
                                    // Unlock order: add to the collection, charge 100, refresh the
                                    // counter from the stored total, show the unlock popup, then
                                    // equip.
                                    usersData.AddAvatarToList(userDataIndex, avatarIdRand);
                                    usersData.AddPointsToUser(userDataIndex, -100);
                                    // The counter is set from the stored total after the
                                    // deduction, so 250 points show as 150.
                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetMojoText().GetComponent<NumberCounter>().Value = usersData.GetUserPoints(userDataIndex);
                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarUnlocker().SetActive(true);
                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetNewAvatarObject().GetComponent<Image>().sprite = usersData.avatars[avatarIdRand];
                                    usersData.SetUserAvatar(userDataIndex, avatarIdRand);
                                    SetAvatarIDLabel(username, avatarIdRand);
                                    // Saved only on a successful unlock; refusals leave the store
                                    // unchanged.
                                    saveData.Invoke();
                                }
                                else
                                {
                                    ShowMessage(username, "Ya tienes todos los avatares");
                                }
                            }
                            else
                            {
                                ShowMessage(username, "No tienes mojo suficiente");
                            }

                        }
                        else if (rawMessage.Contains("custom-reward-id=e64f5cb3-3132-4d70-a100-2ffd0c96eb43"))
                        {
                            // Reward-only purchase of a chosen avatar for 1000 points; there is no
                            // matching "!" command for it.
                            if (usersData.GetUserPoints(userDataIndex) >= 1000)
                            {
                                if (usersData.GetUserAvatarCount(userDataIndex) != usersData.avatars.Length)
                                {
                                    // The redemption text must be just the number; anything else
                                    // shows the type-a-number message.
                                    if (int.TryParse(pMessage, out result) == true)
                                    {
                                        int newAvatarId = int.Parse(pMessage, System.Globalization.NumberStyles.Integer);
                                        bool available = false;
                                        // Range check before any array access; for example with 40
                                        // avatars, 40 and -1 both show the does-not-exist message.
                                        if (newAvatarId >= 0 && newAvatarId < usersData.avatars.Length)
                                        {
                                            for (int i = 0; i < usersData.GetUserAvatarCount(userDataIndex); i++)
                                            {
                                                if (newAvatarId == usersData.GetUserAvatarFullCollection()[userDataIndex, i])
                                                {
                                                    available = true;
                                                }
                                            }
                                            // A premium id needs a mod, subscriber or vip tag; if
                                            // the id is already owned, it is equipped without
                                            // charging, so points are only spent on new avatars.
                                            if (usersData.isAvatarPremium[newAvatarId] == true && (rawMessage.Contains("subscriber=1") || rawMessage.Contains("vip=1") || rawMessage.Contains("mod=1")))
                                            {
                                                if (available == true)
                                                {
                                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarObject().transform.DOScale(0, 0.6f).SetEase(Ease.InBack).OnComplete(() => { ChangeAvatar(usernames, username, newAvatarId); });
                                                    usersData.SetUserAvatar(userDataIndex, newAvatarId);
                                                    SetAvatarIDLabel(username, newAvatarId);
                                                }
                                                else
                                                {
                                                    // Same unlock sequence as the 100-point path, but
                                                    // charging 1000 for the named id instead of a random
                                                    // one.
                                                    usersData.AddAvatarToList(userDataIndex, newAvatarId);
                                                    usersData.AddPointsToUser(userDataIndex, -1000);
                                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetMojoText().GetComponent<NumberCounter>().Value = usersData.GetUserPoints(userDataIndex);
                                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarUnlocker().SetActive(true);
                                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetNewAvatarObject().GetComponent<Image>().sprite = usersData.avatars[newAvatarId];
                                                    usersData.SetUserAvatar(userDataIndex, newAvatarId);
                                                    SetAvatarIDLabel(username, newAvatarId);
                                                }
                                                saveData.Invoke();
                                            }
                                            else if (!usersData.isAvatarPremium[newAvatarId] == true)
                                            {
                                                if (available == true)
                                                {
                                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarObject().transform.DOScale(0, 0.6f).SetEase(Ease.InBack).OnComplete(() => { ChangeAvatar(usernames, username, newAvatarId); });
                                                    usersData.SetUserAvatar(userDataIndex, newAvatarId);
                                                    SetAvatarIDLabel(username, newAvatarId);
                                                }
                                                else
                                                {
                                                    usersData.AddAvatarToList(userDataIndex, newAvatarId);
                                                    usersData.AddPointsToUser(userDataIndex, -1000);
                                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetMojoText().GetComponent<NumberCounter>().Value = usersData.GetUserPoints(userDataIndex);
                                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarUnlocker().SetActive(true);
                                                    users[usernames.IndexOf(username)].GetComponent<UserChat>().GetNewAvatarObject().GetComponent<Image>().sprite = usersData.avatars[newAvatarId];
                                                    usersData.SetUserAvatar(userDataIndex, newAvatarId);
                                                    SetAvatarIDLabel(username, newAvatarId);
                                                }
                                                saveData.Invoke();
                                            }
                                            else
                                            {
                                                // Reached only for a premium id when the chatter has
                                                // none of the three tags.
                                                ShowMessage(username, "Tienes que ser SUB o VIP para usar este avatar");
                                            }
                                        }
                                        else
                                        {
                                            ShowMessage(username, "No existe este avatar");
                                        }

                                    }
                                    else
                                    {
                                        ShowMessage(username, "Escribe un numero para desbloquear");
                                    }
                                }
                                else
                                {
                                    ShowMessage(username, "Ya tienes todos los avatares");
                                }
                            }
                            else
                            {
                                ShowMessage(username, "No tienes mojo suficiente");
                            }
                        }
                        // - Song request   reward (also working with code)
                        else if (rawMessage.Contains("custom-reward-id=40a1051a-5d1f-4286-9609-5c180c9e13a2") || pMessage.Contains("!sr") || pMessage.Contains("!song"))
                        {

                            // Counts this chatter's queued songs across the first maxSongs entries
                            // of songData.userNames.
                            int songCounter = 0;
                            for (int i = 0; i < songData.maxSongs; i++)
                            {
                                if (songData.userNames[i] == pChatter)
                                {
                                    songCounter++;
                                }
                            }
                            // Each chatter may hold at most two songs at once; a third request is
                            // dropped without any message.
                            if (songCounter < 2)
                            {
                                songData.AddSong(pMessage, pChatter);
                                mojoSpawner.GetComponent<MojoSpawner>().SpawnNewCoin();
                            }
                            
                        }

                        // - Simon Says reward (also working with code)
                        else if ((rawMessage.Contains("custom-reward-id=8cf3cfe0-8e7d-4838-94e5-ce804c20129b") || pMessage.Contains("!simonsays") || pMessage.Contains("!ss")) && simonSaysOn == true)
                        {

                            // Status only picks which object set is shown; both branches start the
                            // round, clear simonSaysOn and spawn a 10-point coin for the chatter.
                            if (simonSaysOn == true && (rawMessage.Contains("vip=1") || rawMessage.Contains("mod=1") || rawMessage.Contains("subscriber=1")))
                            {
                                // Index 0 to 5 picks one of six objects at random.
                                simonSays10Objects[UnityEngine.Random.Range(0, 6)].SetActive(true);
                                simonSaysOn = false;
                                simonObject.GetComponent<Animator>().SetTrigger("playSimon");
                                users[usernames.IndexOf(username)].GetComponent<UserChat>().GetSimonDiceObject().SetActive(true);
                                GameObject coinObject = Instantiate(MojoPrefab, MojoSpawner.transform);
                                coinObject.GetComponent<IxsatoToMojoController>().SetUser(username);
                                coinObject.GetComponent<IxsatoToMojoController>().SetPointsValue(10);
                            }
                            else if (simonSaysOn == true && !(rawMessage.Contains("vip=1") || rawMessage.Contains("mod=1") || rawMessage.Contains("subscriber=1")))
                            {
                                simonSaysObjects[UnityEngine.Random.Range(0, 6)].SetActive(true);
                                simonSaysOn = false;
                                simonObject.GetComponent<Animator>().SetTrigger("playSimon");
                                users[usernames.IndexOf(username)].GetComponent<UserChat>().GetSimonDiceObject().SetActive(true);
                                GameObject coinObject = Instantiate(MojoPrefab, MojoSpawner.transform);
                                coinObject.GetComponent<IxsatoToMojoController>().SetUser(username);
                                coinObject.GetComponent<IxsatoToMojoController>().SetPointsValue(10);
                            }
                        }
                        // - Free  Style reward (also working with code)
                        else if ((rawMessage.Contains("custom-reward-id=eca38e58-7734-410a-bb5c-4a56ebd4735d") || pMessage.Contains("!freestyle") || pMessage.Contains("!fs")) && simonSaysOn == true)
                        {
                            if (simonSaysOn == true)
                            {
                                freestyleObject.SetActive(true);
                                simonSaysOn = false;
                                simonObject.GetComponent<Animator>().SetTrigger("playSimon");
                                users[usernames.IndexOf(username)].GetComponent<UserChat>().GetSimonDiceObject().SetActive(true);
                                // Freestyle re-enables the first slay for everyone, but leaves
                                // userUsedPerfect unchanged.
                                for (int i = 0; i < userUsedYeah.Count; i++)
                                {
                                    userUsedYeah[i] = false;
                                    users[i].GetComponent<UserChat>().GetEnergyObject().SetActive(true);
                                }
                                // The coin carries the chatter's name and value 10; crediting
                                // happens in IxsatoToMojoController, not here.
                                GameObject coinObject = Instantiate(MojoPrefab, MojoSpawner.transform);
                                coinObject.GetComponent<IxsatoToMojoController>().SetUser(username);
                                coinObject.GetComponent<IxsatoToMojoController>().SetPointsValue(10);
                            }
                        }
                        // - Coin reward
                        else if (rawMessage.Contains("custom-reward-id=a33b2e2c-bfe2-42ac-9cb3-98953b65d87b"))
                        {
                            // Coin reward worth 500, spawned under the 500-point coin spawner.
                            GameObject coinObject = Instantiate(ixsatoToCoinPrefab, ixsatoToCoinSpawner.transform);
                            coinObject.GetComponent<IxsatoToMojoController>().SetUser(username);
                            coinObject.GetComponent<IxsatoToMojoController>().SetPointsValue(500);
                        }


                    }
                    // -

                    // - Personal commands
                    if (pMessage.StartsWith("!"))
                    {
                        // Lowercasing happens after the reward block, so reward commands above
                        // match case-sensitively while "!MOJO" still works here.
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().SetChatInactive();
                        pMessage = pMessage.ToLower();
                        // - !mojo
                        if (pMessage.Contains("!mojo"))
                        {
                            Debug.Log("mojo");
                            // Only switches the counter on; the value it shows is kept current by
                            // the purchase paths and AddPointsToAllActiveUsers.
                            users[usernames.IndexOf(username)].GetComponent<UserChat>().GetMojoText().GetComponent<NumberCounter>().EnableCounter();
                        }
                        // - !total
                        if (pMessage.Contains("!total"))
                        {
                            ShowMessage(username, "Has desbloqueados: " + usersData.GetUserAvatarCount(userDataIndex) + " avatares");
                        }
                    }
                    else
                    {
                        // Plain text leaves the chat bubble active after this pair of calls; no
                        // command handling runs for it.
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().SetChatInactive();
                        users[usernames.IndexOf(username)].GetComponent<UserChat>().SetChatActive();
                    }

                    // -
                    addUser = false;
                }
            }

            // - If user is not in list then create
            if (addUser == true)
            {
                // Runs after the loop so the usernames list is not changed while it is being
                // enumerated.
                NewUser(pMessage, pChatter, rawMessage, chatColor);
            }
            // -

            addUser = true;
        }
    }

    /// <summary>
    /// Second half of an avatar swap: called when the shrink tween completes, it sets the new
    /// sprite and grows the avatar back over 0.6 seconds.
    /// </summary>
    public void ChangeAvatar(List<string> usernames, string username, int avatarIdRand)
    {
        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarObject().GetComponent<Image>().sprite = usersData.avatars[avatarIdRand];
        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarObject().transform.DOScale(1, 0.6f).SetEase(Ease.OutBack);
    }

    /// <summary>
    /// Swaps a pooled card into view by evicting the visible card with the oldest activity stamp; a
    /// card already in a visible slot is left alone.
    /// </summary>
    private void CheckPool(string username)
    {
        if(users[usernames.IndexOf(username)].GetComponent<UserChat>().transform.parent.gameObject == usersPool)
        {
            // Only stamps below this start value can be chosen; if every other card is also in the
            // pool, it stays at 100000, IndexOf returns -1 and the users lookup below throws.
            int lesserNumber = 100000;
            GameObject parent;

            // Picks the lowest stamp among cards not in the pool; for example with stamps [2, 9,
            // 5, 11] and card 3 in the pool, card 0 (stamp 2) is evicted and card 3 takes its
            // slot.
            foreach(int num in messageOrder)
            {
                if(num < lesserNumber)
                {
                    if(users[messageOrder.IndexOf(num)].transform.parent.gameObject != usersPool)
                    {
                        lesserNumber = num;
                    }
                }
            }

            Debug.Log("Lesser number object is: " + messageOrder.IndexOf(lesserNumber).ToString());

            // The slot is captured before the evicted card is moved, because its parent changes on
            // the next line.
            parent = users[messageOrder.IndexOf(lesserNumber)].transform.parent.gameObject;

            // Both parent and world position are set, so each card sits exactly on its new
            // parent's position.
            users[messageOrder.IndexOf(lesserNumber)].transform.parent = usersPool.transform;
            users[messageOrder.IndexOf(lesserNumber)].transform.position = usersPool.transform.position;

            // The chatter takes over the evicted card's slot; the chatter's old parent is the
            // pool, which now holds the evicted card.
            users[usernames.IndexOf(username)].GetComponent<UserChat>().transform.parent = parent.transform;
            users[usernames.IndexOf(username)].GetComponent<UserChat>().transform.position = parent.transform.position;
        }
        
    }
    /// <summary>
    /// Creates a card for a first-time sender, creating a store entry if needed, then appends to
    /// every parallel list and lets CheckPool decide visibility.
    /// </summary>
    private void NewUser(string pMessage, string pChatter, string rawMessage, string chatColor)
    {
        // - Name
        bool userOnDB = false;
        // Stays 0 until a match is found; the last matching store index wins.
        int userDataIndex = 0;
        for (int i = 0; i < usersData.usersCount; i++)
        {
            if (usersData.names[i] == pChatter)
            {
                userOnDB = true;
                userDataIndex = i;
            }
        }
        // New names go to the end of the store, so their index is the count minus one after
        // AddUser, and the save runs immediately.
        if (!userOnDB)
        {
            usersData.AddUser();
            // The index is read after AddUser, so it is the slot that AddUser just created.
            usersData.SetUserName(usersData.GetUsersCount() - 1, pChatter);
            userDataIndex = usersData.GetUsersCount() - 1;
            saveData.Invoke();
        }
        // -

        // - Create user
        //First: Find a empty holder position
        int userCountID = (userCount >= _chattersInScreen) ? _chattersInScreen : userCount;
        // Slot is min(userCount, 6): the first six cards fill holders 0 to 5, and every later card
        // starts in holders[6]; for example the ninth card (userCount 8) also uses slot 6.
        GameObject userObject = Instantiate(userPrefab, usersHolder.holders[userCountID].transform);
        UserChat tempUserChat = userObject.GetComponent<UserChat>();

        // - Check if it is a subscriber
        if (rawMessage.Contains("mod=1"))
        {
            // Same priority as for known chatters: mod, then subscriber, then vip; only the
            // matching badge is changed.
            tempUserChat.GetComponent<UserChat>().GetMODObject().SetActive(true);
        }
        else if (rawMessage.Contains("subscriber=1"))
        {
            tempUserChat.GetComponent<UserChat>().GetSUBObject().SetActive(true);
        }
        else
        {
            tempUserChat.GetComponent<UserChat>().GetSUBObject().SetActive(false);
            if (rawMessage.Contains("vip=1"))
            {
                tempUserChat.GetComponent<UserChat>().GetVIPObject().SetActive(true);
            }
            else
            {
                tempUserChat.GetComponent<UserChat>().GetVIPObject().SetActive(false);
            }
        }
        // - 

        tempUserChat.GetUserBackObject().GetComponent<Image>().color = new Color(System.Convert.ToInt32(chatColor.Substring(0, 2), 16) / 255.0f, System.Convert.ToInt32(chatColor.Substring(2, 2), 16) / 255.0f, System.Convert.ToInt32(chatColor.Substring(4, 2), 16) / 255.0f, 1);
        // The background colour above reads chatColor as hex pairs, so it needs at least six hex
        // characters; for example "FF8000" gives 255/255 = 1, 128/255 ≈ 0.50 and 0, at full alpha.
        Debug.Log("The color is: " + new Color(System.Convert.ToInt32(chatColor.Substring(0, 2), 16), System.Convert.ToInt32(chatColor.Substring(2, 2), 16), System.Convert.ToInt32(chatColor.Substring(4, 2), 16)).ToString());

        //AVATAR
        tempUserChat.GetAvatarObject().GetComponent<Image>().sprite = usersData.avatars[usersData.GetUserAvatar(userDataIndex)];
        tempUserChat.GetMojoText().GetComponent<TextMeshProUGUI>().text = usersData.GetUserPoints(userDataIndex).ToString();
        // -

        tempUserChat.SetChatter(pChatter, pMessage);

        // All five lists are appended together, keeping one shared index per chatter; the stamp is
        // the current message's count.
        usernames.Add(pChatter);
        users.Add(userObject);
        userUsedYeah.Add(false);
        userUsedPerfect.Add(false);
        messageOrder.Add(messageCounter);
        userCount++;
        // Must run after the appends, since CheckPool looks the chatter up by name and reads
        // messageOrder.
        CheckPool(pChatter);
    }
    
    

    /// <summary>
    /// Credits every chatter who has a card, whether it is visible or pooled, by matching card
    /// names against the store and updating each card's counter from the stored total.
    /// </summary>
    public void AddPointsToAllActiveUsers(int points)
    {
        // Shows the particle effect for five seconds; calls that overlap start separate timers,
        // and the first to finish hides the particles.
        mojoCoroutine = StartCoroutine(MojoTimer());

        string rewardedNames = "";
        // Nested name search: each card name is compared with every stored name, so a name stored
        // twice would be credited twice.
        for (int i = 0; i < usernames.Count; i++)
        {
            for (int j = 0; j < usersData.usersCount; j++)
            {
                if (usernames[i] == usersData.GetUserName(j))
                {
                    usersData.AddPointsToUser(j, points);
                    rewardedNames += " " + usersData.GetUserName(j) + ",";
                    // The counter is set from the stored total after adding, so 40 points plus 10
                    // shows 50.
                    users[usernames.IndexOf(usernames[i])].GetComponent<UserChat>().GetMojoText().GetComponent<NumberCounter>().Value = usersData.GetUserPoints(j);
                }
            }
        }
        Debug.Log(points + " of mojos was added to:" + rewardedNames);
    }
    /// <summary>
    /// Turns the mojo particles on, waits five seconds of scaled time, then turns them off.
    /// </summary>
    private IEnumerator MojoTimer()
    {
        mojoParticles.SetActive(true);
        yield return new WaitForSeconds(5);
        mojoParticles.SetActive(false);
    }

    /// <summary>
    /// Shows an emote for ten seconds: the avatar shrinks away, the emote grows in, and afterwards
    /// the emote shrinks and the avatar grows back.
    /// </summary>
    private IEnumerator EmoteTimer(string username, int emoteId)
    {
        // The emote grows only after the avatar's 0.6 second shrink completes, so the two images
        // never show at full size together.
        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarObject().transform.DOScale(0, 0.6f).SetEase(Ease.InBack).OnComplete(() => { users[usernames.IndexOf(username)].GetComponent<UserChat>().GetEmoteObject().transform.DOScale(1, 0.6f).SetEase(Ease.OutBack); });
        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetEmoteObject().GetComponent<Animator>().SetTrigger("change");
        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetEmoteObject().GetComponent<Animator>().SetInteger("emote", emoteId);
        // A new message with an emote during this wait starts a second timer, and the first
        // timer's ending still runs after its own ten seconds.
        yield return new WaitForSeconds(10);
        // The index is looked up again here; this is valid because the lists only ever grow.
        users[usernames.IndexOf(username)].GetComponent<UserChat>().GetEmoteObject().transform.DOScale(0, 0.6f).SetEase(Ease.InBack).OnComplete(() => { users[usernames.IndexOf(username)].GetComponent<UserChat>().GetAvatarObject().transform.DOScale(1, 0.6f).SetEase(Ease.OutBack); });
    }

    /// <summary>
    /// Writes the text into the chatter's own card and makes it visible; the text must be set first
    /// so the card does not show stale text.
    /// </summary>
    private void ShowMessage(string username, string error)
    {
        users[usernames.IndexOf(username)].GetComponent<UserChat>().SetError(error);
        users[usernames.IndexOf(username)].GetComponent<UserChat>().SetErrorActive();
    }

    /// <summary>
    /// Shows the numeric id of the avatar just chosen on the chatter's card.
    /// </summary>
    private void SetAvatarIDLabel(string username, int id)
    {
        users[usernames.IndexOf(username)].GetComponent<UserChat>().SetId(id);
        users[usernames.IndexOf(username)].GetComponent<UserChat>().SetIdActive();
    }
}
