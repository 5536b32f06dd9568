/*
 * Fills and animates a song card. SetCoverData loads sprites from the song's asset bundle or zip,
 * falling back to default resources, and writes the title, artist, saved score, stars and
 * difficulty bars. While enabled, the card listens to SongListController's beat events and plays
 * pulse, shine, bright-mask and periodic sweep sequences. In compact view the coach and title
 * images are neither set nor animated. FadeOutCover kills the beat sequences, hides the cover and
 * deactivates the card, and FadeInCover fades and scales the images back in.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SongCardInfo : MonoBehaviour
{
    [Header("Images")]
    [SerializeField] private Image imageBackground;
    [SerializeField] private Image imageCoach;
    [SerializeField] private Image imageTitle;
    [SerializeField] private Image imageBackShine;
    [SerializeField] private Image imageStars;

    [Header("Transforms")]
    [SerializeField] private Transform swipeStartPos;
    [SerializeField] private Transform swipeEndPos;
    [SerializeField] private Transform swipeObject;
    [SerializeField] private Transform brightMask;
    [SerializeField] private Transform brightStartPos;
    [SerializeField] private Transform brightEndPos;

    [Header("Texts")]
    [SerializeField] private TextMeshProUGUI textTitle;
    [SerializeField] private TextMeshProUGUI textArtist;
    [SerializeField] private TextMeshProUGUI textScore;

    [Header("Game Objects")]
    [SerializeField] private GameObject[] difficultyBar;
    [SerializeField] private GameObject labelSuperstar;
    [SerializeField] private GameObject labelMegastar;
    [SerializeField] private GameObject labelUltrastar;

    [Header("Variables")]
    [SerializeField] private bool compactView = false;
    /// <summary>
    /// Kept between calls. When no profile exists, SetStars reads no new value, so the previous
    /// count (0 on a fresh card) selects the labels and sprite.
    /// </summary>
    private int stars;

    private DG.Tweening.Sequence sequenceBright;
    private DG.Tweening.Sequence sequenceCoach;
    private DG.Tweening.Sequence sequenceBackground;
    private DG.Tweening.Sequence sequenceBackgroundShine;
    private DG.Tweening.Sequence sequenceSweep;

    /// <summary>
    /// Counts OnHighBeat calls since the last sweep.
    /// </summary>
    private int totalBeats = 0;

    private void OnEnable()
    {
        // The high-beat event runs OnLowBeat and the low-beat event runs OnHighBeat. OnDisable
        // removes the same pairs, so a disabled card stops reacting.
        SongListController.onHighBeat += OnLowBeat;
        SongListController.onLowBeat += OnHighBeat;

        imageBackShine.gameObject.SetActive(true);
        // A zero-duration move snaps the sweep object back to its start position.
        swipeObject.DOMove(swipeStartPos.position, 0f);
    }

    private void OnDisable()
    {
        imageBackShine.gameObject.SetActive(false);

        SongListController.onHighBeat -= OnLowBeat;
        SongListController.onLowBeat -= OnHighBeat;


        // Killing by id reaches only sequences given these exact id strings in OnLowBeat. The
        // other sequences are killed through their fields.
        DG.Tweening.DOTween.Kill("squenceBright");
        DG.Tweening.DOTween.Kill("sequenceCoach");
        sequenceBackground.Kill();
        sequenceBackgroundShine.Kill();
        sequenceSweep.Kill();

    }

    public void SetCoverData(string songName)
    {
        imageBackground.sprite = CheckResource(songName, "_cover_blur");
        if (!compactView)
        {
            imageCoach.sprite = CheckResource(songName, "_covercoach");
            imageTitle.sprite = CheckResource(songName, "_title");
        }

        SetStars(songName);

        // Get song title, artist and score from the loaded data.
        if (StateDataController.songs != null)
        {
            Song song;
            StateDataController.songs.TryGetValue(songName, out song);
            textTitle.text = song.name;
            textArtist.text = song.artist;

            int score = 0;
            // A song with no saved score shows 0, because TryGetValue sets score to its default on
            // a miss.
            DataPersistanceManager.instance.GetCurrentGameData().justdance_songScores.TryGetValue(songName, out score);
            textScore.text = score.ToString();
            SetCoverDifficulty(song.difficulty);
        }
    }


    /// <summary>
    /// Resolves songName + resource from the song's asset bundle, or from its zip path when the
    /// mapped bundle is null. For example, song "abc" with "_title" asks for "abc_title". If no
    /// sprite is found, it falls back to "Maps/default/default_title" from Resources. A song absent
    /// from songCodeNameToAssetBundle returns null, which clears the image's sprite.
    /// </summary>
    private Sprite CheckResource(string songName, string resource)
    {
        Sprite sprite = null;

        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName))
        {
            if(StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out AssetBundle bundle))
            {
                var imageResource = bundle != null ? bundle.LoadAsset<Sprite>(songName+ resource) : StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songName], songName + resource);

                sprite = imageResource != null ? imageResource : Resources.Load<Sprite>("Maps/default/default"+ resource);
            }
        }
        return sprite;
    }

    public void SetStars(string songCodeName)
    {
        if(DataPersistanceManager.instance.GetAllProfilesGameData().Count> 0)
        {
            DataPersistanceManager.instance.GetCurrentGameData().justdance_songStars.TryGetValue(songCodeName, out stars);
        }

        // Six to eight stars show exactly one of the three labels, and below six all three are
        // hidden. Above eight, the default case leaves the labels as they were.
        if (stars >= 6)
        {
            switch (stars)
            {
                case 6:
                    labelSuperstar.SetActive(true);
                    labelMegastar.SetActive(false);
                    labelUltrastar.SetActive(false);
                    break;
                case 7:
                    labelSuperstar.SetActive(false);
                    labelMegastar.SetActive(true);
                    labelUltrastar.SetActive(false);
                    break;
                case 8:
                    labelSuperstar.SetActive(false);
                    labelMegastar.SetActive(false);
                    labelUltrastar.SetActive(true);
                    break;
                default:
                    break;
            }
        }
        else
        {
            labelSuperstar.SetActive(false);
            labelMegastar.SetActive(false);
            labelUltrastar.SetActive(false);
        }

        // The path puts "0" before the count, so 3 stars loads "stars_03". A missing sprite falls
        // back to "stars_00".
        var sprite = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_0" + stars);
        if (sprite != null)
            imageStars.sprite = sprite;
        else
            imageStars.sprite = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_00");

    }

    /// <summary>
    /// Difficulty d from 0 to 3 lights bars 0 through d, so 2 lights bars 0, 1 and 2. Any other
    /// value leaves the bars unchanged. difficultyBar needs at least four entries.
    /// </summary>
    public void SetCoverDifficulty(int difficulty)
    {
        switch (difficulty)
        {
            case 0:
                difficultyBar[0].SetActive(true);
                difficultyBar[1].SetActive(false);
                difficultyBar[2].SetActive(false);
                difficultyBar[3].SetActive(false);
                break;
            case 1:
                difficultyBar[0].SetActive(true);
                difficultyBar[1].SetActive(true);
                difficultyBar[2].SetActive(false);
                difficultyBar[3].SetActive(false);
                break;
            case 2:
                difficultyBar[0].SetActive(true);
                difficultyBar[1].SetActive(true);
                difficultyBar[2].SetActive(true);
                difficultyBar[3].SetActive(false);
                break;
            case 3:
                difficultyBar[0].SetActive(true);
                difficultyBar[1].SetActive(true);
                difficultyBar[2].SetActive(true);
                difficultyBar[3].SetActive(true);
                break;
        }
    }



    /// <summary>
    /// Cards inactive in the hierarchy skip the work. Each call builds new sequences and overwrites
    /// the fields, so the fields hold only the latest ones.
    /// </summary>
    private void OnLowBeat()
    {
        if (gameObject.activeInHierarchy)
        {
            if (!compactView)
            {
                sequenceCoach = DG.Tweening.DOTween.Sequence();
                sequenceCoach.Append(imageCoach.transform.DOScale(0.99f, 0.05f));
                sequenceCoach.Append(imageCoach.transform.DOScale(1, 0.5f));
                sequenceCoach.SetId("sequenceCoach");

                sequenceBright = DG.Tweening.DOTween.Sequence();
                // Snaps the bright mask to its start, then eases it to the end over 2 seconds, so
                // each beat restarts the light sweep.
                sequenceBright.Append(brightMask.transform.DOMove(brightStartPos.position, 0f));
                sequenceBright.Append(brightMask.transform.DOMove(brightEndPos.position, 2f).SetEase(Ease.OutExpo));
                sequenceBright.SetId("squenceBright");
            }

            // The shine flashes to full alpha and settles at 0.3 here, against 0.2 in OnHighBeat.
            sequenceBackgroundShine = DG.Tweening.DOTween.Sequence();
            sequenceBackgroundShine.Append(imageBackShine.DOFade(1f, 0.05f));
            sequenceBackgroundShine.Append(imageBackShine.DOFade(0.3f, 2f).SetEase(Ease.OutExpo));
        }
    }

    /// <summary>
    /// Adds a background scale pulse and a deeper 0.97 coach dip to the OnLowBeat effects, and
    /// drives the periodic sweep.
    /// </summary>
    private void OnHighBeat()
    {
        if (gameObject.activeInHierarchy)
        {
            if (!compactView)
            {
                sequenceCoach = DG.Tweening.DOTween.Sequence();
                sequenceCoach.Append(imageCoach.transform.DOScale(0.97f, 0.05f));
                sequenceCoach.Append(imageCoach.transform.DOScale(1, 0.5f));

                sequenceBright = DG.Tweening.DOTween.Sequence();
                sequenceBright.Append(brightMask.transform.DOMove(brightStartPos.position, 0f));
                sequenceBright.Append(brightMask.transform.DOMove(brightEndPos.position, 2f).SetEase(Ease.OutExpo));
            }

            sequenceBackground = DG.Tweening.DOTween.Sequence();
            sequenceBackground.Append(imageBackground.transform.DOScale(1.05f, 0.05f));
            sequenceBackground.Append(imageBackground.transform.DOScale(1f, 2f).SetEase(Ease.OutExpo));

            sequenceBackgroundShine = DG.Tweening.DOTween.Sequence();
            sequenceBackgroundShine.Append(imageBackShine.DOFade(1f, 0.05f));
            sequenceBackgroundShine.Append(imageBackShine.DOFade(0.2f, 2f).SetEase(Ease.OutExpo));

            // The counter is checked before it is incremented. Calls one to five raise it to 5,
            // and the sixth call sees 5, sweeps and ends at 1. After that, every fifth call
            // sweeps: the 11th, the 16th, and so on.
            if (totalBeats >= 5)
            {
                sequenceSweep = DG.Tweening.DOTween.Sequence();
                sequenceSweep.Append(swipeObject.DOMove(swipeStartPos.position, 0f));
                sequenceSweep.Append(swipeObject.DOMove(swipeEndPos.position, 0.7f));
                totalBeats = 0;
            }

            totalBeats++;
        }
    }

    /// <summary>
    /// Fades the images to full alpha and eases the coach and title back to scale 1 from the pose
    /// FadeOutCover leaves.
    /// </summary>
    public void FadeInCover()
    {
        imageBackground.DOFade(1f, 0.2f);
        if (!compactView)
        {
            imageTitle.DOFade(1f, 0.2f);
            imageCoach.DOFade(1f, 0.2f);
            imageCoach.transform.DOScale(1f, 0.4f).SetEase(Ease.OutBack);
            imageTitle.transform.DOScale(1f, 0.4f).SetEase(Ease.OutCubic);
        }
    }
    
    public void FadeOutCover()
    {
        // Kill the beat sequences.
        sequenceBright.Kill();
        sequenceCoach.Kill();
        sequenceBackground.Kill();
        sequenceBackgroundShine.Kill();

        // Zero-duration tweens set the hidden pose that FadeInCover animates from: transparent
        // images, the coach at 0.95 and the title at 1.1.
        imageBackground.DOFade(0f, 0f);
        if (!compactView)
        {
            imageCoach.DOFade(0f, 0f);
            imageTitle.DOFade(0f, 0f);
            imageCoach.transform.DOScale(0.95f, 0f);
            imageTitle.transform.DOScale(1.1f, 0f);
        }
        
        // Deactivating the card also runs OnDisable, which unsubscribes it from the beat events.
        gameObject.SetActive(false);
    }
}
