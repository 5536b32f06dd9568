/*
 * Fills an online song-pack menu button from StateDataController.onlineSongPacks and opens that
 * pack in online mode when clicked. SetSongPackData stores the code, fills the text, starts the
 * web cover download without awaiting it, then sets the song count and the tint. OnEnable plays
 * the same staggered pop-in as the local pack button, and hovering fades the info panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;
using DG.Tweening.Core;

using DG.Tweening.Plugins.Options;
using UnityEngine.Events;
using Cysharp.Threading.Tasks;


public class ButtonSongPackOnline : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] string songPackCodeName = default;
    [SerializeField] Image coverImage = default;
    [SerializeField] Image imageHolder = default;
    [SerializeField] Image lightColor = default;
    [SerializeField] int coverId = default;
    [SerializeField] TextMeshProUGUI songPackText = default;
    [SerializeField] TextMeshProUGUI textSongPackName = default;
    [SerializeField] TextMeshProUGUI textSongPackDescription = default;
    [SerializeField] TextMeshProUGUI textMadeBy = default;
    [SerializeField] CanvasGroup canvasInfo = default;
    [SerializeField] float showTimeDelay = default;

    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(ShowSongPack);
    }

    void OnEnable()
    {
        Sequence sequence = DOTween.Sequence();
        sequence.Append(transform.DOScale(0f, 0f));
        // The wait before the pop-in grows with the sibling index, so the 4th child (index 3) with
        // a delay of 0.05 waits 0.15s.
        sequence.AppendInterval(transform.GetSiblingIndex() * showTimeDelay);
        sequence.Append(transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack));
        canvasInfo.alpha = 0f;
    }

    public void SetSongPackData(string songPackCodeName)
    {
        // Stored first because SetCoverImageWeb, SetSongsCount and SetSongPackColor all read the
        // field.
        this.songPackCodeName = songPackCodeName;
        // Throws if the code is missing from onlineSongPacks.
        textSongPackName.text = StateDataController.onlineSongPacks[songPackCodeName].songPackName;
        textSongPackDescription.text = StateDataController.onlineSongPacks[songPackCodeName].songPackDescription;
        textMadeBy.text = "By " + StateDataController.onlineSongPacks[songPackCodeName].madeBy;

        // Check songpack images
        SetCoverImageWeb();

        // The cover download above is async void and still running here, so the count and tint
        // appear before the cover.
        SetSongsCount();
        SetSongPackColor();
    }

    /// <summary>
    /// Async void: no caller can await it or observe its exceptions.
    /// </summary>
    public async void SetCoverImageWeb()
    {
        // The URL is onlineSongPacksUrl + code + ".jpg", so the code "rock" requests the base
        // followed by "rock.jpg". A null result falls back to the default cover.
        Sprite sprite = await GameUtilities.GetRemoteSprite(StateDataController.onlineSongPacksUrl + songPackCodeName + ".jpg");
        if (sprite != null)
        {
            coverImage.sprite = sprite;
        }
        else
        {
            coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
        }
        coverImage.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
    }

    public void SetSongsCount()
    {
        // Counts every listed code, because none of these songs needs to be installed locally.
        int count = StateDataController.onlineSongPacks[songPackCodeName].songCodes.Count;
        songPackText.text = count.ToString() + " Songs";
    }

    public void SetSongPackColor()
    {
        Color colorAsColor = Color.gray;
        if (StateDataController.onlineSongPacks.ContainsKey(songPackCodeName))
        {
            // Uses menuColor as a hex string without "#"; when parsing fails the tint stays gray.
            string songPackColor = StateDataController.onlineSongPacks[songPackCodeName].menuColor;
            if (ColorUtility.TryParseHtmlString("#" + songPackColor, out Color color))
            {
                colorAsColor = color;
            }
        }
        lightColor.color = colorAsColor;
        imageHolder.color = colorAsColor;
        canvasInfo.gameObject.GetComponent<Image>().color = colorAsColor;
    }

    public string GetSongPackCodeName()
    {
        return songPackCodeName;
    }

    public void SetCoverId(int id)
    {
        coverId = id;
    }

    public int GetCoverId()
    {
        return coverId;
    }
    #region Mouse Events
    public void OnPointerEnter(PointerEventData eventData)
    {
        canvasInfo.DOFade(1f, 0.3f).SetEase(Ease.OutQuad);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        canvasInfo.DOFade(0f, 0.3f).SetEase(Ease.OutQuad);
    }
    #endregion
    private void ShowSongPack()
    {
        // The true flag opens the pack in online mode.
        MenuEvents.current.OpenSongPack(songPackCodeName, true);
    }
}
