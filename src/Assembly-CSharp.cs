/*
 * Three menu behaviours that react to menu events and UI input. The search controller listens for
 * preview requests, moves a shared preview panel to the requested point and pushes it back inside
 * four limit markers before showing it. The season panel scales in when enabled, fills its texts
 * from the current season data and fades in a remotely loaded logo once it arrives. The settings
 * screen keeps exactly one of five sub-menus visible, chosen by an id string that arrives through
 * an event.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MenuSearchSongsController : MonoBehaviour
{
    [Header("Limit Positions")]
    [SerializeField] private RectTransform limitPositionLeft, limitPositionRight, limitPositionTop, limitPositionBottom;

    [Header("References")]
    [SerializeField] private CanvasScaler canvas;

    [Header("Preview Player")]
    [SerializeField] private GameObject previewPlayer; private RectTransform previewPlayerRect;
    void Start()
    {
        previewPlayerRect = previewPlayer.GetComponent<RectTransform>();

        MenuEvents.current.onPreviewPlay += PlayPreview;
    }

    private void OnDestroy()
    {
        MenuEvents.current.onPreviewPlay -= PlayPreview;
    }

    private void PlayPreview(bool isSeachPreview, string songCodeName, Vector2 previewPosition)
    {
        if (isSeachPreview)
        {
            previewPlayer.SetActive(false);

            // The panel is placed at the requested point first, so the limit checks below read its
            // real world position; this copy holds the corrected target.
            Vector3 position = previewPosition;
            previewPlayer.transform.position = previewPosition;

            // Converts reference-resolution sizes to screen units, e.g. a 1080 reference height on
            // a 2160-pixel screen gives 2, so a 400-wide panel has a half width of 400.
            float scaleFactor = Screen.height / canvas.referenceResolution.y;

            float halfPreviewWidth = previewPlayerRect.sizeDelta.x / 2 * scaleFactor;
            float halfPreviewHeight = previewPlayerRect.sizeDelta.y / 2 * scaleFactor;

            // Left is tested before right, so at most one horizontal correction applies; the
            // vertical checks below keep any x already chosen here.
            if (previewPlayerRect.position.x - halfPreviewWidth < limitPositionLeft.position.x)
            {
                position = new Vector2(limitPositionLeft.position.x + halfPreviewWidth, previewPlayerRect.position.y);
            }
            else if (previewPlayerRect.position.x + halfPreviewWidth > limitPositionRight.position.x)
            {
                position = new Vector2(limitPositionRight.position.x - halfPreviewWidth, previewPlayerRect.position.y);
            }

            if (previewPlayerRect.position.y + halfPreviewHeight > limitPositionTop.position.y)
            {
                position = new Vector2(position.x, limitPositionTop.position.y - halfPreviewHeight);
            }
            else if (previewPlayerRect.position.y - halfPreviewHeight < limitPositionBottom.position.y)
            {
                position = new Vector2(position.x, limitPositionBottom.position.y + halfPreviewHeight);
            }

            // The panel is activated before the final position is written, and it was hidden at
            // the start of this path.
            previewPlayer.SetActive(true);
            previewPlayerRect.position = position;

            previewPlayer.GetComponent<PreviewPlayerController>().SetSongInfo(songCodeName);
        }
    }

    private void OnEnable()
    {
        // Hides any preview left showing from an earlier visit whenever this menu is shown again.
        previewPlayer.SetActive(false);
    }
}

public class MenuSeasonInfo : MonoBehaviour
{
    [SerializeField] private Image imageSeasonLogo;
    [SerializeField] private TMPro.TextMeshProUGUI textTitle;
    [SerializeField] private TMPro.TextMeshProUGUI textdescription;
    [SerializeField] private Button buttonContinue;

    private void Start()
    {
        buttonContinue.onClick.AddListener(Continue);
        // A zero-duration fade hides the logo at once, so nothing shows until a sprite has loaded.
        imageSeasonLogo.DOFade(0, 0);
    }

    private void OnEnable()
    {
        // Starts from zero scale so that each enable plays the pop-in.
        transform.localScale = new Vector3(0, 0, 0);
        transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
        SetLogoImage();

        string type = "";
        // An unknown type leaves the word out of the title, e.g. name "Winter" with type "season"
        // gives "The Winter Season is here!".
        switch (StateDataController.seasonData.type)
        {
            case "season":
                type = "Season";
                break;
            case "event":
                type = "Event";
                break;
            default:
                break;
        }
        textTitle.text = "The " + StateDataController.seasonData.name + " " + type + " is here!";
        textdescription.text = StateDataController.seasonData.description;
    }

    /// <summary>
    /// Runs without being awaited; if the load throws or returns null, the logo stays faded out.
    /// </summary>
    public async void SetLogoImage()
    {
        Sprite sprite_result;
        try
        {
            sprite_result = await GameUtilities.GetRemoteSprite(StateDataController.onlineSeasonsUrl + StateDataController.seasonData.codeName + "_logo.jpg");
        }
        catch
        {
            sprite_result = null;
        }

        if (sprite_result != null)
        {
            imageSeasonLogo.sprite = sprite_result;
            imageSeasonLogo.DOFade(1, 0.3f);
        }
    }

    private void Continue(){
        // The panel is deactivated only after the shrink finishes, so the next enable starts
        // cleanly from OnEnable.
        transform.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() => {
            gameObject.SetActive(false);
        });
    }
}

public class MenuSettings : MonoBehaviour
{
    [Header("Menus")]
    [SerializeField] private GameObject menuAudioLanguage;
    [SerializeField] private GameObject menuDisplay;
    [SerializeField] private GameObject menuInterface;
    [SerializeField] private GameObject menuStorage;
    [SerializeField] private GameObject menuCredits;

    private void Start()
    {
        MenuEvents.current.onOpenOptionsMenu += OpenMenu;

        // Unity calls OnEnable before Start, so the event raised on the first enable fires before
        // this listener is attached; this direct call covers that first opening.
        OpenMenu("audio-language");
    }

    private void OnDestroy()
    {
        MenuEvents.current.onOpenOptionsMenu -= OpenMenu;
    }

    private void OnEnable()
    {
        // Going through the event also tells every other listener that the audio-language page is
        // open.
        MenuEvents.current.DoOpenOptionsMenu("audio-language");
    }

    /// <summary>
    /// Hides all five sub-menus first and then shows the one whose id matches; an unknown id leaves
    /// every sub-menu hidden.
    /// </summary>
    private void OpenMenu(string menuId)
    {
        menuAudioLanguage.SetActive(false);
        menuDisplay.SetActive(false);
        menuInterface.SetActive(false);
        menuStorage.SetActive(false);
        menuCredits.SetActive(false);

        switch (menuId){
            case "audio-language":
                menuAudioLanguage.SetActive(true);
            break;
            case "display":
                menuDisplay.SetActive(true);
            break;
            case "interface":
                menuInterface.SetActive(true);
            break;
            case "storage":
                menuStorage.SetActive(true);
            break;
            case "credits":
                menuCredits.SetActive(true);
            break;
            default:
            break;
        }
    }
}
