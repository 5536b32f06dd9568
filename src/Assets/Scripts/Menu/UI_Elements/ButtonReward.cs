/*
 * Runs a customization reward button with two locks: a mojo price and a VIP gate set through
 * SetVIPStatus. It is filled through SetRewardData or SetRewardAlias. A click selects the reward
 * when both locks are open; otherwise it shows the VIP message, buys the reward if the player has
 * enough mojo, or shows the not-enough-mojo message. Locked avatars are hidden behind "???" and a
 * dark grey tint until they are unlocked. Selection is shared through
 * MenuEvents.onSelectCustomizationElement while the button is enabled, and hovering reports a name
 * and description to MenuEvents.ShowRewardInfo and plays the highlight state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ButtonReward : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    string rewardCode;

    [SerializeField]
    string rewardName;

    [SerializeField]
    string rewardDescription;

    [SerializeField]
    string rewardType;

    [SerializeField]
    GameObject selectedIcon;

    [SerializeField]
    GameObject lockedObject;

    [SerializeField]
    GameObject vipLockedObject;

    [SerializeField]
    GameObject unlockAnimationObject;

    [SerializeField]
    Image rewardImage;

    [SerializeField]
    TMP_Text rewardNameText, priceText;
    
    [SerializeField]
    bool hasDescription, unlocked;

    /// <summary>
    /// Mirrors the selected icon; it blocks hover triggers and replays Selected_M on enable.
    /// </summary>
    bool selected;

    [SerializeField]
    int rewardPrice;

    [SerializeField]
    Animator animator;

    /// <summary>
    /// Stays true unless SetVIPStatus(false) is called, so a reward with no VIP gate counts as open
    /// on that lock.
    /// </summary>
    [SerializeField]
    bool vipUnlocked = true;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(SelectButton);
        // Keeping animator state across disable, together with the Selected_M trigger in OnEnable,
        // keeps a selected button looking selected after it is hidden and shown again.
        animator.keepAnimatorStateOnDisable = true;    
    }
    void OnEnable()
    {
        // The subscription lasts only while the button is enabled, so selection broadcasts raised
        // while it is disabled do not reach it.
        MenuEvents.current.onSelectCustomizationElement += ShowSelectedReward;
        if(selected)
            animator.SetTrigger("Selected_M");
    }

    private void OnDisable()
    {
        MenuEvents.current.onSelectCustomizationElement -= ShowSelectedReward;
    }
    /// <summary>
    /// Marks the button selected directly, without a broadcast or an animator trigger.
    /// </summary>
    public void SetSelectedReward(){
        selectedIcon.SetActive(true);
        selected = true;

    }

    /// <summary>
    /// Only the code is compared, not this button's own type. Every enabled button therefore reacts
    /// to a broadcast of any of the seven listed types: the one whose code matches goes to
    /// Selected_M, and the rest are cleared to Normal_M. A type outside the seven changes nothing.
    /// </summary>
    void ShowSelectedReward(string rewardType, string rewardCode){
        switch(rewardType){
            case "alias":
                if(this.rewardCode == rewardCode) {
                    selectedIcon.SetActive(true);
                    selected = true;
                    animator.SetTrigger("Selected_M");
                }
                else {
                    selectedIcon.SetActive(false);
                    selected = false;
                    animator.SetTrigger("Normal_M");
                }
                break;
            case "color":
                if(this.rewardCode == rewardCode){
                    selectedIcon.SetActive(true);
                    selected = true;
                    animator.SetTrigger("Selected_M");
                }
                else{
                    selectedIcon.SetActive(false);
                    selected = false;
                    animator.SetTrigger("Normal_M");
                }
                break;
            case "avatar":
                if(this.rewardCode == rewardCode){
                    selectedIcon.SetActive(true);
                    selected = true;
                    animator.SetTrigger("Selected_M");
                }
                else{
                    selectedIcon.SetActive(false);
                    selected = false;
                    animator.SetTrigger("Normal_M");
                }
                break;
            case "background":
                if(this.rewardCode == rewardCode){
                    selectedIcon.SetActive(true);
                    selected = true;
                    animator.SetTrigger("Selected_M");
                }
                else{
                    selectedIcon.SetActive(false);
                    selected = false;
                    animator.SetTrigger("Normal_M");
                }
                break;
            case "scoring-effect":
                if(this.rewardCode == rewardCode){
                    selectedIcon.SetActive(true);
                    selected = true;
                    animator.SetTrigger("Selected_M");
                }
                else{
                    selectedIcon.SetActive(false);
                    selected = false;
                    animator.SetTrigger("Normal_M");
                }
                break;
            case "star-style":
                if(this.rewardCode == rewardCode){
                    selectedIcon.SetActive(true);
                    selected = true;
                    animator.SetTrigger("Selected_M");
                }
                else{
                    selectedIcon.SetActive(false);
                    selected = false;
                    animator.SetTrigger("Normal_M");
                }
                break;
            case "menu-track":
                if(this.rewardCode == rewardCode){
                    selectedIcon.SetActive(true);
                    selected = true;
                    animator.SetTrigger("Selected_M");
                }
                else{
                    selectedIcon.SetActive(false);
                    selected = false;
                    animator.SetTrigger("Normal_M");
                }
                break;
        }
    }

    /// <summary>
    /// The real name and white tint come back only for avatar rewards that have an image; unlike
    /// UnlockReward, no MenuEvents call is raised.
    /// </summary>
    public void SetUnlocked(){
        if(rewardImage != null && rewardType == "avatar"){
            rewardImage.color = Color.white;
            rewardNameText.text = rewardName;
        }
        lockedObject.SetActive(false);
        unlocked = true;

        Debug.Log("SETTING UNLOCKED: " + rewardName);
    }

    /// <summary>
    /// The name text turns gold (240, 171, 2) whatever the status. With VIP the image is tinted
    /// white. Without VIP, vipLockedObject appears and an avatar is masked as "???" in dark grey
    /// (61 of 255 per channel).
    /// </summary>
    public void SetVIPStatus(bool vipStatus)
    {
        vipLockedObject.SetActive(!vipStatus);
        
        rewardNameText.color = new Color((240/255f), (171/255f), (2/255f));

        if (vipStatus == true)
        {
            Debug.Log("SETTING UNLOCKED: " + rewardName);
            if (rewardImage != null)
            {
                rewardImage.color = Color.white;
            }
        }
        else
        {
            if (rewardType == "avatar")
            {
                rewardNameText.text = "???";
                rewardImage.color = new Color(61 / 255f, 61 / 255f, 61 / 255f);
            }
        }

        vipUnlocked = vipStatus;
    }


    /// <summary>
    /// The description is kept for the hover info. A locked avatar shows "???" over a dark grey
    /// image, while unlocked rewards are tinted white. A null image falls back to
    /// Sprites/MenuSongs/default, and a price of 150 reads "x150".
    /// </summary>
    public void SetRewardData(string type, string code, string name, string description, int price, bool unlocked, Sprite image){  
        rewardType = type;
        rewardCode = code;
        rewardName = name;
        rewardPrice = price;
        rewardDescription = description;
        rewardNameText.text = name;

        // An empty description leaves hasDescription as it was.
        if(description.Length > 0)
            hasDescription = true;

        if (unlocked)
        {
            lockedObject.SetActive(false);
            this.unlocked = true;
            rewardImage.color = Color.white;
        } else
        {
            if (rewardType == "avatar")
            {
                rewardNameText.text = "???";
                rewardImage.color = new Color(61 / 255f, 61 / 255f, 61 / 255f);
            }
        }
        

        priceText.text = "x" + price.ToString();

        if(image != null){
            rewardImage.sprite = image;
        }else{
            rewardImage.sprite = Resources.Load<Sprite>("Sprites/MenuSongs/default");
        }
    }

    /// <summary>
    /// Variant with no description or image; a false unlocked argument does not relock the button.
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
    /// Reveals an avatar's name and image, marks the button unlocked, then hands the price, type
    /// and code to DoUnlockReward.
    /// </summary>
    void UnlockReward(){
        if (rewardImage != null && rewardType == "avatar")
        {
            rewardImage.color = Color.white;
            rewardNameText.text = rewardName;
        }
        lockedObject.SetActive(false);
        unlocked = true;
        MenuEvents.current.DoUnlockReward(rewardPrice, rewardType, rewardCode);
    }

    /// <summary>
    /// The VIP lock is checked before the price, so a VIP-gated reward shows the VIP message
    /// however much mojo the player has. Otherwise a locked reward is bought when mojo is at least
    /// the price: 300 mojo against a price of 300 unlocks it, while 299 shows the not-enough-mojo
    /// message.
    /// </summary>
    void SelectButton(){
        if (unlocked && vipUnlocked)
        {
            MenuEvents.current.DoSelectCustomizationElement(rewardType, rewardCode);
        }
        else
        {
            if (!vipUnlocked)
            {
                MenuEvents.current.DoShowVipMessage("reward");
            }
            else if(DataPersistanceManager.instance.GetCurrentGameData().mojo >= rewardPrice){
                unlockAnimationObject.SetActive(true);
                UnlockReward();
            } 
            else
            {
                MenuEvents.current.DoShowNotEnoughMojo();
            } 
        }
    }

    /// <summary>
    /// Locked rewards hide their real name and description behind placeholders and also request the
    /// mojo display; the highlight trigger is skipped while the button is selected.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        string name, description;
        if(!unlocked){ 
            MenuEvents.current.DoShowMojo();
            
            name = "???";
            description = "Unlock this reward to know more about it.";
        }else{
            name = rewardName;
            description = rewardDescription;
        }

        if(selected == false)
            animator.SetTrigger("Highlighted_M");
        MenuEvents.current.ShowRewardInfo(name, description);
    }

    /// <summary>
    /// Leaves the Selected_M state alone on selected buttons.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if(selected == false)
            animator.SetTrigger("Normal_M");
    }
}
