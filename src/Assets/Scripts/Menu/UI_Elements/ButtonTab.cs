/*
 * Runs one menu tab with enabled and selected states. A disabled tab is half-transparent and
 * non-interactable. Hover highlights only a tab that is enabled and not selected, and clicking
 * plays a sound only when enabled. SelectButton and UnselectButton swap between the white
 * highlight and the text colour captured once by SetColor. Selecting also turns menu music on
 * through CreationEvents.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;
public class ButtonTab : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] AudioClip soundSelect = default;
    AudioSource audioSource = default;
    [SerializeField] bool isSelected;
    [SerializeField] bool isEnabled;
    /// <summary>
    /// Start forces this to true whenever an icon Image is assigned.
    /// </summary>
    [SerializeField] bool hasIcon = false;
    [SerializeField] TextMeshProUGUI textTabName = default;
    [SerializeField] Image imageBackground = default;
    [SerializeField] Image imageIcon = default;
    /// <summary>
    /// The text colour captured on the first SetColor call; unhover and unselect restore it.
    /// </summary>
    Color originalColor = default;
    bool colorSet = false;

    // Start is called before the first frame update
    void Start()
    {
        // Called first, before any state change turns the text white, so the starting colour is
        // what gets captured.
        SetColor();
        if (imageIcon != null)
        {
            hasIcon = true;
        }
        audioSource = GetComponent<AudioSource>();
        GetComponent<Button>().onClick.AddListener(OnButtonClick);
        if (isEnabled == false)
        {
            // A zero duration applies the half-transparent disabled look immediately.
            textTabName.DOFade(0.5f, 0f);
            if (hasIcon == true)
            {
                imageIcon.DOFade(0.5f, 0f);
            }
            GetComponent<Button>().interactable = false;
        }
    }

    public void EnableButton()
    {
        isEnabled = true;
        textTabName.DOFade(1f, 0.3f).SetEase(Ease.OutQuad);
        if (hasIcon == true)
        {
            imageIcon.DOFade(1f, 0.3f).SetEase(Ease.OutQuad);
        }
        GetComponent<Button>().interactable = true;
    }

    public void DisableButton()
    {
        isEnabled = false;
        textTabName.DOFade(0.5f, 0.3f).SetEase(Ease.OutQuad);
        if (hasIcon == true)
        {
            imageIcon.DOFade(0.5f, 0.3f).SetEase(Ease.OutQuad);
        }
        GetComponent<Button>().interactable = false;
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        if ((isSelected == false) && (isEnabled == true))
        {
            // A zero duration makes the hover highlight instant, matching SelectButton.
            imageBackground.DOFade(1f, 0f);
            textTabName.color = Color.white;
            if (hasIcon == true)
            {
                imageIcon.color = Color.white;
            }

        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if ((isSelected == false) && (isEnabled == true))
        {
            imageBackground.DOFade(0f, 0f);
            // Restores the captured colour, including its alpha, for the text and the icon.
            textTabName.color = originalColor;
            if (hasIcon == true)
            {
                imageIcon.color = originalColor;
            }
        }
    }

    void OnButtonClick()
    {
        if (isEnabled == true)
        {
            audioSource.clip = soundSelect;
            audioSource.Play();
        }
    }

    public void SelectButton()
    {
        // SelectButton can run before Start, so the colour is captured here before it is
        // overwritten with white.
        SetColor();

        isSelected = true;
        imageBackground.DOFade(1f, 0f);
        textTabName.color = Color.white;
        if (hasIcon == true)
        {
            imageIcon.color = Color.white;
        }

        // Every selection turns menu music on, whichever tab is picked.
        CreationEvents.current.ToggleMenuMusic(true);
    }


    public void UnselectButton()
    {
        SetColor();

        isSelected = false;
        imageBackground.DOFade(0f, 0f);
        textTabName.color = originalColor;
        if (hasIcon == true)
        {
            imageIcon.color = originalColor;
        }
    }

    private void SetColor()
    {
        if (colorSet == false)
        {
            originalColor = textTabName.color;
            colorSet = true;
        }
    }
}
