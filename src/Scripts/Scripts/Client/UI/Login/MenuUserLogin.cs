/*
 * Drives the login popup. A press disables the button and shows a loading icon, then runs a
 * coroutine in two steps. First it fetches a challenge equation and solves it into a numeric
 * secret. Then it sends the credentials with that challenge id and secret. On success the
 * coroutine saves the session tokens and username, notifies the menus and closes the window. On
 * failure ShowError puts a message up and restores the button.
 */
using System;
using System.Collections;
using MongoDB.Bson;
using MongoDB.Driver;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class MenuUserLogin : MonoBehaviour
{
    [SerializeField] Button buttonLogin;
    [SerializeField] Button buttonClose;
    [SerializeField] Button buttonRegister;
    [SerializeField] TMP_InputField inputUsername;
    [SerializeField] TMP_InputField inputPassword;
    [SerializeField] TextMeshProUGUI textError;
    [SerializeField] GameObject textLogin;
    [SerializeField] GameObject iconLoading;
    [SerializeField] GameObject menuRegister;

    private void Start()
    {
        buttonLogin.onClick.AddListener(LoginPressed);
        buttonClose.onClick.AddListener(CloseWindow);
        buttonRegister.onClick.AddListener(OpenRegister);
    }

    private void OnEnable()
    {
        // Scale starts at zero so each opening pops in with OutBack. The fields are cleared so no
        // earlier input stays visible.
        transform.localScale = new Vector3(0f, 0f, 0f);

        transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);

        inputUsername.text = null;
        inputPassword.text = null;

        textError.text = "";
    }

    void LoginPressed()
    {
        textLogin.SetActive(false);
        iconLoading.SetActive(true);
        buttonLogin.interactable = false;
        textError.text = "";

        StartCoroutine(TryLoginCoroutine(inputUsername.text, inputPassword.text));
    }

    /// <summary>
    /// The callbacks only write these locals. The checks after each yield return read them, and
    /// that works because yield return on StartCoroutine resumes only once the inner coroutine has
    /// finished.
    /// </summary>
    private System.Collections.IEnumerator TryLoginCoroutine(string username, string password)
    {
        // 1. Get challenge
        string challengeId = null;
        int secret = 0;
        bool challengeFailed = false;
        string challengeError = null;

        yield return StartCoroutine(JDAuthManager.GetChallengeCoroutine(
            cr =>
            {
                try
                {
                    double answer = JDAuthManager.EvaluateEquation(cr.equation);
                    secret = JDAuthManager.ComputeSecret(answer);
                    challengeId = cr.challenge_id;
                    // Logs the solve chain to the debug overlay: equation text, evaluated answer,
                    // then derived secret.
                    JDDebugOverlay.Log("Equation: \"" + cr.equation + "\" → " + answer + " → secret=" + secret);
                }
                catch (Exception e)
                {
                    challengeFailed = true;
                    challengeError = "Challenge solve error: " + e.Message;
                    JDDebugOverlay.LogError("solve", e.Message);
                }
            },
            err =>
            {
                challengeFailed = true;
                challengeError = "Could not connect to server.";
            }));

        if (challengeFailed)
        {
            ShowError(challengeError);
            yield break;
        }

        // 2. Login
        bool loginFailed = false;
        string loginError = null;

        // The challenge id and secret must come from the step just above, so this request is only
        // sent after the challenge step succeeds.
        yield return StartCoroutine(JDAuthManager.LoginCoroutine(username, password, challengeId, secret,
            loginResponse =>
            {
                // Converts a relative lifetime into an absolute Unix time. With expires_in 3600,
                // expiry is one hour from now in seconds.
                long expiresAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + loginResponse.expires_in;
                JDAuthManager.SaveTokens(loginResponse.session_token, loginResponse.refresh_token, expiresAt);

                DBManager.username = username;
                SaveDataJSON.SavePlayerData();
                MenuEvents.current.DoCheckUserInfo();
                MenuEvents.current.DoOpenPopUp("user-welcome");
                // On success the window closes from inside the callback, and loginFailed stays
                // false, so no error is shown afterwards.
                CloseWindow();
            },
            err =>
            {
                loginFailed = true;
                // Order matters. A server message mentioning both "banned" and "password" is
                // reported as a suspension. A null error falls through to the generic message.
                if (err != null && (err.Contains("suspended") || err.Contains("banned")))
                {
                    loginError = "Your account has been suspended or banned.";
                }
                else if (err != null && (err.Contains("credentials") || err.Contains("password") || err.Contains("username")))
                {
                    loginError = "Incorrect username or password.";
                }
                else
                {
                    loginError = "Login failed. Please try again.";
                }
            }));

        if (loginFailed)
        {
            ShowError(loginError);
        }
    }

    void ShowError(string message)
    {
        textError.text = message;
        textLogin.SetActive(true);
        iconLoading.SetActive(false);
        buttonLogin.interactable = true;
    }

    /// <summary>
    /// Restores the button state before the scale-out so the next opening starts interactive.
    /// </summary>
    void CloseWindow()
    {
        textLogin.SetActive(true);
        iconLoading.SetActive(false);
        buttonLogin.interactable = true;

        transform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }

    void OpenRegister()
    {
        transform.DOScale(0f, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            menuRegister.SetActive(true);
        });
    }
}
