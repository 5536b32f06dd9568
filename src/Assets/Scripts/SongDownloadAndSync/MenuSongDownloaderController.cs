/*
 * Builds a menu panel that lists downloadable songs and handles previewing, downloading and
 * deleting them. The song catalogue comes from SongDataManager and is narrowed by search text,
 * special filters and the mature setting. It is then sorted by the chosen order, with one cover
 * button spawned per song under songsHolder. A cover selection arrives through MenuEvents, which
 * fills the preview panel and starts separate audio and video preview loads; playback waits until
 * both are ready, or only the audio when no video is used. Downloads check VIP status, confirm the
 * bundle with an authorized HEAD request and queue it through MenuEvents, while deleting removes
 * the local bundle and rebuilds the list.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.InputSystem;
using System.Linq;
using DarkRift.Client.Unity;
using System.Collections;
using System.IO;
using UnityEngine.Video;

public class MenuSongDownloaderController : MonoBehaviour
{
	[Header("Parents")]
	[SerializeField] private Transform songsHolder;

	[Header("Prefabs")]
	[SerializeField] private GameObject songCoverDownloadPrefab;

	[Header("Buttons")]
	[SerializeField] private Button buttonDownload;
	[SerializeField] private Button buttonRedownload;
	[SerializeField] private Button buttonDelete;

	[Header("Preview")]
	[SerializeField] private Image imageCoverPreview;
	[SerializeField] private TextMeshProUGUI textSongName;
	[SerializeField] private TextMeshProUGUI textSongArtist;

	[Header("Objects")]
	[SerializeField] private GameObject loadingAnimation;
	[SerializeField] private GameObject songListDownloable;
	[SerializeField] private GameObject loadingObject;
	[SerializeField] private GameObject noConnectionObject;
	[SerializeField] private GameObject previewPanel;
	[SerializeField] private GameObject vipTag;

	[Header("Audio Source")]
	[SerializeField] private AudioSource musicPreview;
	[Header("Audio Source")]
	[SerializeField] private AudioSource musicMenu;
	[SerializeField] private VideoPlayer videoPreview;
	/// <summary>
	/// Set by CheckURL from the HEAD result; PlayPreview and PlayMusic read it to decide whether
	/// video takes part in playback.
	/// </summary>
	[SerializeField] private bool videoPreviewExists = false;
	[SerializeField] private Toggle toggleShowPreview;

	[Header("Selected Song Info")]
	[SerializeField] private string currentSongCodeName = "";
	[SerializeField] private string currentSongName = "";
	[SerializeField] private string currentSongType = "";
	[SerializeField] private bool isCurrentVipSong = false;
	[SerializeField] private AudioClip selectSound;

	/// <summary>
	/// Rebuilt on every GetSonglistData: cleared, refilled by the GetSongsData callback, then read
	/// by ProcessData.
	/// </summary>
	private List<SongData> songList = new List<SongData>();

	public class SongData
	{
		public string songCodeName;
		public string version;
		public string songName;
		public string songArtist;
		public string season;
		public string status;
		public string type;
		public string agetype;
		public int order;
		public string songType;
		public List<string> songTags;
	}

	/// <summary>
	/// Blocks DownloadSong once a bundle has been queued; SetInfoPreview clears it when another
	/// song is selected.
	/// </summary>
	private bool isDownloading = false;

	[Header("Filters")]
	[SerializeField] private TMP_Dropdown dropdownOrder;
	[SerializeField] private GameObject menuFilters;
	[SerializeField] private Button buttonFilters;
	[SerializeField] private TMP_InputField inputText;
	private List<string> orderOptions = new List<string>();
	private OrderType currentOrder = OrderType.ReleaseDateLast;
	private string textInput = "";
	public List<string> selectedFilters = new List<string>();
	public List<string> selectedSpecialFilters = new List<string>();
	/// <summary>
	/// Debounce timer in seconds for the search field, counted down in FixedUpdate.
	/// </summary>
	private float delay = 0f;

	private void Start()
	{
		MenuEvents.current.onPlayPreviewDownload += PlayMusicPreview;
		MenuEvents.current.onSetInfoPreviewDownload += SetInfoPreview;

		MenuEvents.current.onSidebarButtonClick += StopPreview;

		MenuEvents.current.OnDirectDownload += Download;

		toggleShowPreview.isOn = true;

		// Download and redownload share one handler; SetInfoPreview decides which of the two is
		// visible from isInstalled.
		buttonDownload.onClick.AddListener(DownloadSong);
		buttonRedownload.onClick.AddListener(DownloadSong);
		buttonDelete.onClick.AddListener(DeleteSong);

		buttonFilters.onClick.AddListener(OpenFiltersMenu);

		inputText.onValueChanged.AddListener(SearchByText);
		dropdownOrder.onValueChanged.AddListener(ChangeSongsOrder);

		songList.Clear();
	}

	/// <summary>
	/// Stores the caller's list instances rather than copies, so later changes the caller makes to
	/// them affect the next query.
	/// </summary>
	public void ApplyFilters(List<string> tags, List<string> specialTags)
	{
		selectedFilters = tags;
		selectedSpecialFilters = specialTags;

		GetSonglistData();
	}

	private void OpenFiltersMenu()
	{
		menuFilters.SetActive(true);
	}


	/// <summary>
	/// Each keystroke resets the timer to one second, so typing "abc" quickly causes one reload
	/// after the last key, not three.
	/// </summary>
	private void SearchByText(string text)
	{
		textInput = text;

		delay = 1f;
	}

	/// <summary>
	/// With a fixed step of 0.02 s, the reload fires on the 50th step after the last keystroke.
	/// </summary>
	private void FixedUpdate()
	{
		if (delay > 0)
		{
			delay -= Time.fixedDeltaTime;
			if (delay <= 0)
				GetSonglistData();
		}
	}

	private void UpdateOrderOptions()
	{
		orderOptions.Add("Release date");
		orderOptions.Add("A to Z");

		dropdownOrder.ClearOptions();
		dropdownOrder.AddOptions(orderOptions);
		dropdownOrder.RefreshShownValue();
	}

	/// <summary>
	/// Indices outside 0–3 leave currentOrder unchanged, but the list is still reloaded.
	/// </summary>
	private void ChangeSongsOrder(int optionIndex)
	{
		switch (optionIndex)
		{
			case 0:
				currentOrder = OrderType.ReleaseDateLast;
				break;
			case 1:
				currentOrder = OrderType.ReleaseDateFirst;
				break;
			case 2:
				currentOrder = OrderType.AlphabeticalAZ;
				break;
			case 3:
				currentOrder = OrderType.AlphabeticalZA;
				break;
		}

		GetSonglistData();
	}

	private void SetFilter(string filter)
	{
		GetSonglistData();
	}

	/// <summary>
	/// Removes only the handlers added in Start; onReloadSongs is paired separately with OnEnable
	/// and OnDisable.
	/// </summary>
	private void OnDestroy()
	{
		MenuEvents.current.onPlayPreviewDownload -= PlayMusicPreview;
		MenuEvents.current.onSetInfoPreviewDownload -= SetInfoPreview;

		MenuEvents.current.onSidebarButtonClick -= StopPreview;

		MenuEvents.current.OnDirectDownload -= Download;
	}

	/// <summary>
	/// Both readiness flags are cleared before the two loads start, so readiness left from a
	/// previous song cannot trigger playback.
	/// </summary>
	private void PlayMusicPreview(string codeSongPreview)
	{
		videoPrepared = false;
		audioPrepared = false;

		GetVideo(codeSongPreview);

		StartCoroutine(GetAudioClip(codeSongPreview));
	}

	/// <summary>
	/// Besides filling the panel, this resets playback. It hides and stops the video, stops preview
	/// audio and resumes menu music, so nothing from the previous selection keeps playing. It also
	/// clears isDownloading so the newly selected song can be downloaded.
	/// </summary>
	private void SetInfoPreview(string songCodeName, string songName, string songArtist, Sprite coverImage, bool isVipSong, string songType, bool isInstalled)
	{
		previewPanel.SetActive(true);

		currentSongCodeName = songCodeName;
		currentSongName = songName;
		currentSongType = songType;
		textSongName.text = songName;
		textSongArtist.text = songArtist;

		imageCoverPreview.sprite = coverImage;

		isDownloading = false;

		isCurrentVipSong = isVipSong;

		if (isVipSong)
		{
			vipTag.SetActive(true);
		}
		else
		{
			vipTag.SetActive(false);
		}

		// Installed songs offer redownload and delete; songs that are not installed offer only
		// download.
		if (isInstalled)
		{
			buttonDownload.gameObject.SetActive(false);
			buttonRedownload.gameObject.SetActive(true);
			buttonDelete.gameObject.SetActive(true);
		}
		else
		{
			buttonDownload.gameObject.SetActive(true);
			buttonRedownload.gameObject.SetActive(false);
			buttonDelete.gameObject.SetActive(false);
		}

		videoPreview.GetComponent<CanvasGroup>().alpha = 0;
		videoPreview.Stop();
		musicPreview.Stop();
		musicMenu.UnPause();
	}

	/// <summary>
	/// Video is only attempted when the toggle is on; with it off, PlayMusic's toggle check lets
	/// the audio start alone.
	/// </summary>
	private void GetVideo(string codeSongPreview)
	{
		string serverURL = "https://files.example/files/videopreviews/" + codeSongPreview + "_videopreview.webm";

		if (toggleShowPreview.isOn)
		{
			StartCoroutine(CheckURL(serverURL));
		}
	}

	/// <summary>
	/// A HEAD request checks that the preview file exists without fetching it. On success the video
	/// is prepared for looping and PlayVideo is hooked to run when preparation completes. On
	/// failure the flag is cleared so the audio path plays alone.
	/// </summary>
	private IEnumerator CheckURL(string url)
	{
		var request = UnityWebRequest.Head(url);

		yield return request.SendWebRequest();

		if (request.result == UnityWebRequest.Result.Success)
		{
			loadingObject.SetActive(true);

			videoPreview.url = url;
			videoPreview.isLooping = true;

			videoPreviewExists = true;

			videoPreview.Prepare();

			videoPreview.prepareCompleted += PlayVideo;
		}
		else
		{
			videoPreviewExists = false;
			Debug.Log("Video preview does not exists");
		}
	}

	private bool videoPrepared = false;
	private bool audioPrepared = false;

	/// <summary>
	/// Unhooks itself so it runs once per preparation. If the audio has not arrived yet, the later
	/// PlayMusic call from GetAudioClip starts both.
	/// </summary>
	private void PlayVideo(VideoPlayer player)
	{
		videoPrepared = true;
		videoPreview.prepareCompleted -= PlayVideo;
		if (audioPrepared)
		{
			PlayPreview();
		}
	}

	/// <summary>
	/// Common start point for both load paths: the menu music pauses while the preview plays, and
	/// an existing video fades in over half a second.
	/// </summary>
	private void PlayPreview()
	{
		loadingObject.SetActive(false);
		musicPreview.Play();
		musicMenu.Pause();
		if (videoPreviewExists)
		{
			videoPreview.Play();
			videoPreview.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
		}
	}

	/// <summary>
	/// Called once the audio has arrived; it starts playback when the video is ready, absent or
	/// disabled. While video is still preparing, PlayVideo starts playback instead.
	/// </summary>
	private void PlayMusic()
	{
		if (videoPrepared || !videoPreviewExists || !toggleShowPreview.isOn)
		{
			PlayPreview();
		}
	}

	/// <summary>
	/// Fetches the OGG preview with the auth header. On failure it only logs, so audioPrepared
	/// stays false and the preview does not start for this selection.
	/// </summary>
	private IEnumerator GetAudioClip(string codeSongPreview)
	{
		string url = GameUtilities.GetSongUrlFile(codeSongPreview) + "_musicpreview.ogg";

		Debug.Log("SONG URL: " + url);

		string auth = GlobalFunctions.authenticate();

		using var request = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.OGGVORBIS);

		request.SetRequestHeader("AUTHORIZATION", auth);
		yield return request.SendWebRequest();

		if (request.result != UnityWebRequest.Result.Success)
		{
			Debug.Log(request.error);
		}
		else
		{
			audioPrepared = true;
			musicPreview.clip = DownloadHandlerAudioClip.GetContent(request);

			PlayMusic();
		}
	}
	/// <summary>
	/// Performs a full reset before reloading: stops the preview, hides the panel and pops the
	/// panel scale from 0 to 1 with an overshoot ease. It then shows the loading animation,
	/// destroys every existing cover button and empties songList before fetching.
	/// </summary>
	private void GetSonglistData()
	{
		noConnectionObject.SetActive(false);
		musicMenu.UnPause();

		musicPreview.Stop();
		videoPreview.GetComponent<CanvasGroup>().alpha = 0;

		previewPanel.SetActive(false);

		transform.localScale = new Vector2(0, 0);
		transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);

		loadingAnimation.SetActive(true);
		songListDownloable.SetActive(false);

		for (var i = songsHolder.childCount - 1; i >= 0; i--)
		{
			Destroy(songsHolder.GetChild(i).gameObject);
		}

		songList.Clear();

		GetInternetData();
	}

	/// <summary>
	/// Without a server connection the no-connection object is shown and songList stays empty, so
	/// no buttons appear.
	/// </summary>
	private void GetInternetData()
	{
		if (StateDataController.hasServerConnection)
		{
			GetSongsData();
		}
		else
		{
			noConnectionObject.SetActive(true);
			loadingAnimation.SetActive(false);
		}

		loadingObject.SetActive(false);
	}

	/// <summary>
	/// Subscribes to reload events while enabled and rebuilds the list each time the panel is
	/// shown, with the filter menu closed.
	/// </summary>
	private void OnEnable()
	{
		MenuEvents.current.onReloadSongs += GetSonglistData;

		SetFilter("new");

		loadingObject.SetActive(false);

		menuFilters.SetActive(false);
	}

	/// <summary>
	/// Runs once SongDataManager supplies the catalogue. Each filter narrows the previous result,
	/// so selecting both "installed" and "not installed" leaves nothing.
	/// </summary>
	public void GetSongsData()
	{
		Debug.Log("Processing Songs Data");
		StartCoroutine(SongDataManager.instance.WaitForSongsCoroutine(allSongs =>
		{
			var query = allSongs.Where(s => s.status == "active");

			// filter by song name or artist
			if (!string.IsNullOrEmpty(textInput))
			{
				// Escaping makes the input literal, so "a.b" matches only those three characters,
				// ignoring case, anywhere in the name or artist.
				Regex nameRx = new Regex(Regex.Escape(textInput), RegexOptions.IgnoreCase);
				query = query.Where(s => nameRx.IsMatch(s.songname) || nameRx.IsMatch(s.artist));
			}

			// vip filter
			if (selectedSpecialFilters.Contains("vip"))
				query = query.Where(s => s.type == "vip");

			// season filter
			if (selectedSpecialFilters.Contains("season"))
				query = query.Where(s => s.season_codename == StateDataController.seasonData.codeName);

			// installed filter
			if (selectedSpecialFilters.Contains("installed"))
				query = query.Where(s => StateDataController.songCodeNameToAssetBundle.ContainsKey(s.codename));

			if (selectedSpecialFilters.Contains("not installed"))
				query = query.Where(s => !StateDataController.songCodeNameToAssetBundle.ContainsKey(s.codename));

			foreach (var s in query)
			{
				// A missing season becomes an empty string. An order that fails to parse becomes
				// 0, so such songs sort last under ReleaseDateLast and first under
				// ReleaseDateFirst.
				var song = new SongData
				{
					songCodeName = s.codename,
					version = "",
					songName = s.songname,
					songArtist = s.artist,
					status = s.status,
					type = s.type,
					songTags = new List<string> { },
					agetype = s.agetype,
					season = string.IsNullOrEmpty(s.season_codename) ? "" : s.season_codename,
					order = int.TryParse(s.order, out var parsedOrder) ? parsedOrder : 0
				};
				songList.Add(song);
			}

			ProcessData();
		}));
	}


	/// <summary>
	/// Drops mature songs unless DBManager.showMature is set, sorts by currentOrder and spawns one
	/// button per song.
	/// </summary>
	private void ProcessData()
	{
		var queryAge = songList.Where((data) => data.status == "active");

		if (!DBManager.showMature)
			queryAge = queryAge.Where((data) => data.agetype != "mature");

		List<SongData> query = new List<SongData>();

		switch (currentOrder)
		{
			case OrderType.ReleaseDateLast:
				query = queryAge.OrderByDescending((data) => data.order).ToList();
				break;
			case OrderType.ReleaseDateFirst:
				query = queryAge.OrderBy((data) => data.order).ToList();
				break;
			case OrderType.AlphabeticalAZ:
				query = queryAge.OrderBy((data) => data.songName).ToList();
				break;
			case OrderType.AlphabeticalZA:
				query = queryAge.OrderByDescending((data) => data.songName).ToList();
				break;
		}

		foreach (SongData data in query)
		{
			bool isVipSong = false;
			if (data.type == "vip")
			{
				isVipSong = true;
			}

			bool isNewVersion = false;
			bool isInstalled = false;
			bool isSeasonSong = false;

			if (StateDataController.seasonData.codeName == data.season)
				isSeasonSong = true;

			// A song counts as installed when its code name is in StateDataController.songs. It is
			// marked as a new version only when the cloud version parses and exceeds the local
			// one, for example local 2 against "3".
			if (StateDataController.songs.TryGetValue(data.songCodeName, out var song))
			{
				int cloudVersion = 0;

				isInstalled = true;

				if (int.TryParse(data.version, out cloudVersion))
				{
					if (song.version < cloudVersion)
					{
						isNewVersion = true;
					}
				}
			}

			bool isMod = false;

			if (data.songTags.Contains("mod"))
				isMod = true;

			CreateSongCoverButton(data.songCodeName, isNewVersion, data.songName, data.songArtist, isVipSong, data.songType, isSeasonSong, isInstalled, isMod);
		}

		// Once the new buttons exist at end of frame, the holder and its parent are forced to
		// recompute their layout.
		StartCoroutine(WaitOneFrameThenRebuild());

		loadingAnimation.SetActive(false);
		songListDownloable.SetActive(true);
	}

	private IEnumerator WaitOneFrameThenRebuild()
	{
		yield return new WaitForEndOfFrame();

		LayoutRebuilder.ForceRebuildLayoutImmediate(songsHolder.GetComponent<RectTransform>());
		LayoutRebuilder.ForceRebuildLayoutImmediate(songsHolder.transform.parent.GetComponent<RectTransform>());
	}


	/// <summary>
	/// Ignores clicks while a download is already queued. VIP songs need VIP status; otherwise the
	/// VIP message is shown and nothing downloads.
	/// </summary>
	private void DownloadSong()
	{
		if (isDownloading)
		{
			return;
		}

		if (isCurrentVipSong)
		{
			if (GameUtilities.CheckForVipStatus())
			{
				Download();
			}
			else
			{
				MenuEvents.current.DoShowVipMessage("song");
			}
		}
		else
		{
			Download();
		}
	}

	/// <summary>
	/// ConfirmDelete runs if the user confirms and CloseWindow if they cancel.
	/// </summary>
	private void DeleteSong()
	{
		var msg = "Are you sure you want to Delete this song?";
		var title = "DELETE SONG";

		PopupsHandler.current.ShowConfirmWindow(msg, title, null, ConfirmDelete, CloseWindow);
	}

	void CloseWindow(DialogWindowComponent dialog)
	{
		dialog.gameObject.GetComponent<AudioSource>().Play();
		dialog.CloseWindow();
	}

	/// <summary>
	/// Removes the bundle at dataPath/Songs/&lt;codename&gt;.bundle if it exists. It then
	/// broadcasts ReloadSongs and rebuilds this list so the installed state of the buttons updates.
	/// </summary>
	void ConfirmDelete(DialogWindowComponent dialog)
	{
		string bundlePath = Path.Combine(StateDataController.dataPath, "Songs", currentSongCodeName + ".bundle");

		Debug.Log("TRYING TO DELETE: " + bundlePath);

		if (File.Exists(bundlePath))
		{
			File.Delete(bundlePath);
		}

		dialog.gameObject.GetComponent<AudioSource>().Play();
		dialog.CloseWindow();

		var msg = currentSongCodeName + " was deleted successfully.";
		PopupsHandler.current.ShowInfoWindow(msg, null, CloseWindow);

		MenuEvents.current.ReloadSongs();
		GetSonglistData();
	}

	/// <summary>
	/// Button path: it announces the start for the selected song, then verifies the bundle before
	/// queueing.
	/// </summary>
	private void Download()
	{
		GetComponent<AudioSource>().PlayOneShot(selectSound);

		var url = GameUtilities.GetSongUrlFile(currentSongCodeName) + ".bundle";
		MenuEvents.current.DoSongStartDownload(currentSongCodeName);

		StartCoroutine(CheckBundleURL(url));
	}



	/// <summary>
	/// Event path: VIP status is read from SongDataManager's entry. An unknown code name yields a
	/// null type through ?. and is treated as non-VIP.
	/// </summary>
	private void Download(string songCodeName, string songTitle)
	{
		if (SongDataManager.instance.GetSongByCodename(songCodeName)?.type == "vip")
		{
			if (GameUtilities.CheckForVipStatus())
			{
				DownloadDirect(songCodeName, songTitle);
			}
			else
			{
				MenuEvents.current.DoShowVipMessage("song");
			}
		}
		else
		{
			DownloadDirect(songCodeName, songTitle);
		}
	}

	private void DownloadDirect(string songCodeName, string songTitle)
	{
		GetComponent<AudioSource>().PlayOneShot(selectSound);

		var url = GameUtilities.GetSongUrlFile(songCodeName) + ".bundle";

		StartCoroutine(CheckBundleURL(url, songCodeName, songTitle));
	}


	/// <summary>
	/// Any connection or protocol error, or any error text, shows a failure popup and stops. On
	/// success a SongDataDownload with the given code name and title is queued and isDownloading is
	/// set.
	/// </summary>
	private IEnumerator CheckBundleURL(string url, string songCodeName, string songTitle)
	{
		string auth = GlobalFunctions.authenticate();
		var request = UnityWebRequest.Head(url);
		request.SetRequestHeader("AUTHORIZATION", auth);
		yield return request.SendWebRequest();

		if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError || !string.IsNullOrWhiteSpace(request.error))
		{
			var msg = "Download Failed: " + request.error;
			PopupsHandler.current.ShowErrorWindow(msg, null, CloseWindow);

			yield break;
		}

		if (request.result == UnityWebRequest.Result.Success)
		{
			DownloadManager.SongDataDownload songData = new DownloadManager.SongDataDownload();
			songData.songCodeName = songCodeName;
			songData.songTitle = songTitle;

			isDownloading = true;

			MenuEvents.current.DoSongAddToQueue(songData);
		}
		else // SI NO EXISTE EL ARCHIVO ENTONCES NO DESCARGAR / MOSTRAR MENSAJE
		{
			var msg = "This song is not available for download";
			PopupsHandler.current.ShowErrorWindow(msg, null, CloseWindow);
		}
	}

	/// <summary>
	/// Same check as the three-argument overload, but the queued entry takes the current preview
	/// selection's code name and title.
	/// </summary>
	private IEnumerator CheckBundleURL(string url)
	{
		string auth = GlobalFunctions.authenticate();

		var request = UnityWebRequest.Head(url);
		request.SetRequestHeader("AUTHORIZATION", auth);
		yield return request.SendWebRequest();

		if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError || !string.IsNullOrWhiteSpace(request.error))
		{
			var msg = "Download Failed: " + request.error;
			PopupsHandler.current.ShowErrorWindow(msg, null, CloseWindow);

			yield break;
		}

		if (request.result == UnityWebRequest.Result.Success)
		{
			DownloadManager.SongDataDownload songData = new DownloadManager.SongDataDownload();
			songData.songCodeName = currentSongCodeName;
			songData.songTitle = currentSongName;

			isDownloading = true;

			MenuEvents.current.DoSongAddToQueue(songData);
		}
		else // SI NO EXISTE EL ARCHIVO ENTONCES NO DESCARGAR / MOSTRAR MENSAJE
		{
			var msg = "This song is not available for download";
			PopupsHandler.current.ShowErrorWindow(msg, null, CloseWindow);
		}
	}

	/// <summary>
	/// ProcessData passes isVipSong as earlysong. The button is spawned under songsHolder, receives
	/// its data and optional new-version tag, and is then activated.
	/// </summary>
	private void CreateSongCoverButton(string codeName, bool isNewVersion, string songName, string artist, bool earlysong, string songType, bool isSeasonSong, bool isInstalled, bool isMod)
	{
		GameObject go = Instantiate(songCoverDownloadPrefab, songsHolder);

		go.GetComponent<ButtonSongDownloader>().SetSongData(codeName, songName, artist, earlysong, songType, isSeasonSong, isInstalled, isMod);

		if (isNewVersion)
		{
			go.GetComponent<ButtonSongDownloader>().SetNewVersionTag();
		}

		go.SetActive(true);
		return;
	}

	/// <summary>
	/// Sidebar-click handler: it hides the preview panel, then stops preview playback.
	/// </summary>
	private void StopPreview(string id)
	{
		previewPanel.SetActive(false);

		StopPreview();
	}


	private void StopPreview()
	{
		musicMenu.UnPause();
		musicPreview.Stop();
		videoPreview.Stop();
	}

	/// <summary>
	/// Stops preview playback when the panel is hidden and removes the reload subscription made in
	/// OnEnable.
	/// </summary>
	private void OnDisable()
	{
		StopPreview();

		MenuEvents.current.onReloadSongs -= GetSonglistData;
	}
}
