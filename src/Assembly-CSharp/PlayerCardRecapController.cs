/*
 * Fills one player's results card from that player's PlayerCardController and saved profile data.
 * SetPlayerCard is the entry point. It writes the name, score and rank, and shows the high-score
 * marker when the score beats the stored score for the song. It then calls helpers in turn for the
 * stars, the avatar and gradient sprites, the bars for each judgement, and the gold-move icons.
 * Each helper resets the elements it controls before setting them, so calling SetPlayerCard again
 * replaces the card's previous contents.
 */
using MongoDB.Bson.Serialization.IdGenerators;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCardRecapController : MonoBehaviour
{
    [SerializeField]
    private Image gradientBackground;

    [SerializeField]
    private Image gradientRank;

    [SerializeField]
    private Image avatarImage;

    [SerializeField]
    private GameObject[] stars;

    [SerializeField]
    private Sprite superstarSprite;

    [SerializeField]
    private Sprite megastarSprite;

    [SerializeField]
    private Sprite ultrastarSprite;

    /// <summary>
    /// Base sprite of the first star, captured once so that special-star sprites can be reverted on
    /// later calls.
    /// </summary>
    private Sprite starSprite;

    [SerializeField]
    private GameObject barsHolder;

    [SerializeField]
    private GameObject textHighScore;

    [Header("Gold Moves")]
    [SerializeField]
    private GameObject goldMovesHolder; // Parent ScrollView to hold Gold Moves

    [SerializeField]
    private GameObject finishMovePrefab; // Finished Move

    [SerializeField]
    private GameObject goldMovePrefab; // Gold Move Successful

    [SerializeField]
    private GameObject goldMoveFailedPrefab; // Gold Move Fail

    [Header("Bars Fill")]
    [SerializeField]
    private GameObject bar_x_fill;

    [SerializeField]
    private GameObject bar_ok_fill;

    [SerializeField]
    private GameObject bar_good_fill;

    [SerializeField]
    private GameObject bar_super_fill;

    [SerializeField]
    private GameObject bar_perfect_fill;

    [SerializeField]
    private GameObject bar_great_fill;

    [Header("Texts")]
    [SerializeField]
    private TextMeshProUGUI counter_x;

    [SerializeField]
    private TextMeshProUGUI counter_ok;

    [SerializeField]
    private TextMeshProUGUI counter_good;

    [SerializeField]
    private TextMeshProUGUI counter_super;

    [SerializeField]
    private TextMeshProUGUI counter_perfect;

    [SerializeField]
    private TextMeshProUGUI counter_great;

    [SerializeField]
    private TextMeshProUGUI textPlayerName;

    [SerializeField]
    private TextMeshProUGUI textPlayerScore;

    [SerializeField]
    private TextMeshProUGUI textPlayerRank;

    public void SetPlayerCard(GameObject playerCard, int rank, string songId)
    {
        PlayerCardController cardController = playerCard.GetComponent<PlayerCardController>();

        int score = cardController.GetScore("score");

        textPlayerName.text = cardController.GetPlayerName();
        textPlayerScore.text = score.ToString();
        textPlayerRank.text = rank.ToString();

        int currentHighScore = 0;
        GameData playerData = DataPersistanceManager.instance.GetProfileGameData(cardController.GetPlayerId());
        // The score must be strictly higher than the stored value; an equal score hides the
        // marker.
        playerData.justdance_songScores.TryGetValue(songId, out currentHighScore);
        if(score > currentHighScore) {
            textHighScore.SetActive(true);
        } else {
            textHighScore.SetActive(false);
        }

        SetStars(score);
        SetImageSprites(playerCard);
        SetBarValues(cardController);
        SetGoldMoves(cardController);

    }

    private void SetGoldMoves(PlayerCardController cardController)
    {

        // Clears earlier icons. Destroy takes effect at the end of the frame, so old and new
        // children coexist until then.
        foreach (Transform child in goldMovesHolder.transform)
        {
            if (child != null)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        bool[] goldMoves = cardController.GetGoldMoves();

        // One icon per gold move, in order, with the success or failure prefab chosen by each
        // result.
        foreach ( bool moveResult in goldMoves)
        {
            if(moveResult)
            {
                GameObject.Instantiate(goldMovePrefab, goldMovesHolder.transform);
            } else
            {
                GameObject.Instantiate(goldMoveFailedPrefab, goldMovesHolder.transform);
            }            
        }

        // Se for o movimento final
        if(cardController.GetFinishMove() == 1)
        {
            GameObject.Instantiate(finishMovePrefab, goldMovesHolder.transform);
        }
    }

    private void SetStars(int score)
    {
        // Stars
        if (starSprite == null)
        {
            // Captured on the first call, before any special sprite has been applied.
            starSprite = stars[0].GetComponent<Image>().sprite;
        }
        // Every star is hidden and reset to the base sprite before the score is evaluated again.
        foreach (GameObject star in stars)
        {
            star.SetActive(false);
            star.GetComponent<Image>().sprite = starSprite;
        }

        // One star per 2000 points up to 10000, e.g. 6500 shows three; at least five stars must be
        // assigned.
        if (score >= 2000)
        {
            stars[0].SetActive(true);
        }
        if (score >= 4000)
        {
            stars[1].SetActive(true);
        }
        if (score >= 6000)
        {
            stars[2].SetActive(true);
        }
        if (score >= 8000)
        {
            stars[3].SetActive(true);
        }
        if (score >= 10000)
        {
            stars[4].SetActive(true);
        }

        // Special Stars
        if (score >= PlayerCardController._superstarScore && score < PlayerCardController._megastarScore)
        {
            foreach (GameObject star in stars)
            {
                star.GetComponent<Image>().sprite = superstarSprite;
            }
        }
        else if (score >= PlayerCardController._megastarScore && score < PlayerCardController._ultrastarScore)
        {
            foreach (GameObject star in stars)
            {
                star.GetComponent<Image>().sprite = megastarSprite;
            }
        }
        else if (score >= PlayerCardController._ultrastarScore)
        {
            foreach (GameObject star in stars)
            {
                star.GetComponent<Image>().sprite = ultrastarSprite;
            }
        }
    }

    private void SetImageSprites(GameObject playerCard)
    {

        // Try to get player GameData
        GameData playerData;
        // The profile is looked up by the card's player id in the full profile map.
        DataPersistanceManager.instance.GetAllProfilesGameData().TryGetValue(playerCard.GetComponent<PlayerCardController>().GetPlayerId(), out playerData);

        // Load player settings
        string avatarName = playerData.avatarName;
        string color = playerData.color;

        // Try loading the avatar sprite
        Sprite avatarSprite = Resources.Load<Sprite>($"Sprites/Avatar Profiles/{avatarName}");
        if (avatarSprite != null)
        {
            avatarImage.sprite = avatarSprite;
        }
        else
        {
            // Fallback to default avatar
            avatarImage.sprite = Resources.Load<Sprite>("Sprites/Avatar Profiles/default");
        }

        // Try loading the gradient sprite
        Sprite gradientSprite = Resources.Load<Sprite>($"Sprites/Gradients/{color}");
        if (gradientSprite != null)
        {
            gradientBackground.sprite = gradientSprite;
            gradientRank.sprite = gradientSprite;
        }
        else
        {
            // Fallback to golden gradient
            gradientBackground.sprite = Resources.Load<Sprite>("Sprites/Gradients/golden");
            gradientRank.sprite = Resources.Load<Sprite>("Sprites/Gradients/golden");
        }
    }

    private void SetBarValues(PlayerCardController cardController)
    {
        int score_x = cardController.GetScore("x");
        int score_ok = cardController.GetScore("ok");
        int score_good = cardController.GetScore("good");
        int score_super = cardController.GetScore("super");
        int score_perfect = cardController.GetScore("perfect");
        int score_great = cardController.GetScore("great");
        int score_moves = cardController.GetScore("moves");

        // Pixels per move equal the holder width divided by the total moves; a width of 600 and 40
        // moves give 15, so 8 perfects become 120 wide.
        float unitWidthToPixel = (barsHolder.GetComponent<RectTransform>().rect.width / score_moves);

        counter_x.text = score_x.ToString();
        counter_ok.text = score_ok.ToString();
        counter_good.text = score_good.ToString();
        counter_super.text = score_super.ToString();
        counter_perfect.text = score_perfect.ToString();
        counter_great.text = score_great.ToString();

        // A bar whose count is zero or below is hidden; any positive count shows it.
        if(score_x <= 0) {
            bar_x_fill.SetActive(false);
        } else
        {
            bar_x_fill.SetActive(true);
        }

        if (score_ok <= 0)
        {
            bar_ok_fill.SetActive(false);
        }
        else
        {
            bar_ok_fill.SetActive(true);
        }

        if (score_good <= 0)
        {
            bar_good_fill.SetActive(false);
        }
        else
        {
            bar_good_fill.SetActive(true);
        }

        if (score_super <= 0)
        {
            bar_super_fill.SetActive(false);
        }
        else
        {
            bar_super_fill.SetActive(true);
        }

        if (score_perfect <= 0)
        {
            bar_perfect_fill.SetActive(false);
        }
        else
        {
            bar_perfect_fill.SetActive(true);
        }
        if (score_great <= 0)
        {
            bar_great_fill.SetActive(false);
        }
        else
        {
            bar_great_fill.SetActive(true);
        }

        // Widths are set as LayoutElement preferred widths, so the parent's layout decides the
        // final placement of the segments.
        bar_x_fill.GetComponent<LayoutElement>().preferredWidth = unitWidthToPixel * score_x;
        bar_ok_fill.GetComponent<LayoutElement>().preferredWidth = unitWidthToPixel * score_ok;
        bar_good_fill.GetComponent<LayoutElement>().preferredWidth = unitWidthToPixel * score_good;
        bar_super_fill.GetComponent<LayoutElement>().preferredWidth = unitWidthToPixel * score_super;
        bar_perfect_fill.GetComponent<LayoutElement>().preferredWidth = unitWidthToPixel * score_perfect;
        bar_great_fill.GetComponent<LayoutElement>().preferredWidth = unitWidthToPixel * score_great;
    }
}
