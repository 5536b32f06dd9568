/*
 * Fills a local song-pack menu button from StateDataController and opens that pack when clicked.
 * Call SetCodeNameSongPack before LoadSongPackData, because every lookup reads songPackCodeName.
 * SetData works in a fixed order: it sets the name, description and author text, then waits for
 * the cover from the pack's asset bundle, with a default cover as fallback. It then sets the song
 * count and the tint, and finally raises MenuEvents.DoLoadNextSongPack. OnEnable plays a staggered
 * pop-in, and the pointer handlers fade the info panel in and out.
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


public class ButtonSongPackInfoSetter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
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
    private int stars = 0;

    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(ShowSongPack);
    }

    /// <summary>
    /// Starts SetData without awaiting it, so the caller returns before the cover has loaded.
    /// </summary>
    public void LoadSongPackData()
    {
        async UniTask LoadAsync()
        {
            SetData().Forget();
        }
        LoadAsync();
    }

    void OnEnable()
    {
        // Snaps the scale to zero, waits siblingIndex × showTimeDelay, then scales to 1 over 0.25s
        // with an OutBack overshoot. For example, the third child (index 2) with a delay of 0.1
        // waits 0.2s, so buttons cascade in.
        Sequence sequence = DOTween.Sequence();
        sequence.Append(transform.DOScale(0f, 0f));
        sequence.AppendInterval(transform.GetSiblingIndex() * showTimeDelay);
        sequence.Append(transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack));
        // Keeps the info panel hidden until the pointer enters.
        canvasInfo.alpha = 0f;
    }

    public async UniTaskVoid SetData()
    {
        // Indexing throws if the code is not in songPacks; only SetSongPackColor checks
        // ContainsKey, and it runs later.
        textSongPackName.text = StateDataController.songPacks[songPackCodeName].name;
        textSongPackDescription.text = StateDataController.songPacks[songPackCodeName].description;
        textMadeBy.text = "By " + StateDataController.songPacks[songPackCodeName].tagMadeBy;

        // Looks for an asset named code + "_cover" in the pack's bundle; LoadAsSprite gives null
        // when the pack has no bundle.
        Sprite sprite = await LoadAsSprite(songPackCodeName + "_cover");
        if (sprite != null)
        {
            coverImage.sprite = sprite;
        }
        else
        {
            coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
        }
        // Fades the cover's CanvasGroup to full opacity over 0.5s, whichever sprite was chosen.
        coverImage.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);

        SetSongsCount();
        SetSongPackColor();

        // Raised only after the cover await and the count and colour steps, so the next pack is
        // requested once this button is filled.
        MenuEvents.current.DoLoadNextSongPack();
    }

    async UniTask<Sprite> LoadAsSprite(string path)
    {
        if (StateDataController.songPackCodeNameToAssetBundle.ContainsKey(songPackCodeName))
        {
            AssetBundle assetBundle = StateDataController.songPackCodeNameToAssetBundle[songPackCodeName];
            // The "as" cast yields null when the asset is missing or is not a Sprite, which sends
            // SetData to the default cover.
            return await assetBundle.LoadAssetAsync<Sprite>(path) as Sprite;
        }
        else
        {
            return null;
        }

    }

    public void SetSongsCount()
    {
        int count = 0;
        // Counts only the pack's songs that are present in StateDataController.songs. For example,
        // 5 listed codes with 3 loaded shows "3 Songs".
        foreach (string songCode in StateDataController.songPacks[songPackCodeName].songCodes)
        {
            if (StateDataController.songs.ContainsKey(songCode)) { count++; }
        }
        songPackText.text = count.ToString() + " Songs";
    }

    public void SetSongPackColor()
    {
        Color colorAsColor = Color.gray;
        if (StateDataController.songPacks.ContainsKey(songPackCodeName))
        {
            string songPackColor = StateDataController.songPacks[songPackCodeName].color;
            // The colour is stored without "#", so "FF8800" parses to orange. A missing pack or an
            // unparsable string leaves the tint gray.
            if (ColorUtility.TryParseHtmlString("#" + songPackColor, out Color color))
            {
                colorAsColor = color;
            }
        }
        lightColor.color = colorAsColor;
        imageHolder.color = colorAsColor;
        // Also tints the Image on the info panel's object, so that object must carry an Image
        // component.
        canvasInfo.gameObject.GetComponent<Image>().color = colorAsColor;
    }

    public void SetCodeNameSongPack(string name)
    {
        songPackCodeName = name;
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
        // Hover shows the info panel over 0.3s; OnPointerExit reverses it.
        canvasInfo.DOFade(1f, 0.3f).SetEase(Ease.OutQuad);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        canvasInfo.DOFade(0f, 0.3f).SetEase(Ease.OutQuad);
    }
    #endregion

    private void ShowSongPack()
    {
        // The false flag opens the pack as a local one, where the online button passes true.
        MenuEvents.current.OpenSongPack(songPackCodeName, false);
    }
}
