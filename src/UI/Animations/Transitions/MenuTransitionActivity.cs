/*
 * Holds the transition object between an activity recap and coach selection. SetActivityData must
 * store a song code before OpenSongInfo uses it. While enabled, the component listens for the
 * close-preview event and hides the last recorded menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class MenuTransitionActivity : MonoBehaviour
{
    [SerializeField] Image imageLogo;
    [SerializeField] GameObject menuCoachSelection;
    [SerializeField] GameObject menuObject;
    [SerializeField] GameObject menuOptionsObject;

    [Header("Sound")]
    [SerializeField] AudioClip whooshEnter;
    [SerializeField] AudioClip whooshExit;

    [SerializeField] GameObject recapScreen;
    [SerializeField] GameObject menusMain;

    string songCode;

    /// <summary>
    /// Id 0 plays the enter whoosh and id 1 the exit whoosh. Any other id changes nothing.
    /// </summary>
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

    public void SetActivityData(string songCodeName)
    {
        songCode = songCodeName;
    }

    /// <summary>
    /// Subscribing on enable and unsubscribing on disable keeps a hidden instance from reacting to
    /// the event.
    /// </summary>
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
        // Only the NonStopShuffle activity switches from the recap to coach selection. For other
        // activities this call does nothing.
        if (StateDataController.selectedActivity == EnumIds.Activity.NonStopShuffle)
        {
            recapScreen.SetActive(false);
            menuObject.SetActive(true);
            menusMain.SetActive(true);
            menuOptionsObject.SetActive(false);
            menuCoachSelection.SetActive(true);
            menuCoachSelection.GetComponent<CoachSelectionController>().LoadSongData(this.songCode);
            menuCoachSelection.GetComponent<CoachSelectionController>().SetSongPreview(this.songCode);
        }
    }

    public void DisableObject()
    {
        gameObject.SetActive(false);
    }
}
