/*
 * Runs a customization reward button that can be bought. It is filled through SetRewardData or
 * SetRewardAlias. A click then either broadcasts the reward as selected or, while the button is
 * locked, compares the player's mojo with the price and either unlocks the reward or raises the
 * not-enough-mojo message. Every instance listens to MenuEvents.onSelectCustomizationElement from
 * Start until OnDestroy, so a selection on one button toggles the outline on every button of the
 * same reward type. Hovering slides out an optional description panel and lifts the button above
 * its siblings with a temporary nested Canvas, which is removed again on exit.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonMenuUnlockable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    string rewardCode;

    [SerializeField]
    string rewardName;

    [SerializeField]
    string rewardType;

    [SerializeField]
    GameObject outlineSelector;
    [SerializeField]
    GameObject descriptionPanel;

    [SerializeField]
    GameObject lockedObject;

    [SerializeField]
    GameObject unlockAnimationObject;

    [SerializeField]
    Image rewardImage;

    [SerializeField]
    TMP_Text rewardNameText, priceText;
    
    /// <summary>
    /// unlocked decides what a click does, and hasDescription gates the hover slide of
    /// descriptionPanel.
    /// </summary>
    [SerializeField]
    bool hasDescription, unlocked;

    [SerializeField]
    int rewardPrice;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(SelectButton);
    }
    void Start()
    {
        // The handler is subscribed in Start and removed in OnDestroy, so it is still invoked
        // while the button is inactive.
        MenuEvents.current.onSelectCustomizationElement += ShowSelectedReward;
        if(hasDescription){
            // A zero-duration tween snaps the panel to x 0 and alpha 0 hides it, which is the rest
            // state OnPointerExit returns to; hovering moves the panel to x 447.
            descriptionPanel.GetComponent<RectTransform>().DOAnchorPosX(0, 0);
            descriptionPanel.GetComponent<CanvasGroup>().alpha = 0;
        }
    }

    private void OnDestroy()
    {
        MenuEvents.current.onSelectCustomizationElement -= ShowSelectedReward;

    }
    /// <summary>
    /// Shows the outline directly, without going through the selection event.
    /// </summary>
    public void SetSelectedReward(){
        outlineSelector.SetActive(true);
    }

    /// <summary>
    /// Buttons of another reward type return at once, so a broadcast only touches its own category.
    /// For each of the seven known types the outline is on exactly when the codes match: a
    /// ("color", "red") event outlines the color button with code "red" and clears the other color
    /// buttons. A type string outside the seven leaves the outline as it is.
    /// </summary>
    void ShowSelectedReward(string rewardType, string rewardCode){
        if(this.rewardType != rewardType)
            return;
        switch(rewardType){
            case "alias":
                if(this.rewardCode == rewardCode)
                    outlineSelector.SetActive(true);
                else outlineSelector.SetActive(false);
                break;
            case "color":
                if(this.rewardCode == rewardCode)
                    outlineSelector.SetActive(true);
                else outlineSelector.SetActive(false);
                break;
            case "avatar":
                if(this.rewardCode == rewardCode)
                    outlineSelector.SetActive(true);
                else outlineSelector.SetActive(false);
                break;
            case "background":
                if(this.rewardCode == rewardCode)
                    outlineSelector.SetActive(true);
                else outlineSelector.SetActive(false);
                break;
            case "scoring-effect":
                if(this.rewardCode == rewardCode)
                    outlineSelector.SetActive(true);
                else outlineSelector.SetActive(false);
                break;
            case "star-style":
                if(this.rewardCode == rewardCode)
                    outlineSelector.SetActive(true);
                else outlineSelector.SetActive(false);
                break;
            case "menu-track":
                if(this.rewardCode == rewardCode)
                    outlineSelector.SetActive(true);
                else outlineSelector.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Changes only the image tint, the lock object and the flag; unlike UnlockReward it raises no
    /// MenuEvents call.
    /// </summary>
    public void SetUnlocked(){
        rewardImage.color = Color.white;
        lockedObject.SetActive(false);
        unlocked = true;

        Debug.Log("SETTING UNLOCKED: " + rewardName);
    }
    
    /// <summary>
    /// Fills the button for a reward that has a description and an image; a null image falls back
    /// to the Resources sprite Sprites/MenuSongs/default.
    /// </summary>
    public void SetRewardData(string type, string code, string name, string description, int price, bool unlocked, Sprite image){  
        rewardType = type;
        rewardCode = code;
        rewardName = name;
        rewardPrice = price;
        rewardNameText.text = name;

        // An empty description disables the panel and leaves hasDescription as serialized; a
        // non-empty one turns on the hover slide.
        if(description.Length == 0)
            descriptionPanel.SetActive(false);
        else hasDescription = true;

        // A false unlocked argument never relocks a button that is already unlocked.
        if(unlocked){
            lockedObject.SetActive(false);
            this.unlocked = true;
        }

        // A price of 150 is shown as "x150".
        priceText.text = "x" + price.ToString();

        if(image != null){
            rewardImage.sprite = image;
        }else{
            rewardImage.sprite = Resources.Load<Sprite>("Sprites/MenuSongs/default");
        }
    }

    /// <summary>
    /// Variant with no description or image; hasDescription is forced off, so hovering never moves
    /// the panel.
    /// </summary>
    public void SetRewardAlias(string type, string code, string name, int price, bool unlocked){  
        rewardType = type;
        rewardCode = code;
        rewardName = name;
        rewardPrice = price;
        hasDescription = false;
        rewardNameText.text = name;

        if(unlocked){
            lockedObject.SetActive(false);
            this.unlocked = true;
        }

        priceText.text = "x" + price.ToString();

    }

    /// <summary>
    /// The button is marked unlocked locally before DoUnlockReward receives the price, type and
    /// code.
    /// </summary>
    void UnlockReward(){
        lockedObject.SetActive(false);
        unlocked = true;
        MenuEvents.current.DoUnlockReward(rewardPrice, rewardType, rewardCode);
    }

    /// <summary>
    /// Unlocked buttons broadcast the selection. Locked ones compare the saved mojo with
    /// rewardPrice: with 200 mojo, or exactly 150, against a price of 150, the unlock animation
    /// object is shown and UnlockReward runs; with 100 mojo only DoShowNotEnoughMojo is raised.
    /// </summary>
    void SelectButton(){
        if(unlocked)
            MenuEvents.current.DoSelectCustomizationElement(rewardType, rewardCode);
        else {
            if(DataPersistanceManager.instance.GetCurrentGameData().mojo >= rewardPrice){
                unlockAnimationObject.SetActive(true);
                UnlockReward();
            } else{
                MenuEvents.current.DoShowNotEnoughMojo();
            }
        }
    }

    /// <summary>
    /// Besides the description slide (to x 447 with a fade over 0.3 s), a Canvas with
    /// overrideSorting and sortingOrder 50 is added so the hovered button draws above its
    /// neighbours. A GraphicRaycaster is added too, so the nested canvas still receives pointer
    /// events. Locked buttons also request the mojo display.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if(hasDescription){
            descriptionPanel.GetComponent<RectTransform>().DOAnchorPosX(447f, 0.3f).SetEase(Ease.OutSine);
            descriptionPanel.GetComponent<CanvasGroup>().DOFade(1f, 0.3f).SetEase(Ease.OutSine);
        }
        
        gameObject.AddComponent<Canvas>();
        gameObject.GetComponent<Canvas>().overrideSorting = true;
        gameObject.GetComponent<Canvas>().sortingOrder = 50;
        gameObject.AddComponent<GraphicRaycaster>();

        if(!unlocked){
            MenuEvents.current.DoShowMojo();
        }

    }

    /// <summary>
    /// Reverses the hover: the panel goes back to x 0 and fades out, and the temporary
    /// GraphicRaycaster and Canvas are destroyed only when a Canvas is present.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if(hasDescription){
            descriptionPanel.GetComponent<RectTransform>().DOAnchorPosX(0f, 0.3f).SetEase(Ease.OutSine);
            descriptionPanel.GetComponent<CanvasGroup>().DOFade(0f, 0.3f).SetEase(Ease.OutSine);
        }
        if(gameObject.GetComponent<Canvas>() != null){
            Destroy(gameObject.GetComponent<GraphicRaycaster>());
            Destroy(gameObject.GetComponent<Canvas>());
        }
    }
}
