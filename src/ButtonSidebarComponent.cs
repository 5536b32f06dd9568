/*
 * Top-level sidebar menu button identified by buttonId. Hover brightens and enlarges it and plays
 * a sound, and a click announces buttonId through MenuEvents.SidebarButtonClick.
 * onSidebarButtonClick notifications select the button whose id matches and reset all others. The
 * "jd-maker" entry is gated by CheckForVipStatus and shows a message instead when the player lacks
 * access. The subscription lasts from Start until OnDestroy, so a deactivated button still tracks
 * the selection.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Coffee.UIEffects;

public class ButtonSidebarComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private AudioClip soundSelect;
    
    [SerializeField]
    private AudioClip soundHover;
    
    private AudioSource audioSource;

    [SerializeField]
    private bool isSelected;

    [SerializeField]
    private bool isSidebarHovering;

    [SerializeField]
    private string buttonId;

    [SerializeField]
    private TextMeshProUGUI textModeName;   

    [SerializeField]
    private Image background;   

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        GetComponent<Button>().onClick.AddListener(OnButtonClick);
        // Text and background start hidden with zero duration; the background becomes visible only
        // once this button is selected.
        textModeName.DOFade(0.5f, 0f);
        background.DOFade(0f, 0f);
        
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

        // An empty buttonId makes the button do nothing on click.
        if (!isSelected && buttonId != "")
        {
           if (buttonId == "jd-maker" && !CheckForVipStatus())
           {
               MenuEvents.current.DoShowVipMessage("menu");
               return;
           }
           MenuEvents.current.SidebarButtonClick(buttonId);                
        }
    }

    private bool CheckForVipStatus()
    {
        bool outputValue = false;

        string playerType = DBManager.playerType;

        // Access is granted for the player types vip, helper and crew, or whenever
        // DBManager.isDancerOfTheWeek is set, regardless of type.
        if (playerType == "vip" || playerType == "helper" || playerType == "crew")
        {
            outputValue = true;
        }
        else
        {
            outputValue = false;
        }

        if (DBManager.isDancerOfTheWeek)
        {
            outputValue = true;
        }

        return outputValue;
    }

    private void SelectButton(string id)
    {
        if (id == buttonId)
        {
            isSelected = true;
            if(GameColors.current.colorMap.TryGetValue("menu-" + buttonId, out Color colorValue))
            {
                // Multiplying a Color scales every channel, alpha included: (1, 0.5, 0, 1) becomes
                // (0.4, 0.2, 0, 0.4), giving a darker text tint.
                Color darkenedVersion = colorValue * 0.4f;
                textModeName.DOColor(darkenedVersion, 0.3f);
                background.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
                textModeName.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
            }
        }
        else
        {
            isSelected = false;
            textModeName.DOColor(Color.white, 0.3f);
            // A deselected button returns to the look Start gave it.
            background.DOFade(0f, 0.3f).SetEase(Ease.OutSine);
            textModeName.DOFade(0.5f, 0.3f).SetEase(Ease.OutSine);
        }
    }


}
