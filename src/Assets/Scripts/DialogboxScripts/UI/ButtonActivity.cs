/*
 * Activity tile that pops in when enabled, reveals its light, gradient, label and (when assigned)
 * blur and logo on hover, and hides them on exit. A click starts the tile's configured activity
 * through MenuEvents. SetInicialState runs on both enable and disable, so each appearance starts
 * with the hover visuals hidden. Before the activity starts, the click handler rebuilds
 * StateDataController.nonStopShufflePlayed, adding the keys of VIP songs when the player lacks VIP
 * status.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class ButtonActivity : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public EnumIds.Activity activity;

    [SerializeField]
    Image coverImage;
    [SerializeField]
    Image blurImage;
    [SerializeField]
    Image logoImage;
    [SerializeField]
    Image gradient;
    [SerializeField]
    TextMeshProUGUI textActivity;

    [SerializeField]
    GameObject songTitleCoverHolder;
    [SerializeField]
    GameObject coverBlurObject;
    [SerializeField]
    GameObject logoHolder;
    [SerializeField]
    GameObject lightObject;
    [SerializeField]
    GameObject textHolder;
    [SerializeField]
    GameObject gradientObject;

    [SerializeField]
    float showTimeDelay;

    void OnEnable(){
        SetInicialState();

        // Scale snaps to 0 with a zero-length tween, then grows to 1 over 0.25 s with an
        // overshoot, so the tile pops in each time it is enabled.
        Sequence startAnimation = DOTween.Sequence();
        startAnimation.Append(transform.DOScale(0, 0));
        startAnimation.Append(transform.DOScale(1,0.25f).SetEase(Ease.OutBack));
    }

    /// <summary>
    /// Zero-duration fades apply the hidden look at once. The blur and logo parts are optional and
    /// skipped when unassigned, while lightObject and gradient must be assigned. The logo starts at
    /// 0.6 scale, the same value OnPointerExit tweens it back to.
    /// </summary>
    public void SetInicialState()
    {
        if(coverBlurObject != null){
            coverBlurObject.GetComponent<Image>().DOFade(0,0);
        }

        lightObject.GetComponent<Image>().DOFade(0,0);
        gradient.DOFade(0,0);

        if(logoHolder != null){
            logoHolder.transform.GetChild(0).GetComponent<Image>().DOFade(0,0);
            logoHolder.transform.DOScale(0.6f,0f).SetEase(Ease.OutSine);
        }
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(StartActivity);
    }

    void StartActivity()
    {
        bool vipStatus = StateDataController.CheckForVipStatus();
        // The list is cleared on every click, then each VIP song key is added only when the player
        // has no VIP status, so a VIP player starts the activity with an empty list.
        StateDataController.nonStopShufflePlayed.Clear();

        foreach (KeyValuePair<string, Song> song in StateDataController.songs)
        {
            if (song.Value.isVipSong && !vipStatus)
            {
                StateDataController.nonStopShufflePlayed.Add(song.Key);
            }
        }

        MenuEvents.current.DoStartActivity(activity);
    }

    void OnDisable()
    {
        SetInicialState();
    }
    
    /// <summary>
    /// Blur and logo are animated only when both are assigned. Objects are activated before fading
    /// in because OnPointerExit deactivates them once their fades finish.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if(coverBlurObject != null && logoHolder != null){
            coverBlurObject.SetActive(true);
            coverBlurObject.GetComponent<Image>().DOFade(1,0.3f).SetEase(Ease.OutSine);
            logoHolder.SetActive(true);
            logoHolder.transform.GetChild(0).GetComponent<Image>().DOFade(1,0.3f).SetEase(Ease.OutSine);
            logoHolder.transform.DOScale(1,0.3f).SetEase(Ease.OutSine);
        }

        lightObject.SetActive(true);
        lightObject.GetComponent<Image>().DOFade(1,0.3f).SetEase(Ease.OutSine);
        gradientObject.SetActive(true);
        gradientObject.GetComponent<Image>().DOFade(1,0.3f).SetEase(Ease.OutSine);
        textHolder.gameObject.SetActive(true);

        // The label is forced transparent first and, when that zero-length fade completes, fades
        // back to full over 0.3 s.
        textActivity.DOFade(0,0).OnComplete(()=> 
        {
            textActivity.DOFade(1,0.3f).SetEase(Ease.OutSine);
        });
        
    }

    /// <summary>
    /// Deactivation happens in OnComplete callbacks, so each element is hidden only after its 0.3 s
    /// fade-out ends. The light and gradient objects fade out but stay active.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if(coverBlurObject != null && logoHolder != null){
            coverBlurObject.GetComponent<Image>().DOFade(0,0.3f).SetEase(Ease.OutSine).OnComplete(()=>
            {
                coverBlurObject.SetActive(false);
            });
            logoHolder.transform.DOScale(0.6f,0.3f).SetEase(Ease.OutSine);
            logoHolder.transform.GetChild(0).GetComponent<Image>().DOFade(0,0.3f).SetEase(Ease.OutSine).OnComplete(()=>
            {
                logoHolder.SetActive(false);
            });
        }
        
        lightObject.GetComponent<Image>().DOFade(0,0.3f).SetEase(Ease.OutSine);
        gradientObject.GetComponent<Image>().DOFade(0,0.3f).SetEase(Ease.OutSine);
        textActivity.DOFade(0,0.3f).SetEase(Ease.OutSine).OnComplete(()=>
         {
             textHolder.gameObject.SetActive(false);
         });
    }
}
