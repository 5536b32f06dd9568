/*
 * Fills a star-player panel with a name, a type label and a profile picture looked up in the users
 * collection. SetPlayerData sets the texts and starts the async lookup. The lookup hands a picture
 * URL to SetProfileImage, or falls back to SetDefaultPicture, and either path fades the picture in
 * over 0.3 s.
 */
using DG.Tweening;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelStarPlayer : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI textPlayerName;
	[SerializeField] private TextMeshProUGUI textPlayerType;
	[SerializeField] private Image imageProfile;
	[SerializeField] private Sprite profileDefault;

	public void SetPlayerData(string playerName, string playerType)
	{
		textPlayerName.text = playerName;

		string type = "";

		// Only "dancerofweek" has a label; any other type leaves the text empty.
		if (playerType == "dancerofweek")
		{
			type = "DANCER OF THE WEEK";
		}

        textPlayerType.text = type;
        TryGetProfilePicture(playerName);
    }

    private async void TryGetProfilePicture(string playerName)
    {
        try
        {
            var filter = Builders<BsonDocument>.Filter.Eq("username", playerName);

            // Finds users whose username equals the player name and uses the first one. Its
            // pictureurl value is appended after uploaded_images/ to the base URL.
            List<BsonDocument> userdata = await (await DatabaseMongoDB.current.usersCollection.FindAsync(filter)).ToListAsync();

            if (userdata.Count > 0)
            {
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
            // Exceptions from the query or the element lookup are logged, and the picture is left
            // as it was.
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

            // A null result from GetRemoteSprite falls back to profileDefault.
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
