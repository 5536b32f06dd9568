/*
 * Sets up the season banner each time the object is enabled. With no season data or an empty
 * codeName, it hides the discover button and fades in the current banner image. Otherwise it shows
 * the button, sets the localized season or event label token and loads the banner asynchronously.
 * SetBannerImage fetches a remote jpg named after codeName and falls back to defaultBanner on an
 * error or a null result. The discover button opens the season info menu.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using TMPro;
using Lean.Localization;

public class BannerSeason : MonoBehaviour
{
    [SerializeField] private Image imageBanner;
    [SerializeField] private Sprite defaultBanner;

    [SerializeField] private GameObject buttonDiscover;
    [SerializeField] private GameObject seasonInfoMenu;

    [SerializeField] private TextMeshProUGUI textButton;
    [SerializeField] private LeanToken tokenSeason;

    private void Start()
    {
        buttonDiscover.GetComponent<Button>().onClick.AddListener(OpenSeasonInfo);

        imageBanner.DOFade(0f, 0);
    }

    private void OnEnable()
    {
        if (StateDataController.seasonData == null || StateDataController.seasonData.codeName == "")
        {
            buttonDiscover.SetActive(false);
            imageBanner.DOFade(1f, 0.3f);
        }
        else
        {
            buttonDiscover.SetActive(true);

            string seasonType = StateDataController.seasonData.type;
            // Type values other than "season" and "event" leave the token as it was.
            switch (seasonType)
            {
                case "season":
                    tokenSeason.SetValue(LeanLocalization.GetTranslationText("button-text-season"));
                    break;
                case "event":
                    tokenSeason.SetValue(LeanLocalization.GetTranslationText("button-text-event"));
                    break;
            }

            SetBannerImage();
        }
    }

    public async void SetBannerImage()
    {
        Sprite bannerSprite;
        try
        {
            // Builds "<assetsOnlineUrl>images/seasons/<codeName>.jpg"; a thrown exception or a
            // null sprite both end in defaultBanner being shown.
            bannerSprite = await GameUtilities.GetRemoteSprite(StateDataController.assetsOnlineUrl + "images/seasons/" + StateDataController.seasonData.codeName + ".jpg");
        }
        catch
        {
            bannerSprite = defaultBanner;
        }
        if (bannerSprite == null)
        {
            bannerSprite = defaultBanner;
        }
        imageBanner.sprite = bannerSprite;
        imageBanner.DOFade(1f, 0.3f);
    }

    private void OpenSeasonInfo()
    {
        seasonInfoMenu.SetActive(true);
    }
}
