/*
 * Sidebar section button that can be switched on or off at runtime and can optionally drive a tab.
 * When it is enabled and hasTab is set, a click announces sectionId with the configured tabId
 * through MenuEvents. OnSectionButtonClick notifications for the same section then select the
 * button whose tabId matches. A disabled button keeps half-opacity text, is not interactable, and
 * ignores hover and selection notifications. Clicks on an enabled button play the select sound
 * even when there is no tab.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ButtonSectionSidebarComponent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private AudioClip soundSelect;

    private AudioSource audioSource;

    [SerializeField]
    private bool isSelected;

    [SerializeField]
    private bool hasTab;

    [SerializeField]
    private bool isEnabled;

    [SerializeField]
    private string sectionId;

    [SerializeField]
    private int tabId;

    [SerializeField]
    private TextMeshProUGUI textTabName;

    [SerializeField]
    private Image imageBackground;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        GetComponent<Button>().onClick.AddListener(OnButtonClick);
        // The disabled look is applied with zero duration, so the button never shows full-opacity
        // text before EnableButton runs.
        if(!isEnabled)
        {
            textTabName.DOFade(0.5f, 0f);
            gameObject.GetComponent<Button>().interactable = false;
        }
    }
    
    private void OnEnable()
    {
        MenuEvents.current.OnSectionButtonClick += SelectButton;
    }

    private void OnDisable()
    {
        MenuEvents.current.OnSectionButtonClick -= SelectButton;
    }

    /// <summary>
    /// EnableButton and DisableButton are the runtime switches; they fade the text over 0.3s
    /// instead of snapping it the way Start does.
    /// </summary>
    public void EnableButton()
    {
        isEnabled = true;
        textTabName.DOFade(1f, 0.3f).SetEase(Ease.OutSine);
        gameObject.GetComponent<Button>().interactable = true;
    }

    public void DisableButton()
    {
        isEnabled = false;
        textTabName.DOFade(0.5f, 0.3f).SetEase(Ease.OutSine);
        gameObject.GetComponent<Button>().interactable = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!isSelected && isEnabled)
        {
            imageBackground.DOFade(0.25f, 0.3f).SetEase(Ease.OutSine);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(!isSelected && isEnabled)
        {
            imageBackground.DOFade(0f, 0.3f).SetEase(Ease.OutSine);
        }
    }
    
    private void OnButtonClick()
    {
        if (isEnabled)
        {
            // Buttons without a tab only play the sound, and an already selected button does not
            // announce itself again.
            if (!isSelected && hasTab)
            {
                MenuEvents.current.SectionButtonClick(sectionId, tabId);
            }
            audioSource.clip = soundSelect;
            audioSource.Play();
        }
    }

    private void SelectButton(string idSection, int buttonIndex)
    {
        // Here tabId, not the sibling index, identifies the button, so its position in the
        // hierarchy does not matter; a disabled button skips this block and keeps whatever
        // selection look and flag it had.
        if (idSection == sectionId && isEnabled)
        {
            if (buttonIndex == tabId)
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
