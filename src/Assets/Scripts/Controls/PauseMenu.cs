/*
 * Toggles the in-song pause overlay from the Pause input action or MenuEvents.onPause, and offers
 * exit, restart, next-song and stop actions from it. Pause shows the overlay, picks which buttons
 * are visible for the current activity and raises GameEvents.Pause. Resume shrinks the overlay
 * away and raises GameEvents.Resume. The paused flag is static, so every PauseMenu shares it.
 * Restart, NextSong and StopGameplay each tear down playback the same way before moving to their
 * next screen.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Video;

public class PauseMenu : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares the state and it outlives a recreated component. Only Pause
    /// and Resume change it.
    /// </summary>
    private static bool GameIsPaused;
    private InputAction keyPause;

    public JDRControls gameControls;

    public GameObject pauseMenuUI;
    [SerializeField]
    private GameObject gameUi;
    [SerializeField]
    private GameObject videoImage;
    [SerializeField]
    private GameObject coachSelection;
    [SerializeField]
    private GameObject menuObject;
    [SerializeField]
    private VideoPlayer videoPlayer;
    [SerializeField]
    private AudioSource musicPlayer;
    [SerializeField]
    private Button buttonExit;
    [SerializeField]
    private GameObject buttonChangeSong;
    [SerializeField]
    private GameObject buttonNext;
    [SerializeField]
    private GameObject buttonRestart;

    private void Start()
    {
        buttonExit.onClick.AddListener(ExitGame);
    }

    void Awake()
    {
        // Created in Awake because OnEnable, which runs right after Awake, reads
        // gameControls.Player.Pause.
        gameControls = new JDRControls(); 
    }

    void ExitGame()
    {
        string message = "Are you sure you want to exit?";
        // ConfirmExit and CloseWindow receive the dialog instance. When a dialog is present, each
        // plays the dialog's AudioSource before closing it.
        PopupsHandler.current.ShowConfirmWindow(message, "Exit Game", "Cancel", ConfirmExit, CloseWindow);

    }

    void ConfirmExit(DialogWindowComponent dialog) {
        if(dialog != null)
        {
            dialog.gameObject.GetComponent<AudioSource>().Play();
            dialog.CloseWindow();
        }        
        Application.Quit();

    }

    void CloseWindow(DialogWindowComponent dialog) {
        dialog.gameObject.GetComponent<AudioSource>().Play();
        dialog.CloseWindow();
    }

    void OnEnable()
    {
        keyPause =  gameControls.Player.Pause;
        
        keyPause.Enable();
        keyPause.performed += ShowMenu;
        MenuEvents.current.onPause += PerformPause;
        MenuEvents.current.OnStopGameplay += StopGameplay;
    }

    void OnDisable()
    {
        MenuEvents.current.onPause -= PerformPause;
        keyPause.performed -= ShowMenu;
        MenuEvents.current.OnStopGameplay -= StopGameplay;

    }

    void OnDestroy()
    {
        keyPause.Disable();
    }

    /// <summary>
    /// The callback context is ignored. The key press takes the same path as MenuEvents.onPause.
    /// </summary>
    void ShowMenu(InputAction.CallbackContext context)
    {
        PerformPause();
    }

    void PerformPause()
    {
        // Pause requests outside a playing song are ignored, so the overlay cannot open in menus.
        if(StateDataController.isPlayingSong)
        {
            if (GameIsPaused)
            {
                Resume();
            }
            else
            {
                Pause();
            }
        }
    }

    public void Resume()
    {
        EventSystem.current.SetSelectedGameObject(null);

        Sequence joinSequence = DOTween.Sequence();
        // The overlay is deactivated only after the 0.3 s shrink finishes. The game resume, cursor
        // hiding and flag reset all happen immediately.
        joinSequence.Append(pauseMenuUI.transform.DOScale(0f,0.3f).SetEase(Ease.InBack));
        joinSequence.AppendCallback(()=> 
        {
            pauseMenuUI.SetActive(false);
        });

        GameEvents.current.Resume();
        MenuEvents.current.DoShowCursor(false);
        GameIsPaused = false;
    }

    public void Pause()
    {
        EventSystem.current.SetSelectedGameObject(null);
        pauseMenuUI.SetActive(true);

        // Normal play offers Restart and Change Song. Non-stop shuffle hides both and decides Next
        // from the played count. Any activity without a case keeps whatever buttons were last set.
        switch(StateDataController.selectedActivity)
        {
            case EnumIds.Activity.Normal:
                buttonRestart.SetActive(true);
                buttonChangeSong.SetActive(true);
                buttonNext.SetActive(false);
            break;
            case EnumIds.Activity.NonStopShuffle:
                buttonRestart.SetActive(false);
                buttonChangeSong.SetActive(false);
                // With 5 songs, Next is hidden only when exactly 4 songs are recorded as played.
                // NextSong adds the current song to that list.
                if(StateDataController.nonStopShufflePlayed.Count != (StateDataController.songs.Count -1))
                {
                    buttonNext.SetActive(true);
                }
                else
                {
                    buttonNext.SetActive(false);
                }

            break;
        }
        GameEvents.current.Pause();
        MenuEvents.current.DoShowCursor(true);
        GameIsPaused = true;
        
    }

    public void Restart()
    {
        // LeaveGameplay runs Resume first, so the paused flag is cleared before coach selection
        // opens.
        LeaveGameplay();
        coachSelection.GetComponent<CoachSelectionController>().playPreview = true;
        coachSelection.SetActive(true);

        coachSelection.GetComponent<CoachSelectionController>().LoadSongData(StateDataController.songNameCode);
        menuObject.SetActive(true);
        MenuEvents.current.DoShowCursor(true);

    }

    private void LeaveGameplay()
    {
        StateDataController.menuCommand = "";
        EventSystem.current.SetSelectedGameObject(null);
        Resume();
        gameUi.SetActive(false);
        videoImage.SetActive(false);
        videoPlayer.Stop();
        musicPlayer.Stop();
    }

    public void NextSong()
    {
        LeaveGameplay();
        // The finished song is recorded before the activity restarts, so the Next-button check in
        // Pause counts it.
        StateDataController.nonStopShufflePlayed.Add(StateDataController.songNameCode);
        Debug.Log("ADDED: " + StateDataController.songNameCode);
        MenuEvents.current.DoShowCursor(true);
        MenuEvents.current.DoStartActivity(EnumIds.Activity.NonStopShuffle);
    }

    /// <summary>
    /// Does the same teardown as LeaveGameplay and also shows the cursor. It runs when
    /// MenuEvents.OnStopGameplay fires.
    /// </summary>
    private void StopGameplay()
    {
        StateDataController.menuCommand = "";
        EventSystem.current.SetSelectedGameObject(null);
        Resume();
        gameUi.SetActive(false);
        videoImage.SetActive(false);
        videoPlayer.Stop();
        musicPlayer.Stop();
        MenuEvents.current.DoShowCursor(true);
    }
}
