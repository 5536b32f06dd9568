/*
 * Pauses and resumes the preview playback around MenuEvents preview notifications, but only while
 * the song info or coach selection panel is active. When a preview starts, the preview audio and
 * video pause. When it stops, they resume and the menu music is paused. If both panels are
 * inactive, both handlers do nothing.
 */
using UnityEngine;
using UnityEngine.Video;

public class MainPreviewController : MonoBehaviour
{
    [Header("Players")]
    [SerializeField]
    private VideoPlayer videoPreviewSource;

    [SerializeField]
    private AudioSource musicPreviewSource;
    [SerializeField]
    private AudioSource musicMenu;

    [SerializeField]
    private GameObject MenuSongInfo;
    [SerializeField]
    private GameObject MenuSelectCoach;

    private void Start()
    {
        MenuEvents.current.OnPreviewPlaying += LowMusicVolume;
        MenuEvents.current.OnPreviewStopPlaying += RiseMusicVolume;
    }

    private void OnDestroy()
    {
        MenuEvents.current.OnPreviewPlaying -= LowMusicVolume;
        MenuEvents.current.OnPreviewStopPlaying -= RiseMusicVolume;
    }

    private void LowMusicVolume()
    {
        if (MenuSongInfo.activeSelf || MenuSelectCoach.activeSelf)
        {
            musicPreviewSource.Pause();
            videoPreviewSource.Pause();
        }
    }

    private void RiseMusicVolume()
    {
        if (MenuSongInfo.activeSelf || MenuSelectCoach.activeSelf)
        {
            musicPreviewSource.UnPause();
            videoPreviewSource.Play();
            musicMenu.Pause();
        }
    }
}
