/*
 * Tab-style button within a section. Hover fades its background to 25% opacity, and a click
 * announces its section id and sibling index through MenuEvents. Each OnSectionButtonClick
 * notification for the same section selects this button when the index matches and deselects it
 * otherwise. While isSelected is set, hover fades and repeat clicks are ignored.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ButtonSectionPage : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private AudioClip soundSelect;

    private AudioSource audioSource;

    [SerializeField]
    private bool isSelected;

    [SerializeField]
    private string sectionId;

    [SerializeField]
    private TextMeshProUGUI textTabName;

    [SerializeField]
    private Image imageBackground;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        GetComponent<Button>().onClick.AddListener(OnButtonClick);
    }
    
    private void OnEnable()
    {
        // Subscribed only while enabled and removed in OnDisable, so inactive buttons ignore
        // selection changes; MenuEvents.current must already exist when this object is enabled.
        MenuEvents.current.OnSectionButtonClick += SelectButton;
    }

    private void OnDisable()
    {
        MenuEvents.current.OnSectionButtonClick -= SelectButton;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!isSelected)
        {
            imageBackground.DOFade(0.25f, 0.3f).SetEase(Ease.OutSine);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(!isSelected)
        {
            imageBackground.DOFade(0f, 0.3f).SetEase(Ease.OutSine);
        }
    }
    
    private void OnButtonClick()
    {
        if (!isSelected)
        {
            // The sibling index is this button's identity, so moving it in the hierarchy changes
            // which notification selects it.
            MenuEvents.current.SectionButtonClick(sectionId, transform.GetSiblingIndex());
            audioSource.clip = soundSelect;
            audioSource.Play();
        }
    }

    private void SelectButton(string idSection, int buttonIndex)
    {
        if (idSection == sectionId)
        {
            // Example: with three tabs, clicking the second (index 1) selects it, while the other
            // two fade their background to 0 and their text back to white.
            if (buttonIndex == transform.GetSiblingIndex())
            {
                isSelected = true;
                imageBackground.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
                textTabName.DOColor(Color.black, 0.3f).SetEase(Ease.OutSine);
            }
            else
            {
                isSelected = false;
                imageBackground.DOFade(0f, 0.3f).SetEase(Ease.OutSine);
                textTabName.DOColor(Color.white, 0.3f).SetEase(Ease.OutSine);
            }
        }
    }
}
