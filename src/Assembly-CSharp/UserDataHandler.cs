/*
 * Keeps one persistent session handler that restores saved settings, validates the login and
 * reacts to menu events. Start copies the save file into DBManager, then runs three coroutines
 * side by side: refresh-then-validate, a user-data load event one frame later, and a token check
 * every 300 seconds. TryGetInfo fills DBManager from the validation response and the users
 * collection, or logs out on a banned, inactive or failed session. LogOut clears DBManager, the
 * tokens and the save file.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;
using UnityEngine;

public class UserDataHandler : MonoBehaviour
{
    private void Awake()
    {
        // The first instance is kept and later copies destroy their whole GameObject.
        // DontDestroyOnLoad on the component keeps its GameObject across scene loads.
        if (UserDataHandler.current != null)
        {
            UnityEngine.Object.Destroy(base.gameObject);
            return;
        }
        UserDataHandler.current = this;
        UnityEngine.Object.DontDestroyOnLoad(this);
    }

    private void Start()
    {
        this.audioSource = base.GetComponent<AudioSource>();
        // MenuEvents.current must exist by Start. A duplicate destroyed in Awake never reaches
        // Start, so its OnDestroy removes handlers it never added, which does nothing.
        MenuEvents.current.onCheckUserInfo += new Action(this.CheckUserData);
        MenuEvents.current.OnShowVipMessage += new Action<string>(this.ShowVipMessage);
        PlayerData playerData = SaveDataJSON.LoadPlayerData();
        DBManager.shareScores = playerData.shareScores;
        DBManager.showMature = playerData.showMature;
        // The saved username is applied only when stored tokens load; the share and mature flags
        // are restored either way.
        if (JDAuthManager.LoadTokens() && !string.IsNullOrEmpty(playerData.username))
        {
            DBManager.username = playerData.username;
        }
        base.StartCoroutine(this.RefreshAndCheckUserData());
        base.StartCoroutine(this.UpdateUserData());
        base.StartCoroutine(this.TokenRefreshScheduler());
    }

    private IEnumerator UpdateUserData()
    {
        yield return new Unity.VisualScripting.WaitForNextFrameUnit();
        MenuEvents.current.DoLoadUserData();
        yield break;
    }

    private IEnumerator RefreshAndCheckUserData()
    {
        if (DBManager.LoggedIn && JDAuthManager.IsTokenExpiringSoon())
        {
            // Refreshes first only when logged in with a token close to expiry, and ignores the
            // result. CheckUserData then validates either way.
            yield return base.StartCoroutine(JDAuthManager.RefreshCoroutine(delegate (bool success) { }));
        }
        this.CheckUserData();
    }

    private IEnumerator TokenRefreshScheduler()
    {
        while (true)
        {
            // Checks every 300 seconds. A needed refresh is awaited inside the loop, so the next
            // wait starts only after it ends. A failure is only logged.
            yield return new WaitForSeconds(300f);
            if (DBManager.LoggedIn)
            {
                if (JDAuthManager.IsTokenExpiringSoon())
                {
                    yield return base.StartCoroutine(JDAuthManager.RefreshCoroutine(delegate (bool success)
                    {
                        if (!success)
                        {
                            Debug.Log("Token refresh failed; session may expire.");
                        }
                    }));
                }
            }
        }
    }

    private void OnDestroy()
    {
        MenuEvents.current.onCheckUserInfo -= new Action(this.CheckUserData);
        MenuEvents.current.OnShowVipMessage -= new Action<string>(this.ShowVipMessage);
    }

    /// <summary>
    /// Callers, including the menu event, cannot await this, and the access result from TryGetInfo
    /// is discarded.
    /// </summary>
    public async void CheckUserData()
    {
        if (DBManager.LoggedIn)
        {
            await this.TryGetInfo();
        }
    }

    private void ShowVipMessage(string type)
    {
        string message = "";
        DialogWindowComponent dialog = UnityEngine.Object.Instantiate<GameObject>(this.dialogWindowsVip, this.fullscreenPopupsPanel).GetComponent<DialogWindowComponent>();
        // The type picks the text: song, menu or reward, each with a logged-in and a logged-out
        // wording. Any other value leaves the message empty, while the dialog still opens and the
        // sound still plays.
        switch (type)
        {
            case "song":
                if (DBManager.LoggedIn)
                {
                    message = "This song is exclusive for VIP members of JDEXE, support the project to get VIP.";
                }
                else
                {
                    message = "This song is exclusive for VIP members of JDEXE, please login on a VIP account to be able to download.";
                }
                break;
            case "menu":
                if (DBManager.LoggedIn)
                {
                    message = "This menu is exclusive for VIP members of JDEXE, support the project to get VIP.";
                }
                else
                {
                    message = "This menu is exclusive for VIP members of JDEXE, please login on a VIP account to be able to use it.";
                }
                break;
            case "reward":
                if (DBManager.LoggedIn)
                {
                    message = "This reward is exclusive for VIP members of JDEXE, support the project to get VIP.";
                }
                else
                {
                    message = "This reward is exclusive for VIP members of JDEXE, please login on a VIP account to be able to use it.";
                }
                break;
        }
        dialog.textMessage.text = message;
        dialog.buttonConfirm.onClick.AddListener(delegate ()
        {
            this.ConfirmWindow(dialog);
        });
        base.GetComponent<AudioSource>().PlayOneShot(this.logoutSound);
    }

    private void ConfirmWindow(DialogWindowComponent dialog)
    {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    public async Task<bool> TryGetInfo()
    {
        bool giveAccess = false;
        if (!DBManager.LoggedIn)
        {
            return false;
        }
        bool done = false;
        // Validation reports through callbacks inside a coroutine. The done flag links it to this
        // async method, which polls it below. Banned or inactive accounts are logged out and shown
        // the matching message.
        base.StartCoroutine(JDAuthManager.ValidateCoroutine(async delegate (JDAuthManager.ValidateResponse vr)
        {
            if (vr.status == "banned" || vr.status == "inactive")
            {
                this.LogOut();
                this.solbeVelMessageWindow.SetActive(true);
                this.solbeVelMessageWindow.GetComponent<SolbeVelMessageWindow>().SetText(vr.status == "banned" ? "Account access denied: \r\n You have been banned for disruptive behaviour." : "Account access denied: \r\n Your account is inactive.");
                giveAccess = false;
                done = true;
                return;
            }
            DBManager.username = vr.username;
            DBManager.playerType = vr.role;
            // The callback is async, so control goes back to the validator at this await. done is
            // set only after this query finishes and the profile icon is updated.
            BsonDocument user = await DatabaseMongoDB.current.usersCollection.Find(Builders<BsonDocument>.Filter.Eq("username", vr.username)).FirstAsync();
            DBManager.profileImageName = user.GetElement("pictureurl").Value.ToString();
            DBManager.isDancerOfTheWeek = user.GetElement("dancerofweek").Value.ToBoolean();
            this.iconProfile.GetComponent<ButtonMyProfile>().SetProfileImage();
            giveAccess = true;
            done = true;
        }, delegate (string err)
        {
            Debug.Log("Session validation failed: " + err);
            this.LogOut();
            this.solbeVelMessageWindow.SetActive(true);
            this.solbeVelMessageWindow.GetComponent<SolbeVelMessageWindow>().SetText("Account not found. \r\n Your session has been closed");
            done = true;
        }));
        // Polls every 100 ms while done is false, for about 10 s: timeout loses 0.1 per pass, so
        // roughly 100 passes. On timeout it returns giveAccess as it stands, which is false unless
        // the success branch already set it.
        for (float timeout = 10f; !done && timeout > 0f; timeout -= 0.1f)
        {
            await Task.Delay(100);
        }
        return giveAccess;
    }

    /// <summary>
    /// Resets every DBManager field that Start and TryGetInfo set, clears tokens, plays the logout
    /// clip and fires the user-data load event.
    /// </summary>
    public void LogOut()
    {
        DBManager.shareScores = false;
        DBManager.username = null;
        DBManager.showMature = false;
        DBManager.playerType = null;
        DBManager.profileImageName = null;
        DBManager.isDancerOfTheWeek = false;
        JDAuthManager.ClearTokens();
        // With the file gone, a later LoadPlayerData finds nothing and builds PlayerData from the
        // DBManager values just cleared.
        SaveDataJSON.DeleteSaveData();
        this.audioSource.clip = this.audioLogout;
        this.audioSource.Play();
        MenuEvents.current.DoLoadUserData();
    }

    public static UserDataHandler current;

    [SerializeField]
    private AudioClip audioLogout;

    private AudioSource audioSource;

    [SerializeField]
    private GameObject solbeVelMessageWindow;

    [SerializeField]
    private GameObject iconProfile;

    [Header("Popup VIP")]
    [SerializeField]
    private GameObject dialogWindowsVip;

    [SerializeField]
    private Transform fullscreenPopupsPanel;

    [SerializeField]
    private AudioClip logoutSound;
}
