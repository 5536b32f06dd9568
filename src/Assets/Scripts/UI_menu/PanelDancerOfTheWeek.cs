/*
 * Fills a score panel with a player's name, score, star sprite and profile picture, and pops it
 * into view. OnEnable hides the picture and shrinks the panel to nothing. SetScoreData sets the
 * texts and stars, scales the panel up, and starts an async lookup of the player in the users
 * collection. That lookup ends in SetProfileImage or SetDefaultPicture, which fades the picture
 * in.
 */
using DG.Tweening;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelDancerOfTheWeek : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI textPlayerName;
	[SerializeField] private TextMeshProUGUI textScore;
	[SerializeField] private Image imageProfile;
	[SerializeField] private Image imageStars;
	[SerializeField] private Sprite profileDefault;

    private void OnEnable()
    {
        // The zero-length fade and zero scale keep the picture and panel invisible until
        // SetScoreData and the picture methods bring them in.
        imageProfile.DOFade(0, 0);
        transform.localScale = new Vector3(0, 0, 0);
    }

	public void SetScoreData(string playerName, int score, string stars)
	{
		// The stars name is appended to the path. For example, "3" loads
		// "Sprites/HUD/ui/stars/stars_03", and if that sprite is missing FindResource loads
		// "Sprites/HUD/ui/stars/stars_0default".
		imageStars.sprite = FindResource(stars, "Sprites/HUD/ui/stars/stars_0");
		textPlayerName.text = playerName;
		textScore.text = score.ToString();

		transform.DOScale(0.8f, 0.5f).SetEase(Ease.OutBack);

		TryGetProfilePicture(playerName);
	}

    private async void TryGetProfilePicture(string playerName)
    {
        try
        {
            var filter = Builders<BsonDocument>.Filter.Eq("username", playerName);

            List<BsonDocument> userdata = await (await DatabaseMongoDB.current.usersCollection.FindAsync(filter)).ToListAsync();

            if (userdata.Count > 0)
            {
                // Only the first matching user is used. Its pictureurl value is appended after
                // uploaded_images/ to the base picture URL.
                string oauthpicture = userdata[0].GetElement("pictureurl").Value.ToString();
                string picturePath = StateDataController.onlineProfilePicturesUrl + "uploaded_images/" + oauthpicture;

                if (picturePath != null && picturePath.Length > 0)
                {
                    SetProfileImage(picturePath);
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
            // Any exception in the lookup is logged, and the picture stays faded out because
            // neither picture method runs.
            Debug.LogException(ex);
        }
    }

    private void SetDefaultPicture()
    {
        imageProfile.sprite = profileDefault;
        imageProfile.DOFade(1, 0.3f);
    }

    public async void SetProfileImage(string imageUrl)
    {
        Sprite sprite;

        if (imageUrl != null && imageUrl.Length > 0)
        {
            sprite = await GameUtilities.GetRemoteSprite(imageUrl);

            // A null result from GetRemoteSprite falls back to profileDefault, so the fade-in
            // still shows a sprite.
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
        imageProfile.DOFade(1, 0.3f);
    }

    private Sprite FindResource(string resourceName, string path)
	{
		Sprite resource = Resources.Load<Sprite>(path + resourceName);

		if (resource != null)
		{
			return resource;
		}
		else
		{
			return Resources.Load<Sprite>(path + "default");
		}
	}
}
