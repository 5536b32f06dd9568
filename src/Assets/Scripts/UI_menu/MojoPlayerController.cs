/*
 * Shows and animates the player's mojo counter in the menu, and keeps the saved mojo and any
 * bought reward in step with it. Start subscribes four handlers to MenuEvents.current, and
 * OnDestroy removes them. AddMojo, BuyReward, ShowNotEnoughMojo and ShowMojo each kill the three
 * running sequences and build a new one. That sequence slides the panel in when isVisible is
 * false, plays its effect and hides the panel a few seconds later. Changes go into currentMojo
 * with mojoChanged set, and SaveData copies them, plus a pending reward, into GameData.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using EditorAttributes;
using DG.Tweening;
using System.Linq;
using Random = UnityEngine.Random;
using System;

public class MojoPlayerController : MonoBehaviour, IDataPersistance
{
    [SerializeField] private TextMeshProUGUI textMojo;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip audioMojoLoop;
    [SerializeField] private AudioClip audioMojoEnd;
    [SerializeField] private AudioClip audioMojoSpend;
    [SerializeField] private AudioClip audioNotEnoughMojo;
    [SerializeField] private Transform mojoImage;
    [SerializeField] private ParticleSystem particlesMojo;
    [SerializeField] private GameObject shineEffect;

    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private RectTransform rect;
    /// <summary>
    /// True while the panel is shown. Each sequence sets it after ShowElement and HideElement
    /// clears it, so a new sequence skips the slide-in and its half-second wait when the panel is
    /// already out.
    /// </summary>
    [SerializeField] private bool isVisible;

    /// <summary>
    /// SaveData writes mojo to GameData only while this is set, then clears it.
    /// </summary>
    private bool mojoChanged;
    /// <summary>
    /// Reward queued by BuyReward, held here until SaveData adds it to the matching unlocked list.
    /// </summary>
    private bool addReward;
    private string rewardType = "";
    private string rewardCode = "";
    private int currentMojo;
    private Sequence sequenceAddMojo;
    private Sequence sequenceSpendMojo;
    private Sequence sequenceShowMojo;

    private void Start()
    {
        MenuEvents.current.onShowMojo += ShowMojo;
        MenuEvents.current.onShowNotEnoughMojo += ShowNotEnoughMojo;
        MenuEvents.current.onUnlockReward += BuyReward;
        MenuEvents.current.onAddMojo += AddMojo;

        particlesMojo.Stop();
        shineEffect.SetActive(false);

        // Alpha 0 and an anchored X of 20, set with a zero-length tween, start the panel hidden
        // and away from its shown X of -285.
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0;
        rect = GetComponent<RectTransform>();
        rect.DOAnchorPosX(20, 0.0f);

        // The first count comes from the saved game data, which AddMojo and BuyReward also read
        // instead of currentMojo.
        currentMojo = DataPersistanceManager.instance.GetCurrentGameData().mojo;
        textMojo.text = currentMojo.ToString();
    }

    private void OnDestroy()
    {
        MenuEvents.current.onShowMojo -= ShowMojo;
        MenuEvents.current.onUnlockReward -= BuyReward;
        MenuEvents.current.onAddMojo -= AddMojo;
        MenuEvents.current.onShowNotEnoughMojo -= ShowNotEnoughMojo;
    }

    [Button]
    public void SetMojo(int quantity)
    {
        currentMojo = quantity;
        textMojo.text = currentMojo.ToString();
        mojoChanged = true;
        DataPersistanceManager.instance.SaveGame();
    }

    [Button]
    public void AddMojo(int quantity)
    {
        // All three sequences are killed so only one drives the panel; a sequence cut off here
        // never runs its hide step.
        sequenceAddMojo.Kill();
        sequenceSpendMojo.Kill();
        sequenceShowMojo.Kill();
        sequenceAddMojo = DOTween.Sequence();

        int tweenMojo = currentMojo;

        if (!isVisible)
        {
            sequenceAddMojo.AppendCallback(() => ShowElement());
            sequenceAddMojo.AppendCallback(() => isVisible = true);
            sequenceAddMojo.AppendInterval(0.5f);
        }

        sequenceAddMojo.AppendCallback(() => SetLoopState(quantity));
        // The end value currentMojo + quantity is evaluated now, before currentMojo is updated
        // below, and the count takes 0.2 s per unit. With 10 shown and quantity 5, the text counts
        // from 10 to 15 over 1.0 s, the same length SetLoopState gives its shakes.
        sequenceAddMojo.Append(DOTween.To(() => tweenMojo, x => tweenMojo = x, currentMojo + quantity, quantity * 0.2f).SetEase(Ease.Linear).OnUpdate(() =>
                {
                    textMojo.text = tweenMojo.ToString();
                }).OnComplete(() => SetEndState()));

        sequenceAddMojo.AppendInterval(5.0f);
        sequenceAddMojo.AppendCallback(() => HideElement());

        // The new total is taken from the saved mojo and stored at once, while the text is still
        // counting up.
        currentMojo = DataPersistanceManager.instance.GetCurrentGameData().mojo + quantity;
        mojoChanged = true;
        DataPersistanceManager.instance.SaveGame();
    }
	
	[Button]
    public void BuyReward(int quantity, string rewardType, string rewardCode)
	{
        // Kill(true) completes a running add sequence before killing it, so its count is not left
        // stopped partway.
        sequenceAddMojo.Kill(true);
        sequenceSpendMojo.Kill();
        sequenceShowMojo.Kill();
        sequenceSpendMojo = DOTween.Sequence();

        // The check uses the saved mojo. With 30 saved, a cost of 25 leaves currentMojo at 5,
        // while a cost of 40 only plays the not-enough feedback.
        if (DataPersistanceManager.instance.GetCurrentGameData().mojo >= quantity)
        {
            audioSource.clip = audioMojoSpend;
            audioSource.Play();

            currentMojo = DataPersistanceManager.instance.GetCurrentGameData().mojo - quantity;
            mojoChanged = true;
            // The reward is only queued here; it is written by SaveData in the same write as the
            // new mojo.
            addReward = true;
            this.rewardType = rewardType;
            this.rewardCode = rewardCode;
            DataPersistanceManager.instance.SaveGame();

            if (!isVisible)
            {
                sequenceSpendMojo.AppendCallback(() => ShowElement());
                sequenceSpendMojo.AppendCallback(() => isVisible = true);
                sequenceSpendMojo.AppendInterval(0.5f);
            }

            sequenceSpendMojo.AppendCallback(() => textMojo.text = currentMojo.ToString());
            sequenceSpendMojo.AppendCallback(() => shineEffect.SetActive(true));

            sequenceSpendMojo.AppendInterval(5.0f);
            sequenceSpendMojo.AppendCallback(() => HideElement());
        }
        else
        {
            ShowNotEnoughMojo();
        }
	}

    public void ShowNotEnoughMojo()
    {
        sequenceAddMojo.Kill(true);
        sequenceSpendMojo.Kill();
        sequenceShowMojo.Kill();
        sequenceShowMojo = DOTween.Sequence();

        if (!isVisible)
        {
            sequenceShowMojo.AppendCallback(() => ShowElement());
            sequenceShowMojo.AppendCallback(() => isVisible = true);
            sequenceShowMojo.AppendInterval(0.5f);
        }

        sequenceShowMojo.AppendCallback(() => audioSource.clip = audioNotEnoughMojo);
        sequenceShowMojo.AppendCallback(() => audioSource.Play());

        // The shake is started from a callback, so it runs alongside the color change instead of
        // holding up the sequence.
        sequenceShowMojo.AppendCallback(() => transform.DOShakePosition(0.5f, 8.0f, 10, 90, false, true, ShakeRandomnessMode.Full));
        // The text turns red, holds for half a second, fades back to its other color, and the
        // panel hides 4.5 s later.
        sequenceShowMojo.Append(textMojo.DOColor(new Color(1.0f, 0.0f, 0.0f), 0.2f));

        sequenceShowMojo.AppendInterval(0.5f);
        sequenceShowMojo.Append(textMojo.DOColor(new Color(1.000f, 0.812f, 0.000f), 0.2f));

        sequenceShowMojo.AppendInterval(4.5f);
        sequenceShowMojo.AppendCallback(() => HideElement());
    }

    public void ShowMojo()
    {
        sequenceAddMojo.Kill(true);
        sequenceSpendMojo.Kill();
        sequenceShowMojo.Kill();
        sequenceShowMojo = DOTween.Sequence();

        if (!isVisible)
        {
            sequenceShowMojo.AppendCallback(() => ShowElement());
            sequenceShowMojo.AppendCallback(() => isVisible = true);
        }

        // Unlike the other sequences, there is no half-second wait after the slide-in.
        sequenceShowMojo.AppendInterval(5.0f);
        sequenceShowMojo.AppendCallback(() => HideElement());
    }

    private void ShowElement()
    {
        canvasGroup.DOFade(1.0f, 0.5f).SetEase(Ease.OutExpo);
        rect.DOAnchorPosX(-285, 0.5f).SetEase(Ease.OutExpo);
    }

    private void HideElement()
    {
        canvasGroup.DOFade(0, 0.5f).SetEase(Ease.InExpo);
        rect.DOAnchorPosX(0, 0.5f).SetEase(Ease.InExpo);
        // This is cleared while the fade and slide-out are still running, so a sequence built
        // during them shows the panel again.
        isVisible = false;
    }

    public void SetLoopState(int quantity)
    {
        audioSource.clip = audioMojoLoop;
        // Looping keeps the clip going for the whole count; SetEndState turns looping off before
        // it switches clips.
        audioSource.loop = true;
        audioSource.Play();

        particlesMojo.Play();
        // Both shakes last quantity * 0.2 s, which matches the count tween in AddMojo.
        mojoImage.DOShakePosition(quantity * 0.2f, 5.0f, 10, 90, false, false, ShakeRandomnessMode.Full);
        textMojo.transform.DOShakePosition(quantity * 0.2f, 5.0f, 10, 90, false, false, ShakeRandomnessMode.Full);
    }

    public void SetEndState()
    {
        // Runs from the count tween's OnComplete. It plays the end clip once, turns on the shine
        // and stops the particles.
        audioSource.loop = false;
        audioSource.clip = audioMojoEnd;
        shineEffect.SetActive(true);
        audioSource.Play();
        particlesMojo.Stop();
    }

    public void SaveMojoCount()
    {

    }

    public void SaveData(ref GameData data)
    {
        // Nothing is written unless mojo changed since the last write.
        if (mojoChanged)
        {
            Debug.Log("SAVING: " + data.playerName);
            data.mojo = currentMojo;
            mojoChanged = false;

            // A reward is written only as part of a mojo write. A code already in its list is not
            // added twice, and an unrecognized rewardType changes no list but still clears the
            // flag.
            if (addReward)
            {
                switch (rewardType)
                {
                    case "alias":
                        if (!data.unlockedAliases.Contains(rewardCode))
                        {
                            data.unlockedAliases.Add(rewardCode);
                        }
                        break;
                    case "color":
                        if (!data.unlockedColors.Contains(rewardCode))
                        {
                            data.unlockedColors.Add(rewardCode);
                        }
                        break;
                    case "avatar":
                        if (!data.unlockedAvatars.Contains(rewardCode))
                        {
                            data.unlockedAvatars.Add(rewardCode);
                        }
                        break;
                    case "background":
                        if (!data.unlockedBackgrounds.Contains(rewardCode))
                        {
                            data.unlockedBackgrounds.Add(rewardCode);
                        }
                        break;
                    case "scoring-effect":
                        if (!data.unlockedScoringEffects.Contains(rewardCode))
                        {
                            data.unlockedScoringEffects.Add(rewardCode);
                        }
                        break;
                    case "star-style":
                        if (!data.unlockedStarStyles.Contains(rewardCode))
                        {
                            data.unlockedStarStyles.Add(rewardCode);
                        }
                        break;
                    case "menu-track":
                        if (!data.unlockedTracks.Contains(rewardCode))
                        {
                            data.unlockedTracks.Add(rewardCode);
                        }
                        break;
                }

                Debug.Log("SAVING REWARD: " + rewardType + ", CODE: " + rewardCode);
                addReward = false;
            }
        }
    }

    public void LoadData(GameData data)
    {
        // Refreshes both the stored count and the shown text from the loaded data.
        currentMojo = data.mojo;
        textMojo.text = currentMojo.ToString();
    }
}
