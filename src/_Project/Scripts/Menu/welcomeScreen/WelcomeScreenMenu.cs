/*
 * Welcome menu panel: each enable pops it in from zero scale, shows the welcome view and resumes
 * the idle scale loop on imageWulf. The Continue button hides the welcome view and shows the
 * profile-creation menu. On beat id 3, imageWulf and the shine pulse once. The idle loop is built
 * in Start, paused on disable and killed on destroy, together with the beat subscription.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WelcomeScreenMenu : MonoBehaviour
{
    [SerializeField] GameObject imageWulf;

    [SerializeField] GameObject imageShine;

    [SerializeField] GameObject welcomeMenu;

    [SerializeField] GameObject createProfileMenu;

    [SerializeField] Button buttonContinue;

    Sequence sequenceBounce;
    Sequence sequenceWulf;

    void Start()
    {
        MenuEvents.current.onBeat += DoBeat;

        buttonContinue.onClick.AddListener(NewProfile);
        
        sequenceWulf = DOTween.Sequence();
        // A 6 s cycle: 3 s up to 1.2 and 3 s back to 1, repeating until it is killed in OnDestroy.
        sequenceWulf.Append(imageWulf.transform.DOScale(1.2f, 3).SetEase(Ease.InOutSine));
        sequenceWulf.Append(imageWulf.transform.DOScale(1f, 3).SetEase(Ease.InOutSine));
        sequenceWulf.SetLoops(-1);
    }

    private void OnEnable()
    {
        transform.localScale = new Vector3(0, 0, 0);

        transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);

        welcomeMenu.SetActive(true);
        buttonContinue.gameObject.SetActive(true);
        sequenceWulf.Play();

        IEnumerator coroutine = OnMenuLoad();
        StartCoroutine(coroutine);
    }

    private void OnDisable()
    {
        sequenceWulf.Pause();
    }

    private IEnumerator OnMenuLoad()
    {
        // yield return 0 resumes on the next frame, so the load transition ends one frame after
        // the panel is enabled.
        yield return 0;

        MenuEvents.current.DoEndLoadTransition();
    }

    private void OnDestroy()
    {
        sequenceWulf.Kill();
        MenuEvents.current.onBeat -= DoBeat;
    }

    private void NewProfile()
    {
        welcomeMenu.SetActive(false);
        createProfileMenu.SetActive(true);
    }

    private void DoBeat(int id)
    {
        if (id == 3)
        {
            sequenceBounce = DOTween.Sequence();

            // Zero-duration tweens jump straight to 0.95 scale and 0.9 alpha, and the next Append
            // and Join ease back to 1 and 0.5 over 0.8 s, giving a quick squash and flash.
            sequenceBounce.Append(imageWulf.transform.DOScale(0.95f, 0));
            sequenceBounce.Join(imageShine.GetComponent<Image>().DOFade(0.9f, 0));

            sequenceBounce.Append(imageWulf.transform.DOScale(1f, 0.8f).SetEase(Ease.OutExpo));
            sequenceBounce.Join(imageShine.GetComponent<Image>().DOFade(0.5f, 0.8f));
        }
    }
}
