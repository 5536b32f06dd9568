/*
 * Drives the registration popup. Input is validated locally, and the username is checked against
 * the users collection. A new user document with a hashed password is inserted, and then the
 * account is signed in through the same challenge-and-login flow the login popup uses. Each
 * failure point restores the button and shows its own message.
 */
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class MenuUserRegister : MonoBehaviour
{
    [SerializeField] Button buttonRegister;
    [SerializeField] Button buttonClose;
    [SerializeField] Button buttonLogin;
    [SerializeField] TMP_InputField inputUsername;
    [SerializeField] TMP_InputField inputPassword;
    [SerializeField] TextMeshProUGUI textError;
    [SerializeField] GameObject textRegister;
    [SerializeField] GameObject iconLoading;
    [SerializeField] GameObject menuLogin;

    /// <summary>
    /// 4 to 15 ASCII letters or digits only. "ab12" passes, while "abc" (too short) and "user_1"
    /// (underscore) fail.
    /// </summary>
    private const string UsernamePattern = @"^[a-zA-Z0-9]{4,15}$";
    /// <summary>
    /// The lookaheads require one uppercase letter and one digit somewhere, and the character class
    /// limits the set and sets a length of at least six. "Secret1" passes, "secret1" fails for lack
    /// of an uppercase letter, and "Sec1" fails on length.
    /// </summary>
    private const string PasswordPattern = @"^(?=.*[A-Z])(?=.*[0-9])[A-Za-z0-9!@#$%^&*.]{6,}$";

    private void Start()
    {
        buttonRegister.onClick.AddListener(RegisterPressed);
        buttonClose.onClick.AddListener(CloseWindow);
        buttonLogin.onClick.AddListener(OpenLogin);
    }

    private void OnEnable()
    {
        transform.localScale = new Vector3(0f, 0f, 0f);

        transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);

        inputUsername.text = null;
        inputPassword.text = null;

        textError.text = "";
    }

    void RegisterPressed()
    {
        if(string.IsNullOrEmpty(inputUsername.text) || string.IsNullOrEmpty(inputPassword.text))
        {
            textError.text = "Please fill in all fields.";
            return;
        }

        if(!Regex.IsMatch(inputUsername.text, UsernamePattern))
        {
            textError.text = "Invalid username.";
            return;
        }

        if (!Regex.IsMatch(inputPassword.text, PasswordPattern))
        {
            textError.text = "Invalid password. Make sure your password: \nIncludes at least one number. \nIncludes at least one uppercase letter.\nHas a minimum length of 6 characters";
            return;
        }

        textRegister.SetActive(false);
        iconLoading.SetActive(true);
        buttonRegister.interactable = false;
        textError.text = "";

        // Not awaited; async void runs until its first await and then returns here.
        TryRegister();
    }

    public async void TryRegister()
    {
        try
        {
            var filterLogin = Builders<BsonDocument>.Filter.Eq("username", inputUsername.text);

            bool userExists = await DatabaseMongoDB.current.usersCollection.Find(filterLogin).AnyAsync();
            if (userExists)
            {
                textError.text = "This user already exists, try another username.";
                textRegister.SetActive(true);
                iconLoading.SetActive(false);
                buttonRegister.interactable = true;
                return;
            }
            else
            {
                // The nested try separates insert failures, shown as "Registration failed", from
                // failures of the existence query, caught below as a connection error.
                try
                {
                    // Only the hash is stored. The plain text is still passed to SignInCoroutine
                    // below, because the login request takes the raw password.
                    string hashedPassword = StateDataController.HashPassword(inputPassword.text);

                    UserData newUser = new UserData()
                    {
                        username = inputUsername.text,
                        password = hashedPassword,
                        type = "normal",
                        status = "active",
                        pictureurl = "",
                        dancerofweek = false
                    };

                    // The existence check reads untyped BsonDocuments through usersCollection, but
                    // the insert goes through a typed UserData collection fetched by the name
                    // "Users".
                    await DatabaseMongoDB.current.database.GetCollection<UserData>("Users").InsertOneAsync(newUser);
                    Debug.Log("Data inserted successfully!");

                    textRegister.SetActive(true);
                    iconLoading.SetActive(false);
                    buttonRegister.interactable = true;
                    StartCoroutine(SignInCoroutine(inputUsername.text, inputPassword.text));
                }
                catch (System.Exception e)
                {
                    Debug.Log(e);
                    textError.text = "Registration failed. Please try again.";
                    textRegister.SetActive(true);
                    iconLoading.SetActive(false);
                    buttonRegister.interactable = true;
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex);
            textError.text = "Could not connect to server.";
            textRegister.SetActive(true);
            iconLoading.SetActive(false);
            buttonRegister.interactable = true;
        }
    }

    /// <summary>
    /// Both error callbacks do nothing, so any failure is seen only as signedIn still false. The
    /// account then stays created while the window shows a login error. The button was already
    /// re-enabled before this coroutine started.
    /// </summary>
    private System.Collections.IEnumerator SignInCoroutine(string username, string password)
    {
        JDAuthManager.ChallengeResponse challenge = null;
        bool signedIn = false;
        yield return StartCoroutine(JDAuthManager.GetChallengeCoroutine(cr => challenge = cr, err => { }));
        if (challenge != null)
        {
            int secret = JDAuthManager.ComputeSecret(JDAuthManager.EvaluateEquation(challenge.equation));
            yield return StartCoroutine(JDAuthManager.LoginCoroutine(username, password, challenge.challenge_id, secret,
                lr => { JDAuthManager.SaveTokens(lr.session_token, lr.refresh_token, System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + lr.expires_in); signedIn = true; },
                err => { }));
        }
        if (!signedIn)
        {
            textError.text = "Login failed. Please try again.";
            yield break;
        }
        // Runs the same post-login steps as the login popup: store the username, save, refresh
        // user info, show the welcome popup and close.
        OnRegistration(username);
    }

    void OnRegistration(string username)
    {
        DBManager.username = username;
        SaveDataJSON.SavePlayerData();
        MenuEvents.current.DoCheckUserInfo();
        MenuEvents.current.DoOpenPopUp("user-welcome");
        CloseWindow();
    }

    void CloseWindow()
    {
        transform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }

    void OpenLogin()
    {
        transform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            menuLogin.SetActive(true);
        });
    }
}
