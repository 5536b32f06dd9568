using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;

/// <summary>
/// The video leads the song by jdMakerVideoStartTime seconds. Video time is song time plus that
/// offset, while music time is song time itself.
/// </summary>
public class JDMakerVideoPlayer : MonoBehaviour
{
    [SerializeField] private VideoPlayer videoPlayer; // Reference to the Video Player component
	[SerializeField] private AudioSource musicPlayer; // Reference to the music player component
    [SerializeField] private Slider timeSlider; // Reference to the UI Slider

    public TextMeshProUGUI timeLabelElapsed; // Elapsed time label
    public TextMeshProUGUI timeLabelTotal;  // Total duration label

	[Header("UI Components")]
	[SerializeField] private Button playPauseButton; // Button to play or pause the video
	[SerializeField] private GameObject playImage; // Image to show when player is paused

	[SerializeField] private bool isDragging;

    void Start()
    {
		timeSlider.onValueChanged.AddListener(OnSliderValueChanged);

		playPauseButton.onClick.AddListener(TogglePlayPause);
    }

	/// <summary>
    /// Called when component is enabled
    /// </summary>
    void OnEnable()
    {
        // Subscriptions are paired with removals in OnDisable, so a disabled player stops reacting
        // to creation events.
        CreationEvents.current.OnPlayerPause += PausePlayer;
		CreationEvents.current.OnPlayerSetTime += SetTime;
		CreationEvents.current.OnPlayerTimeUpdate += UpdatePlayerTime;
		CreationEvents.current.OnPlayerPlay += PlayPlayer;


		// Subscribe to the prepareCompleted event
        videoPlayer.prepareCompleted += OnVideoPrepared;

        // Prepare the video
        videoPlayer.Prepare();
    }

    /// <summary>
    /// Called when component is disabled
    /// </summary>
    void OnDisable()
    {
        CreationEvents.current.OnPlayerPause -= PausePlayer;

        CreationEvents.current.OnPlayerPlay -= PlayPlayer;

		CreationEvents.current.OnPlayerTimeUpdate -= UpdatePlayerTime;

        CreationEvents.current.OnPlayerSetTime -= SetTime;

        videoPlayer.prepareCompleted -= OnVideoPrepared;
    }    

	void Update()
    {
        // Update the slider and label only if the video is prepared
        if (videoPlayer.isPrepared && !isDragging)
        {
			// Space toggles playback only once the video is prepared and the slider is not being
			// dragged.
			if (Input.GetKeyDown(KeyCode.Space)) {
				TogglePlayPause();
			}

            if (videoPlayer.isPlaying) {
				// The slider holds a fraction of the song span, not seconds. With length 200 s,
				// offset 20 s and elapsed 90 s, it is set to 90 / 180 = 0.5.
				timeSlider.value = (float)(StateDataController.elapsedSongTime/(videoPlayer.length - StateDataController.jdMakerVideoStartTime));
				timeLabelElapsed.text = FormatTime(StateDataController.elapsedSongTime);
			}
        }
    }

	private string FormatTime(double time)
	{
		// Convert seconds to MM:SS.mmm format
		TimeSpan timeSpan = TimeSpan.FromSeconds(time);
		// Only the minutes component is shown, so an hour or more wraps: 3725 s displays as
		// 02:05.000.
		return string.Format("{0:D2}:{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
	}

    private void OnVideoPrepared(VideoPlayer vp)
    {
        // Set the slider's range to match the video's duration
		timeSlider.minValue = 0;
		// The range stays 0..1 because every caller converts the value to seconds as slider value
		// × (length − offset).
		timeSlider.maxValue = 1f;
    }

	private void TogglePlayPause()
	{
        // Toggle between play and pause states
        if (videoPlayer.isPlaying) {
            videoPlayer.Pause();
			musicPlayer.Pause();
			playImage.SetActive(true);
            CreationEvents.current.TogglePlayer(false);
        }
        else {
            videoPlayer.Play();
			musicPlayer.Play();
			playImage.SetActive(false);
            // Menu music is switched off only when playback starts; pausing does not turn it back
            // on.
            CreationEvents.current.ToggleMenuMusic(false);
            CreationEvents.current.TogglePlayer(true);
        }
        timeLabelTotal.text = FormatTime(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
    }

	private void PlayPlayer()
	{
		if (!videoPlayer.isPlaying) {
			
			videoPlayer.Play();
			musicPlayer.Play();
			
			playImage.SetActive(false);
			
			CreationEvents.current.ToggleMenuMusic(false);
            CreationEvents.current.TogglePlayer(true);

			timeLabelTotal.text = FormatTime(videoPlayer.length - StateDataController.jdMakerVideoStartTime);
		}
	}

	private void PausePlayer()
	{
		if (videoPlayer.isPlaying) {
            videoPlayer.Pause();
			musicPlayer.Pause();
			playImage.SetActive(true);
			// Subtracting the offset makes the label show song time, matching the music track.
			timeLabelElapsed.text = FormatTime(videoPlayer.time - StateDataController.jdMakerVideoStartTime);
        }
	}

	/// <summary>
    /// Update player time progress
    /// </summary>
    /// <param name="value">Time progress</param>
    private void UpdatePlayerTime(float value)
    {

        timeLabelElapsed.text = FormatTime(value);
		timeSlider.value = (float)(value/(videoPlayer.length - StateDataController.jdMakerVideoStartTime));
    }

	private void OnSliderValueChanged(float value)
    {
        // Calculate the new time based on the slider value
        if (isDragging) {
            double newTime = value * (videoPlayer.length - StateDataController.jdMakerVideoStartTime);
            videoPlayer.time = newTime + StateDataController.jdMakerVideoStartTime;
			// The music track carries no offset and starts at song time zero.
			musicPlayer.time = (float)(newTime);
        }
    }

	/// <summary>
    /// Set player time from song time
    /// </summary>
    /// <param name="time">Song time</param>
    private void SetTime(double time)
    {
		videoPlayer.time = time + StateDataController.jdMakerVideoStartTime;
		musicPlayer.time = (float)time;
    }

    public void OnPointerDown()
    {
        isDragging = true;
    }

    public void OnPointerUp()
    {
        isDragging = false;

        // On release, both players seek to the final slider position, converted to video time and
        // song time respectively.
        videoPlayer.time = (timeSlider.value * (videoPlayer.length - StateDataController.jdMakerVideoStartTime)) + StateDataController.jdMakerVideoStartTime;
		musicPlayer.time = (float)(timeSlider.value * (videoPlayer.length - StateDataController.jdMakerVideoStartTime));
    }

}
