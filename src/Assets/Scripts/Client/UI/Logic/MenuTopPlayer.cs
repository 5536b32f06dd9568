/*
 * Fills one leaderboard row with a position, name, score and profile picture. OnEnable hides the
 * picture and scales the row up after a delay that grows with its sibling index. SetScoreData
 * fills the text, highlights the local player, tints the score by tier, and then starts an async
 * lookup. That lookup finds the player in the MongoDB users collection and loads their picture
 * from a remote URL. Every failure along that path ends with the default sprite faded in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using MongoDB.Bson;
using MongoDB.Driver;

public class MenuTopPlayer : MonoBehaviour
{
    [SerializeField] Image imageNumberPosition;
    [SerializeField] Image imageScore;
    [SerializeField] Image imageScoreOutline;
    [SerializeField] Image imageBackground;
    [SerializeField] Image imageProfile;
    [SerializeField] TextMeshProUGUI textPosition;
    [SerializeField] TextMeshProUGUI textPlayerName;
    [SerializeField] TextMeshProUGUI textScore;

    [SerializeField] Sprite squareTop;
    [SerializeField] Sprite squareSelf;
    [SerializeField] Sprite profileDefault;

    /// <summary>
    /// These Inspector defaults can be overridden per prefab.
    /// </summary>
    [Header("Colors")]
    [SerializeField] Color colorNormal = new Color(0.2f, 0.345f, 0.773f);
    [SerializeField] Color colorSuperstar = new Color(0f, 0.824f, 1f);
    [SerializeField] Color colorMegastar = new Color(1f, 0f, 0.945f);
    [SerializeField] Color colorUltrastar = new Color(0f, 1f, 0.659f);
    [SerializeField] Color colorSelected = new Color(0.47f, 0.015f, 0.121f);

    /// <summary>
    /// Seconds of extra delay per sibling index. With 0.1, the fourth row (index 3) waits 0.3 s
    /// before its 0.25 s scale-up.
    /// </summary>
    [SerializeField] float showTimeDelay;

    CanvasGroup elementObject;

    private void OnEnable()
    {
        // A zero-duration tween applies the value at once, so the picture stays invisible until a
        // sprite is assigned and faded in.
        imageProfile.DOFade(0f, 0f);
        transform.DOScale(0f, 0f);

        Sequence mySequence = DOTween.Sequence();
        mySequence.AppendInterval(transform.GetSiblingIndex() * showTimeDelay);
        mySequence.Append(transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack));
    }

    public void SetScoreData(string playerName, int score, string position)
    {
        textPosition.text = position;

        // The local player's row gets the self square and selected background. If that player is
        // also first, the check below swaps the square to squareTop but leaves the selected
        // background.
        if (playerName == DBManager.username)
        {
            imageNumberPosition.sprite = squareSelf;
            imageBackground.color = colorSelected;
        }

        // Position arrives as text, so only the exact string "1" marks the top row.
        if (position == "1")
        {
            imageNumberPosition.sprite = squareTop;
        }

        textPlayerName.text = playerName;

        textScore.text = score.ToString();

        SetScoreColor(score);

        TryGetProfilePicture(playerName);
    }

    /// <summary>
    /// Tier bounds are lower-inclusive. A score exactly equal to _superstarScore is tinted
    /// superstar, and one point less is tinted normal.
    /// </summary>
    void SetScoreColor(int score)
    {
        if (score < PlayerCardController._superstarScore)
        {
            imageScore.color = colorNormal;
            imageScoreOutline.color = colorNormal;
        }
        else if (score >= PlayerCardController._superstarScore && score < PlayerCardController._megastarScore)
        {
            imageScore.color = colorSuperstar;
            imageScoreOutline.color = colorSuperstar;
        }
        else if (score >= PlayerCardController._megastarScore && score < PlayerCardController._ultrastarScore)
        {
            imageScore.color = colorMegastar;
            imageScoreOutline.color = colorMegastar;
        }
        else if (score >= PlayerCardController._ultrastarScore)
        {
            imageScore.color = colorUltrastar;
            imageScoreOutline.color = colorUltrastar;
        };
    }

    /// <summary>
    /// Declared async void, so callers cannot await it. The try/catch is what keeps a failed query
    /// or a missing pictureurl field from escaping and leaving the picture hidden.
    /// </summary>
    private async void TryGetProfilePicture(string playerName)
    {
        try
        {
            var filter = MongoDB.Driver.Builders<BsonDocument>.Filter.Eq("username", playerName);

            var results = await DatabaseMongoDB.current.usersCollection.FindAsync(filter);
            List<BsonDocument> dataList = await results.ToListAsync();

            if (dataList.Count > 0)
            {
                // Only the first matching document is used. If it has no pictureurl element,
                // GetElement throws and the catch falls back to the default picture.
                string imageName = dataList[0].GetElement("pictureurl").Value.ToString();
                string imageUrl = StateDataController.onlineProfilePicturesUrl + "uploaded_images/" + imageName;

                if(imageUrl != null && imageUrl.Length > 0)
                {
                    SetProfileImage(imageUrl);
                }
                else
                {
                    SetDefaultPicture();
                }
            }
            else
            {
                SetDefaultPicture();
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
            SetDefaultPicture();
        }
    }

    void SetDefaultPicture()
    {
        imageProfile.sprite = profileDefault;
        imageProfile.DOFade(1f, 0.3f);
    }

    /// <summary>
    /// A null sprite from GetRemoteSprite (a failed download) falls back to profileDefault, so the
    /// fade-in always has a sprite to show.
    /// </summary>
    public async void SetProfileImage(string imageUrl)
    {
        Sprite sprite;
        if (imageUrl != null && imageUrl.Length > 0)
        {
            sprite = await GameUtilities.GetRemoteSprite(imageUrl);
            if (sprite == null)
            {
                sprite = profileDefault;
            }
        }
        else
        {
            sprite = profileDefault;
        }

        imageProfile.sprite = sprite;
        imageProfile.DOFade(1f, 0.3f);
    }
}
