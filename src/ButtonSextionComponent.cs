/*
 * Mode button for a section, identified by its sibling index. Its text starts at half opacity, and
 * hover brightens it, scales the button to 1.05 and plays the hover sound. A click announces the
 * section and index through MenuEvents. Selection notifications for the same section tint the
 * matching button's text with the GameColors entry keyed "menu-" plus menuId, and return the other
 * buttons to white at half opacity.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ButtonSextionComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private AudioClip soundSelect;
    
    [SerializeField]
    private AudioClip soundHover;
    
    private AudioSource audioSource;

    [SerializeField]
    private bool isSelected;

    [SerializeField]
    private string sectionId;
    
    [SerializeField]
    private string menuId;

    [SerializeField]
    private TextMeshProUGUI textModeName;   

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        GetComponent<Button>().onClick.AddListener(OnButtonClick);
        // Zero duration applies the dimmed state immediately on the first frame.
        textModeName.DOFade(0.5f, 0f);
    }

    
    private void OnEnable()
    {
        MenuEvents.current.OnSectionButtonClick += SelectButton;
    }

    private void OnDisable()
    {
        MenuEvents.current.OnSectionButtonClick -= SelectButton;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isSelected)
        {
            textModeName.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
            transform.DOScale(1.05f, 0.3f).SetEase(Ease.OutSine);
            
            audioSource.clip = soundHover;
            audioSource.Play();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isSelected)
        {
            textModeName.DOFade(0.5f, 0.3f).SetEase(Ease.OutSine);
            transform.DOScale(1f, 0.3f).SetEase(Ease.OutSine);
        }
    }
    
        
    private void OnButtonClick()
    {
        if (!isSelected)
        {
            MenuEvents.current.SectionButtonClick(sectionId, transform.GetSiblingIndex());
        }
    }

    private void SelectButton(string idSection, int buttonIndex)
    {
        // Notifications for other sections are ignored, so several button groups can share the
        // same event.
        if (idSection != sectionId)
        {
            return;
        }
        if (buttonIndex == transform.GetSiblingIndex())
        {
            isSelected = true;
            // Example: menuId "dance" looks up "menu-dance"; if that key is absent, isSelected is
            // still set but the text keeps its current colour and opacity.
            if(GameColors.current.colorMap.TryGetValue("menu-" + menuId, out Color colorValue))
            {
                textModeName.DOColor(colorValue, 0.3f);
                textModeName.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
            }
        }
        else
        {
            isSelected = false;
            textModeName.DOColor(Color.white, 0.3f);
            textModeName.DOFade(0.5f, 0.3f).SetEase(Ease.OutSine);
        }
    }
}
