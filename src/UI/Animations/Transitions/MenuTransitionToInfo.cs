/*
 * Dresses the song-info transition with one song's art and colors, then opens the song-info menu.
 * SetSongData loads the background, title and coach sprites from the song's asset bundle, or from
 * its zip when the bundle entry is null. Any missing sprite is replaced by a default resource. Two
 * shared materials are tinted from the song's hex colors. OpenSongInfo later uses the stored song
 * code.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;
using UnityEngine.Windows;

public class MenuTransitionToInfo : MonoBehaviour
{
    [SerializeField] Image imageCoaches;
    [SerializeField] Image[] imagesBackground;
    [SerializeField] Image[] imagesTitle;
    [SerializeField] Material colorMain;
    [SerializeField] Material colorSecondary;
    [SerializeField] GameObject menuSongInfo;
    [SerializeField] GameObject menuObject;

    [Header("Sound")]
    [SerializeField] AudioClip whooshEnter;
    [SerializeField] AudioClip whooshExit;

    string songCode;

    public void PlaySound(int soundId)
    {
        AudioSource audioSource = GetComponent<AudioSource>();

        switch (soundId)
        {
            case 0:
                audioSource.clip = whooshEnter;
                audioSource.Play();
                break;
            case 1:
                audioSource.clip = whooshExit;
                audioSource.Play();
                break;
        }
    }

    public void SetSongData(string songCodeName)
    {
        songCode = songCodeName;

        // A song missing from this dictionary leaves every sprite and material unchanged; only
        // songCode is updated.
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songCodeName))
        {
            var assetBundle = StateDataController.songCodeNameToAssetBundle[songCodeName];

            Sprite backgroundImage, titleImage, coachesImage;

            if (assetBundle == null)
            {
                backgroundImage = StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songCodeName], songCodeName + "_background");
                titleImage = StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songCodeName], songCodeName + "_title");
                coachesImage = StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songCodeName], songCodeName + "_covercoach");
            }
            else
            {
                backgroundImage = assetBundle.LoadAsset<Sprite>(songCodeName + "_background");
                titleImage = assetBundle.LoadAsset<Sprite>(songCodeName + "_title");
                coachesImage = assetBundle.LoadAsset<Sprite>(songCodeName + "_covercoach");
            }

            if (backgroundImage == null)
            {
                backgroundImage = Resources.Load<Sprite>("Maps/default/default_background");
            }

            if(titleImage == null)
            {
                titleImage = Resources.Load<Sprite>("Maps/default/default_title");
            }

            if (coachesImage != null)
            {
                imageCoaches.sprite = coachesImage;
            }
            else
            {
                imageCoaches.sprite = Resources.Load<Sprite>("Maps/default/default_covercoach");
            }

            foreach (Image imageBackground in imagesBackground)
            {
                imageBackground.sprite = backgroundImage;
            }

            foreach (Image imageTitle in imagesTitle)
            {
                imageTitle.sprite = titleImage;
            }

            Color colorValue = Color.gray;

            string color = StateDataController.songs[songCodeName].color;

            Color parsedColor;
            // Stored colors have no '#', so one is prepended. A value that fails to parse leaves
            // the gray default.
            if (ColorUtility.TryParseHtmlString("#" + color, out parsedColor))
            {
                colorValue = parsedColor;
            }

            Color secondaryColorValue = Color.gray;

            string secondaryColor = StateDataController.songs[songCodeName].secondaryColor;

            Color parsedSecondaryColor;
            if (ColorUtility.TryParseHtmlString("#" + secondaryColor, out parsedSecondaryColor))
            {
                secondaryColorValue = parsedSecondaryColor;
            }

            StateDataController.SeparateAndAssignColors(colorValue, colorMain);

            // The stored secondary color is used only if it is not "000000" and it parsed away
            // from gray. Otherwise the secondary material gets the inverse of the main color. Main
            // FF8000 is (1, 0.502, 0), so its contrast is (0, 0.498, 1).
            StateDataController.SeparateAndAssignColors(!string.Equals(secondaryColor, "000000") && secondaryColorValue != Color.gray
                ? secondaryColorValue
                : GetContrastColor(colorValue), colorSecondary);
        }

    }

    /// <summary>
    /// Inverts each RGB channel and keeps alpha.
    /// </summary>
    Color GetContrastColor(Color color)
    {
        return new Color(1 - color.r, 1 - color.g, 1 - color.b, color.a);
    }

    /// <summary>
    /// Rotates the hue by a third and by two thirds, with saturation and value kept. A base hue of
    /// 0.5 yields 0.833 and 0.167, the second wrapped by the modulo.
    /// </summary>
    Color[] GetTriadicColors(Color baseColor)
    {
        float h, s, v;
        Color.RGBToHSV(baseColor, out h, out s, out v);

        float h1 = (h + 1f / 3f) % 1f;
        float h2 = (h + 2f / 3f) % 1f;

        Color color2 = Color.HSVToRGB(h1, s, v);
        Color color3 = Color.HSVToRGB(h2, s, v);

        return new Color[] { baseColor, color2, color3 };
    }

    private void OnEnable()
    {
        MenuEvents.current.OnClosePreview += DisableLastMenu;
    }

    private void OnDisable()
    {
        MenuEvents.current.OnClosePreview -= DisableLastMenu;
    }

    void DisableLastMenu()
    {
        StateDataController.lastMenu.SetActive(false);
    }

    public void OpenSongInfo()
    {
        // Gameplay is stopped before the info menu is shown and filled with the song code from
        // SetSongData.
        MenuEvents.current.StopGameplay();
        menuSongInfo.SetActive(true);
        menuObject.SetActive(true);
        menuSongInfo.GetComponent<MenuSongInfo>().SetSongInfo(this.songCode);
    }

    public void DisableObject()
    {
        gameObject.SetActive(false);
    } 
}
