/*
 * Drives one sidebar menu option. A click raises MenuEvents' sidebar event with buttonId, and
 * every option listening to that event, this one included, marks itself selected or unselected by
 * comparing ids. The selected state gates the hover effects and clicks, so a selected option
 * ignores both. The "jd-maker" option raises the event only when CheckForVipStatus passes and
 * otherwise asks MenuEvents to show the VIP message. The subscription made in Start is removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

public class ButtonMenuOption : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private AudioClip soundSelect;
    [SerializeField] private AudioClip soundHover;
    AudioSource audioSource;

    [SerializeField] private bool isSelected;
    [SerializeField] private bool isSidebarHovering;
    [SerializeField] private string buttonId;
    [SerializeField] private TextMeshProUGUI textModeName;
    [SerializeField] private Image background;
    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        GetComponent<Button>().onClick.AddListener(OnButtonClick);
        // This is the unselected look, with the text at half alpha and the background hidden;
        // SelectButton returns to these same values when another option is chosen.
        textModeName.DOFade(0.5f, 0.0f);
        background.DOFade(0.0f, 0.0f);
        
        MenuEvents.current.onSidebarButtonClick += SelectButton;
        
    }

    private void OnDestroy()
    {
        MenuEvents.current.onSidebarButtonClick -= SelectButton;

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isSelected)
        {
            textModeName.DOFade(1.0f, 0.3f).SetEase(Ease.OutSine);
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
        // Clicks on the already selected option, or on one with an empty id, do nothing.
        if (isSelected || buttonId == "")
        {
            return;
        }
        else if (buttonId == "jd-maker")
        {
            if (CheckForVipStatus())
            {
                MenuEvents.current.SidebarButtonClick(buttonId);
            }
            else
            {
                MenuEvents.current.DoShowVipMessage("menu");
            }
        }
        else
        {
            MenuEvents.current.SidebarButtonClick(buttonId);
        }
    }

    bool CheckForVipStatus()
    {
        bool isVip = false;

        // The player types vip, helper and crew count as VIP, and isDancerOfTheWeek below grants
        // VIP to any other type as well.
        switch (DBManager.playerType)
        {
            case "vip":
            case "helper":
            case "crew":
                isVip = true;
                break;
            default:
                isVip = false;
                break;
        }

        if (DBManager.isDancerOfTheWeek == true)
        {
            isVip = true;
        }

        return isVip;
    }

    private void SelectButton(string id)
    {
        if (id == buttonId)
        {
            isSelected = true;
            Color buttonColor;

            // The option is styled only when a color keyed "menu-<buttonId>" exists, but
            // isSelected is set either way. For example, a map color with RGB (1, 0.5, 0) tweens
            // the text toward RGB (0.4, 0.2, 0).
            if (GameColors.current.colorMap.TryGetValue($"menu-{buttonId}", out buttonColor)) 
            {
                Color darkerButtonColor = buttonColor * 0.4f;
                textModeName.DOColor(darkerButtonColor, .3f);
                background.DOFade(1.0f, 0.3f).SetEase(Ease.OutSine);
                textModeName.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
            }
                
        }
        else
        {
            isSelected = false;
            textModeName.DOColor(Color.white, .3f);
            background.DOFade(0.0f, 0.3f).SetEase(Ease.OutSine);
            textModeName.DOFade(0.5f, 0.3f).SetEase(Ease.OutSine);
        }
    }
}
