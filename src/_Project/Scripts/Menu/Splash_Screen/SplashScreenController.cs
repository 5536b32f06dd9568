/*
 * Runs the splash screen: while enabled it loops scale animations on the logo and on the coach and
 * background layers, and waits for the Enter action or a logo click. Either one shows the loading
 * indicators and asks MenuEvents to reload songs and song packs. When the song packs report
 * loaded, it opens the welcome menu if there are no saved profiles and the connection-info menu
 * otherwise. User data events switch between the login and user buttons and between the normal and
 * VIP look. Start also runs a connection check and stores the result in StateDataController.
 */
using Coffee.UIEffects;
using DG.Tweening;
using Lean.Localization;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class SplashScreenController : MonoBehaviour
{
    [Header("Enter enables:")]
    [SerializeField] private string openMenu;

    [SerializeField] private Button buttonLogo;
    [SerializeField] private Button buttonLogin;
    [SerializeField] private Button buttonUser;

    [SerializeField] private GameObject iconLoading;
    [SerializeField] private GameObject textLoading;
    [SerializeField] private GameObject textStart;

    [SerializeField] private TextMeshProUGUI textVersion;

    [SerializeField] private LeanToken tokenVersion;

    [Header("Popup VIP")]
    [SerializeField] private GameObject dialogWindowsInfo;

    [SerializeField] private GameObject windowLogin;

    [SerializeField] private Transform fullscreenPopupsPanel;

    [SerializeField] private Transform coach0;
    [SerializeField] private Transform coach1;
    [SerializeField] private Transform coach2;

    [SerializeField] private Transform backgroundBack;
    [SerializeField] private Transform backgroundFront;

    [SerializeField] private AudioClip logoutSound;

    [Header("Loacalization")]

    [Header("VIP Screen")]
    [SerializeField] private Image logoBack;
    [SerializeField] private Sprite logoBackNormal;
    [SerializeField] private Sprite logoBackVIP;

    [SerializeField] private Image diagonalLeft;
    [SerializeField] private Image diagonalRight;

    [SerializeField] private GameObject wulfVIP;
    [SerializeField] private GameObject badgeVIP;

    private Sequence charactersLoop;
    private Sequence logoWiggleLoop;

    public JDRControls gameControls;

    private InputAction keyStart;

    private const bool isVIPBuild = false;

    private void Awake()
    {
        // Created in Awake because OnEnable runs before Start and reads gameControls.Player.Enter.
        gameControls = new JDRControls();
    }

    /// <summary>
    /// Async void so it can await the connection check; until that check finishes,
    /// hasServerConnection keeps whatever value it had before.
    /// </summary>
    private async void Start()
    {
        // Both account buttons start hidden, and UpdateUserData shows one of them once user data
        // arrives.
        buttonLogin.gameObject.SetActive(false);
        buttonUser.gameObject.SetActive(false);

        // Puts the app version into the localization token, then refreshes translations so text
        // that uses the token shows it.
        tokenVersion.SetValue(UnityEngine.Application.version);
        LeanLocalization.UpdateTranslations(true);

        buttonLogo.onClick.AddListener(LoadMenu);

        buttonLogin.onClick.AddListener(OpenLoginWindow);

        StateDataController.hasServerConnection = await GlobalFunctions.CheckInternetConnectionAsync("https://dance-portal.example", 5);
    }

    private void OpenLoginWindow()
    {
        MenuEvents.current.DoOpenPopUp("login");
    }

    /// <summary>
    /// Runs on onLoadUserData. Because || short-circuits, the VIP lookup is awaited only for
    /// logged-in users; logged-out and non-VIP users get the normal colours and logo, and VIP users
    /// get the VIP colours, wulfVIP, the badge and the VIP logo.
    /// </summary>
    private async void UpdateUserData()
    {
        if (!DBManager.LoggedIn || !await CheckForVipStatus())
        {
            // Here the user is either logged out, which shows the login button, or logged in
            // without VIP, which shows the user button.
            buttonLogin.gameObject.SetActive(!DBManager.LoggedIn);
            buttonUser.gameObject.SetActive(DBManager.LoggedIn);

            diagonalLeft.color = new Color(0.6588f, 1f, 0.1098f);
            diagonalRight.color = new Color(0.6588f, 1f, 0.1098f);
            wulfVIP.SetActive(false);
            badgeVIP.SetActive(false);
            logoBack.sprite = logoBackNormal;
        }
        else
        {
            buttonLogin.gameObject.SetActive(false);
            buttonUser.gameObject.SetActive(true);

            diagonalLeft.color = new Color(1f, 0.698f, 0.1098f);
            diagonalRight.color = new Color(1f, 0.698f, 0.1098f);
            wulfVIP.SetActive(true);
            badgeVIP.SetActive(true);
            logoBack.sprite = logoBackVIP;
        }
    }

    private void OnDestroy()
    {
    }

    private void OnEnable()
    {
        // Each subscription has a matching removal in OnDisable, so a disabled splash does not
        // react to user data or song pack events.
        MenuEvents.current.onLoadUserData += UpdateUserData;
        MenuEvents.current.onLoadedSongPacks += OpenMenu;

        GlobalCallbacks.SetOnStartServer();

        // Enter and the logo click both end up in LoadMenu, which calls EnterGame.
        keyStart = gameControls.Player.Enter;

        keyStart.Enable();
        keyStart.performed += StartGame;

        // Scale is reset before the loop is built, because killing the loop in OnDisable leaves
        // the logo at whatever scale it had reached.
        buttonLogo.gameObject.transform.localScale = new Vector2(1f, 1f);

        logoWiggleLoop = DOTween.Sequence();

        // One cycle is 10 s up to 1.2 and 10 s back to 1, and SetLoops(-1) repeats it until Kill.
        logoWiggleLoop.Append(buttonLogo.gameObject.transform.DOScale(1.2f, 10).SetEase(Ease.InOutSine));
        logoWiggleLoop.Append(buttonLogo.gameObject.transform.DOScale(1f, 10).SetEase(Ease.InOutSine));
        logoWiggleLoop.SetLoops(-1);

        // Join runs each tween alongside the preceding Append, so all five layers grow together
        // for 10 s, hold for 2 s, shrink for 10 s and hold for 2 s, which makes a 24 s cycle.
        // coach2 and the back background grow less than the others, so the layers shift against
        // each other.
        charactersLoop = DOTween.Sequence();
        charactersLoop.Append(coach0.DOScale(1.1f, 10).SetEase(Ease.InOutSine));
        charactersLoop.Join(coach1.DOScale(1.1f, 10).SetEase(Ease.InOutSine));
        charactersLoop.Join(coach2.DOScale(1.075f, 10).SetEase(Ease.InOutSine));
        charactersLoop.Join(backgroundFront.DOScale(1.1f, 10).SetEase(Ease.InOutSine));
        charactersLoop.Join(backgroundBack.DOScale(1.05f, 10).SetEase(Ease.InOutSine));
        charactersLoop.AppendInterval(2);
        charactersLoop.Append(coach0.DOScale(1f, 10).SetEase(Ease.InOutSine));
        charactersLoop.Join(coach1.DOScale(1f, 10).SetEase(Ease.InOutSine));
        charactersLoop.Join(coach2.DOScale(1f, 10).SetEase(Ease.InOutSine));
        charactersLoop.Join(backgroundFront.DOScale(1f, 10).SetEase(Ease.InOutSine));
        charactersLoop.Join(backgroundBack.DOScale(1f, 10).SetEase(Ease.InOutSine));
        charactersLoop.AppendInterval(2);
        charactersLoop.SetLoops(-1);

        TransitionEvents.current.DoTransitionEnd();
    }

    private void StartGame(InputAction.CallbackContext context)
    {
        LoadMenu();
    }

    private void OnDisable()
    {
        // Killing stops the endless loops, and OnEnable builds new ones on each enable.
        logoWiggleLoop.Kill();

        charactersLoop.Kill();

        // Without this removal, every re-enable would add another StartGame handler, and one Enter
        // press would start the game several times.
        keyStart.performed -= StartGame;
        keyStart.Disable();

        MenuEvents.current.onLoadedSongPacks -= OpenMenu;
        MenuEvents.current.onLoadUserData -= UpdateUserData;
    }

    private async void LoadMenu()
    {
        EnterGame();
    }

    /// <summary>
    /// The dialog must carry an AudioSource, because GetComponent gives null otherwise; the login
    /// window opens only when nobody is logged in.
    /// </summary>
    private void ConfirmWindowLogin(DialogWindowComponent dialog)
    {
        dialog.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();

        if (DBManager.LoggedIn == false) windowLogin.SetActive(true);
    }

    /// <summary>
    /// Awaits a fresh info fetch first, so playerType and isDancerOfTheWeek are current when they
    /// are read. The user counts as VIP if the type is vip, helper or crew, or if isDancerOfTheWeek
    /// is set whatever the type; any other type without that flag returns false.
    /// </summary>
    private async Task<bool> CheckForVipStatus()
    {
        await UserDataHandler.current.TryGetInfo();

        bool isVip;
        if (DBManager.playerType == "vip" || DBManager.playerType == "helper" || DBManager.playerType == "crew") isVip = true;
        else isVip = false;
        if (DBManager.isDancerOfTheWeek) isVip = true;
        return isVip;
    }

    private void EnterGame()
    {
        // Swaps the start prompt for the loading indicators. The menu opens later through
        // onLoadedSongPacks, not here.
        iconLoading.SetActive(true);
        textLoading.SetActive(true);
        textStart.SetActive(false);

        MenuEvents.current.ReloadSongs();
        MenuEvents.current.ReloadSongPacks();
    }

    private void OpenMenu()
    {
        GoToMenu();
    }

    private void GoToMenu()
    {
        // Zero profiles leads to the welcome menu, and one or more leads to connection-info.
        int profileCount = DataPersistanceManager.instance.GetAllProfilesGameData().Count;

        if (profileCount == 0)
        {
            MenuEvents.current.DoGoMenu("welcome", "");
        }
        else
        {
            MenuEvents.current.DoGoMenu("connection-info", "");
        }
    }
}
