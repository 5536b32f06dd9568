/*
 * Shows one saved profile's name, cursor avatar and colour gradient, and a click broadcasts its
 * profileId through MenuEvents.DoSelectCard. Every bar listens to onSelectedCard, so the broadcast
 * marks the matching bar as selected and returns every other bar to normal. The animator drives
 * the Normal_M, Highlighted_M and Selected_M states, and hover effects are suppressed while the
 * bar is selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonProfileBar : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    UIGradient barColor;

    [SerializeField]
    TextMeshProUGUI textPlayerName;

    [SerializeField]
    Image imageAvatar;

    [SerializeField]
    string profileId;

    [SerializeField]
    GameObject selectedMark;

    /// <summary>
    /// Set only by the SelectThisProfile overloads; it blocks hover triggers and replays Selected_M
    /// on enable.
    /// </summary>
    bool selected;

    [SerializeField]
    Animator animator;


    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(SelectProfile);

        MenuEvents.current.onSelectedCard += SelectThisProfile;
    }

    private void Awake() {
        // Keeping animator state across disable, together with the trigger in OnEnable, keeps a
        // selected bar looking selected after it is hidden and shown again.
        animator.keepAnimatorStateOnDisable = true;    
    }

    private void OnEnable() {
        if(selected)
            animator.SetTrigger("Selected_M");
    }

    private void OnDestroy()
    {
        MenuEvents.current.onSelectedCard -= SelectThisProfile;
    }

    void SelectProfile(){
        MenuEvents.current.DoSelectCard(profileId);
    }

    /// <summary>
    /// A missing avatar sprite falls back to "manedwulf" and a missing ColorData to "golden"; the
    /// gradient then takes the dark and bright main colours of that asset.
    /// </summary>
    public void SetCardInfo (GameData data, string playerKey){
        textPlayerName.text = data.playerName;
        profileId = playerKey;
        
        string avatarName = data.avatarName;
        string avatarColor = data.color;

        Sprite avatarSprite = Resources.Load<Sprite>("Sprites/Avatars Cursor/" + avatarName);
        if(avatarSprite != null){
            imageAvatar.sprite = avatarSprite;
        }else{
            imageAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatars Cursor/manedwulf");
        }

        ColorData colorData = Resources.Load<ColorData>("Customization/Colors/" + avatarColor);
        ColorData cosmeticColorData = colorData != null ? colorData : Resources.Load<ColorData>("Customization/Colors/golden");

        barColor.m_color1 = cosmeticColorData.gadientMainDark;
        barColor.m_color2 = cosmeticColorData.gadientMainBright;
        
        // Turning the gradient off and on makes Unity run its OnDisable and OnEnable again after
        // its colours change.
        barColor.enabled = false;
        barColor.enabled = true;
    }
    
    /// <summary>
    /// Marks the bar selected without firing an animator trigger; OnEnable plays Selected_M if the
    /// bar is enabled again later.
    /// </summary>
    public void SelectThisProfile(){
        selectedMark.SetActive(true);
        selected = true;

    }

    /// <summary>
    /// With bars "a" and "b", selecting "b" sends bar "b" to Selected_M and bar "a" to Normal_M.
    /// </summary>
    public void SelectThisProfile(string profileId){
        if(profileId == this.profileId){
            selectedMark.SetActive(true);
            selected = true;
            animator.SetTrigger("Selected_M");
        }else{
            selectedMark.SetActive(false);
            selected = false;
            animator.SetTrigger("Normal_M");
            
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(selected == false)
            animator.SetTrigger("Highlighted_M");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(selected == false)
            animator.SetTrigger("Normal_M");
    }
}
