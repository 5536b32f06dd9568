/*
 * Slides the background in from the left while fading both particle materials up from transparent
 * on each enable; DisableTransition slides it out to the right, fades them out, then deactivates
 * the object. OnDisable restores the hidden start state for the next enable.
 */
using DG.Tweening;
using UnityEngine;

public class TransitionMenuLoadController : MonoBehaviour
{
    [SerializeField]
    private RectTransform background;

    [SerializeField]
    private Material bokehParticles;

    [SerializeField]
    private Material starParticles;

    //---Local---
    private Sequence enableSequence;

    //---Functions---
    private void Start()
    {
        background.anchoredPosition = new Vector2(-2959.8f, 0f);
        bokehParticles.SetColor("_Color", new Color(1f, 1f, 1f, 0f));
        starParticles.SetColor("_Color", new Color(1f, 1f, 1f, 0f));
    }

    private void OnEnable()
    {
        background.anchoredPosition = new Vector2(-2959.8f, 0f);
        // Join starts both fades with the slide, so the fades end at 0.5 s and the slide at 0.7 s.
        enableSequence = DOTween.Sequence();
        enableSequence.Append(background.DOAnchorPosX(0, 0.7f));
        enableSequence.Join(bokehParticles.DOFade(1, 0.5f));
        enableSequence.Join(starParticles.DOFade(1, 0.5f));
    }

    public void DisableTransition()
    {
        enableSequence = DOTween.Sequence();
        enableSequence.Append(background.DOAnchorPosX(2959.8f, 0.7f));
        enableSequence.Join(bokehParticles.DOFade(0, 0.5f));
        enableSequence.Join(starParticles.DOFade(0, 0.5f));
        // Runs after the 0.7 s slide, so deactivation triggers OnDisable's reset.
        enableSequence.AppendCallback(() => { gameObject.SetActive(false); });
    }

    private void OnDisable()
    {
        // Stops a half-played sequence from overriding the reset below.
        enableSequence.Kill();
        background.anchoredPosition = new Vector2(-2959.8f, 0f);
        bokehParticles.SetColor("_Color", new Color(1f, 1f, 1f, 0f));
        starParticles.SetColor("_Color", new Color(1f, 1f, 1f, 0f));
    }
}
