/*
 * Runs one coach card in the coach selection menu: hover and press scaling, beat-synced shine and
 * bounce, and recording which coach each player picked. A click only raises a MenuEvents request.
 * The selection itself is applied in SelectCoach, which handles onSelectedCoachFromDevice on every
 * card: the card with the matching coach id records the choice and highlights, and every other
 * card dims. Beat pulses come from CoachSelectionController's static beat events. Killing the
 * bounce sequences and clearing canBounce on hover keeps them from fighting the hover scale.
 */
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class CoachHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField] Image shineBackImage;
    [SerializeField] Image shineColumn;
    [SerializeField] AudioClip soundHover;
    [SerializeField] AudioClip soundClick;
    [SerializeField] Transform coachImage;
    [SerializeField] Transform background;
    [SerializeField] Transform playerIconHolder;
    [SerializeField] ButtonCoach coachHolder;

    /// <summary>
    /// True while this card's coach is the chosen one, so hover exit leaves its shine column at
    /// full opacity.
    /// </summary>
    bool selected = false;
    AudioSource audioSource;
    public GameObject playerPlaceholder;
    public GameObject iconPlayerPrefab;

    Button button;

    [Header("Events")]
    public GameEvent onSongLoad;

    Sequence sequenceBackgroundShine;
    Sequence sequenceCoach;
    Sequence sequenceBackground;
    Color originalColor;

    /// <summary>
    /// Cleared while the pointer is over the card, so the beat handlers skip the bounce tweens that
    /// would override the hover scale.
    /// </summary>
    private bool canBounce = true;

    void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(SelectSongCoach);
        CoachSelectionController.onLowBeat += OnLowBeat;
        CoachSelectionController.onHighBeat += OnHighBeat;
        MenuEvents.current.onSelectedCoachFromDevice += SelectCoach;
        audioSource = GetComponent<AudioSource>();
        originalColor = shineBackImage.color;

        // Preselects coach id 0 for each player in joyconConnectedPlayers; a null array skips the
        // loop because the null check is part of the loop condition.
        for (int i = 0; StateDataController.joyconConnectedPlayers != null && i < StateDataController.joyconConnectedPlayers.Length; i++)
        {
            SelectCoach("0", StateDataController.joyconConnectedPlayers[i], "joycon");
        }
    }

    private void OnDestroy()
    {
        CoachSelectionController.onLowBeat -= OnLowBeat;
        CoachSelectionController.onHighBeat -= OnHighBeat;
        MenuEvents.current.onSelectedCoachFromDevice -= SelectCoach;
    }

    /// <summary>
    /// A non-numeric id is ignored. A matching id registers the player and fades both shine images
    /// to the highlight color over 0.3 s. Any other id clears selected and restores originalColor
    /// at 0.4 column alpha. Example: with cards for coaches 0 and 1, id "1" highlights card 1 and
    /// dims card 0.
    /// </summary>
    void SelectCoach(string coachIdString, string playerId, string controllerType)
    {
        if (int.TryParse(coachIdString, out int coachId)) { 
            if (coachId == coachHolder.GetCoachId())
            {
                SelectSongCoach(playerId, controllerType);
                shineBackImage.DOColor(new Color(0.917f, 0.509f, 0.145f), 0.3f);
                shineColumn.DOColor(new Color(0.917f, 0.509f, 0.145f), 0.3f);
                shineColumn.DOFade(1, 0.3f);
                selected = true;
            }
            else
            {
                selected = false;
                shineBackImage.DOColor(originalColor, 0.3f);
                shineColumn.DOColor(originalColor, 0.3f);
                shineColumn.DOFade(0.4f, 0.3f);
            }
        }
    }

    /// <summary>
    /// Button click path, which records nothing itself: it asks MenuEvents to select this coach for
    /// the current profile with controller type "pc".
    /// </summary>
    void SelectSongCoach() { 
        MenuEvents.current.DoSelectCoachFromPlayer(coachHolder.GetCoachId().ToString(), DataPersistanceManager.instance.GetSelectedProfileId(), "pc");
    }
    /// <summary>
    /// Puts a new player icon under this card and writes it into slot 0 of the menu controller's
    /// player holders, which is found by object name, then stores the pick per player.
    /// </summary>
    void SelectSongCoach(string playerId, string controllerType)
    {
        MenuEvents.current.DoSelectCoach(coachHolder.GetCoachId());
        CoachSelectionController menuController = GameObject.Find("MenuCoachSelection").GetComponent<CoachSelectionController>();
        GameObject playerIcon = Instantiate(iconPlayerPrefab, playerIconHolder);
        menuController.GetPlayerHolders()[0] = playerIcon;
        playerIcon.GetComponent<IconController>().SetIcon(playerId);
        PlayerCardData playerSelectionData = new PlayerCardData()
        {
            coachId = coachHolder.GetCoachId(),
            controllerType = controllerType
        };

        // Add or overwrite, so a player who picks again keeps only the latest coach.
        if (!StateDataController.selectedCoachByPlayerId.ContainsKey(playerId))
        {
            StateDataController.selectedCoachByPlayerId.Add(playerId, playerSelectionData);
        }
        else
        {
            StateDataController.selectedCoachByPlayerId[playerId] = playerSelectionData;

        }

        audioSource.clip = soundClick;
        audioSource.Play();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Kill(false) stops running beat bounces where they are, without jumping to their end, so
        // the hover tweens below start from the current size.
        sequenceCoach.Kill(false);
        sequenceBackground.Kill(false);


        transform.DOScale(1.05f, 0.4f);
        coachImage.DOScale(1.05f, 0.4f);
        background.DOScale(1.025f, 0.4f);

        audioSource.clip = soundHover;
        audioSource.Play();

        canBounce = false;

        if (!selected)
            shineColumn.DOFade(1, 0.3f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        transform.DOScale(1, 0.4f);
        coachImage.DOScale(1, 0.4f);
        background.DOScale(1, 0.4f);

        canBounce = true;

        if (!selected)
            shineColumn.DOFade(0.4f, 0.3f);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The press dips from the 1.05 hover size to 1.03; OnPointerUp restores 1.05.
        transform.DOScale(1.03f, 0.1f);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        transform.DOScale(1.05f, 0.1f);
    }

    void OnLowBeat() {
        // The shine flashes to 0.8 alpha in 0.05 s, then decays to 0.1 over 2 s, even while
        // hovered; the 0.99 coach squash runs only when canBounce allows.
        sequenceBackgroundShine = DOTween.Sequence();
        sequenceBackgroundShine.Append(shineBackImage.DOFade(0.8f, 0.05f));
        sequenceBackgroundShine.Append(shineBackImage.DOFade(0.1f, 2f).SetEase(Ease.OutQuint));
      

        if (canBounce)
        {
            sequenceCoach = DOTween.Sequence();
            sequenceCoach.Append(coachImage.transform.DOScale(0.99f, 0.05f));
            sequenceCoach.Append(coachImage.transform.DOScale(1f, 0.5f));
        }
    }

    void OnHighBeat() {

        // A stronger variant of OnLowBeat: a full-alpha flash, a 0.98 squash and a background
        // pulse to 1.025, the last two skipped while hovered.
        sequenceBackgroundShine = DOTween.Sequence();
        sequenceBackgroundShine.Append(shineBackImage.DOFade(1f, 0.05f));
        sequenceBackgroundShine.Append(shineBackImage.DOFade(0.1f, 2f).SetEase(Ease.OutQuint));

        if (canBounce)
        {
            sequenceCoach = DOTween.Sequence();
            sequenceCoach.Append(coachImage.transform.DOScale(0.98f, 0.05f));
            sequenceCoach.Append(coachImage.transform.DOScale(1f, 0.5f));


            sequenceBackground = DOTween.Sequence();
            sequenceBackground.Append(background.transform.DOScale(1.025f, 0.05f));
            sequenceBackground.Append(background.transform.DOScale(1f, 2f).SetEase(Ease.OutQuint));
        }
    }

    public void LoadSong()
    {
        onSongLoad.Raise();
    }
}
