/*
 * Runs the launch splash. It sets the activity text, then fades a safety panel and a save panel in
 * and out in turn. It triggers a screen transition and finally loads the game menu scene
 * asynchronously. Start makes all three panels active but fully transparent, and OnEnable builds
 * the timed sequence that fades them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Coffee.UIExtensions;
using DG.Tweening;

public class LoadHandler : MonoBehaviour
{
    [SerializeField]
    private GameObject panelSafety;
    [SerializeField]
    private GameObject panelSave;
    [SerializeField]
    private GameObject panelIntro;

    // Start is called before the first frame update
    private void Start()
    {
        // Discord
        StateDataController.activity = "Launching JDEXE";
        StateDataController.activityDetails = "";

        SetLanguage();

        // Hide all panels
        panelSafety.SetActive(true);
        // Panels stay active but with zero alpha, so the CanvasGroup fades in OnEnable can reveal
        // them.
        panelSafety.GetComponent<CanvasGroup>().DOFade(0, 0);
        panelSave.SetActive(true);
        panelSave.GetComponent<CanvasGroup>().DOFade(0, 0);
        panelIntro.SetActive(true);
        panelIntro.GetComponent<CanvasGroup>().DOFade(0, 0);
    }

    private void OnEnable()
    {
        // OnEnable runs before Start, so the leading 0.5 s interval puts the first fade-in after
        // Start has zeroed the alphas. Timeline: safety is visible from 1.0 s to 6.0 s, save from
        // 7.0 s to 12.0 s, the transition starts at 12.5 s and loading begins at 13.0 s.
        var sc = DOTween.Sequence();

        sc.AppendInterval(0.5f);

        // Show safety panel
        sc.Append(panelSafety.GetComponent<CanvasGroup>().DOFade(1, 0.5f));

        // Wait 5 seconds
        sc.AppendInterval(5f);

        // Hide safety panel
        sc.Append(panelSafety.GetComponent<CanvasGroup>().DOFade(0, 0.5f));

        // Show save panel
        sc.Append(panelSave.GetComponent<CanvasGroup>().DOFade(1, 0.5f));

        // Wait 5 seconds
        sc.AppendInterval(5f);

        // Hide save panel
        sc.Append(panelSave.GetComponent<CanvasGroup>().DOFade(0, 0.5f));

        // Do transition
        sc.AppendCallback(() =>
        {
            TransitionEvents.current.DoTransitionStart();
        });

        // Gives the transition 0.5 s to play before the scene load starts.
        sc.AppendInterval(0.5f);

        // Open next menu
        sc.AppendCallback(() =>
        {
            StartCoroutine(LoadGameMenu());
        });
    }

    private IEnumerator LoadGameMenu()
    {
        // Load game menu
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync((int)GameScenes.GameMenu);

        // Yields once per frame until the load finishes.
        while (!asyncLoad.isDone)
            yield return null;
    }

    private void SetLanguage()
    {

    }
}
