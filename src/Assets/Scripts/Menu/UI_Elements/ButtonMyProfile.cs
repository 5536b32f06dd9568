/*
 * Shows the signed-in user's name and remote profile picture on a button that opens the
 * "user-welcome" pop-up. While enabled it listens to MenuEvents.OnUpdateProfilePicture, so a
 * picture change raised elsewhere reloads the image through SetProfileImage. The splash variant
 * skips the load on enable.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using System.Numerics;
using DG.Tweening;

public class ButtonMyProfile : MonoBehaviour
{
    [SerializeField]
    Image imageProfile;

    /// <summary>
    /// Default profile image.
    /// </summary>
    [SerializeField]
    Sprite profileDefault;

    /// <summary>
    /// The text of the Profile.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI textUsername;

    /// <summary>
    /// Var to know if is the splash button profile.
    /// </summary>
    [SerializeField]
    bool splashButton;
    /// <summary>
    /// The name is refreshed on every enable, but the picture only when splashButton is false, so
    /// the splash button waits for OnUpdateProfilePicture.
    /// </summary>
    private void OnEnable()
    {
        MenuEvents.current.OnUpdateProfilePicture += SetProfileImage;
        textUsername.text = DBManager.username;
        if (splashButton == false)
        {
            SetProfileImage();
        }
    }

    private void OnDisable()
    {
        MenuEvents.current.OnUpdateProfilePicture -= SetProfileImage;
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OpenProfilePopUp);
    }

    private void OpenProfilePopUp()
    {
        MenuEvents.current.DoOpenPopUp("user-welcome");
    }

    /// <summary>
    /// Because this is async void, the awaited download completes after the caller has moved on. A
    /// null result falls back to profileDefault. The image then fades to full alpha, and VIP users
    /// get the name tinted gold (251, 201, 2) over 0.3 s while everyone else gets plain white.
    /// </summary>
    public async void SetProfileImage()
    {
        // The address is the online pictures base, followed by uploaded_images/ and the stored
        // image name.
        string url = $"{StateDataController.onlineProfilePicturesUrl}uploaded_images/{DBManager.profileImageName}";
        Debug.Log("USERNAME: " + DBManager.profileImageName);
        
        // validar si url es null o si no hay url
        Sprite image;
        if (url != null && url.Length > 0)
        {
            image = await GameUtilities.GetRemoteSprite(url);
            if (image== null)
            {
                image = profileDefault;
            }
        }
        else
        {
            image = profileDefault;
        }

        // set image
        imageProfile.sprite = image;
        imageProfile.DOFade(1, .3f);
        
        if (StateDataController.CheckForVipStatus()) textUsername.DOColor(new Color(251/255f,201/255f,2/255f), .3f);
        else textUsername.color = Color.white;
    }
}
