/*
 * Drives a song-selection menu with two layouts: a horizontal carousel, where covers rotate by
 * reordering the children of one holder, and a three-column catalog grid that scrolls by whole
 * rows. On enable it starts an asynchronous download of a song-list JSON that fills a completion
 * gauge, loads saved data and subscribes to menu events; OnDisable removes those subscriptions and
 * clears the static beat delegates. Every selection change runs through UpdatePositions or
 * SelectSong, which read the chosen cover's name and id, derive the beat period from its bpm, tint
 * two materials, and queue a DOTween sequence that shows the big cover, fades out the old preview
 * and starts the new one. Update raises alternating high and low beat events at that period and
 * turns scroll input into carousel rotation or catalog row changes.
 */
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine.Video;
using TMPro;

public class SongListController : MonoBehaviour, IDataPersistance{
    /// <summary>
    /// Static so listeners can subscribe without a reference to this component; Update raises the
    /// two delegates in turn, and OnDisable sets both to null, which drops every subscriber,
    /// including ones added by other objects.
    /// </summary>
    public delegate void OnHighBeat();
    public static OnHighBeat onHighBeat;
    public delegate void OnLowBeat();
    public static OnLowBeat onLowBeat;

    /// <summary>
    /// Per-song maximum used by the completion gauge: with 5 songs the total is 40.
    /// </summary>
    private const int _nPositions=8;
    [SerializeField] private PlayerInput playerInput;
    [SerializeField] private int songCount;
    [SerializeField] private string selectedSongName;
    [SerializeField] private int currentSquare;
    [SerializeField] private int squareOnScreen;
    [SerializeField] private string squareOnScreenName;
    [SerializeField] private AudioSource musicPreviewSource;
    [SerializeField] private AudioSource musicMenu;
    [SerializeField] private VideoPlayer videoPreviewSource;
    public bool hasVideoPreview;
    public bool existsSongs;

    [SerializeField] private GameObject backgroundSelector;
	[SerializeField] private GameObject colorChanger;
	[SerializeField] private GameObject profileOptions;
	[SerializeField] private GameObject songCoverPrefab;
    [SerializeField] private GameObject songsHolder;
    [SerializeField] private GameObject bigCoverObject;
    [SerializeField] private GameObject backShine;
    [SerializeField] private GameObject musicNotFound;
    [SerializeField] private Material colorUiMaterial;
    [SerializeField] private Material colorBackgroundReplaceMaterial;

    [Header("Percentage fill")]
    [SerializeField] private Image imagePercentage;
    [SerializeField] private TMP_Text textPercentage;

    [Header("Catalog Switch")]
    [SerializeField] private GameObject backgroundNormal;
    [SerializeField] private GameObject songlistNormal;
    [SerializeField] private GameObject backgroundCatalog;
    [SerializeField] private GameObject songsHolderCatalog;
    [SerializeField] private GameObject infoSong;
    [SerializeField] private bool verticalView;


    /// <summary>
    /// Seconds between beat toggles; it stays 120 until a song is selected, then becomes 60 / (bpm
    /// / 2), or 1 when the song is not in StateDataController.songs.
    /// </summary>
    float period = 120;

	[Header("URLS")]
	private string ftphost;
    private string ftpfilepath;
    private string ftpfullpath;

    public SongList jdSongList = new SongList();

    [Header("Strings")]
    private string jsonURL;

    private bool loaded;

    /// <summary>
    /// Layout sizes shared by both views; cover heights are always derived as width / 1.7777, a
    /// 16:9 ratio, so a 300-wide cover is about 168.8 tall.
    /// </summary>
    private int coversGap = 18;
    private int coversizeX = 300;
    private int selectedCoversizeX = 400;
    private int coversGapCatalogX = 45;
    private int coversGapCatalogY = 102;
    private int topGap = 200;

    private void Start() {
		if (StateDataController.errorMessage != null) {
            Debug.LogWarning(StateDataController.errorMessage);
            StateDataController.errorMessage = null;
		}
		videoPreviewSource = GetComponent<VideoPlayer>();
        backgroundCatalog.SetActive(false);
        backgroundNormal.SetActive(true);
    }

    private void OnEnable() {
        ftphost = "songs-server.example";
		ftpfilepath = "/assets/jdexe/";
		ftpfullpath = "https://" + ftphost + ftpfilepath;
		jsonURL = ftpfullpath + "files/songs/songlist.json";
		// The coroutine finishes later, so the gauge is filled after the rest of OnEnable has run,
		// using whatever game data LoadGame has produced by then.
		StartCoroutine(getData());

		loaded = false;
        profileOptions.SetActive(true);
        DataPersistanceManager.instance.LoadGame();

		// The song count comes from the covers already under the carousel holder, not from the
		// downloaded list.
		songCount = songsHolder.transform.childCount;

        //if theres at least 1 song in songs in the songsholder
        if (songCount > 0){
            backShine.SetActive(true);
			existsSongs = true;
            musicNotFound.SetActive(false);
        }else { //if not
			musicNotFound.SetActive(true);
            backShine.SetActive(false);
			existsSongs = false;
        }

		// These handlers are removed again in OnDisable; without that pairing, each enable would
		// add another copy and one button press would act several times.
		MenuEvents.current.onSelectSong += SelectSongByName;
        MenuEvents.current.onJoyconButtonPressed += JoyconButtonPressed;

        if (existsSongs){
            UpdatePositions();
		}
    }

    /// <summary>
    /// The gauge is stars obtained divided by songs times 8; for example, 10 stars over 5 songs
    /// gives 10 / 40 = 0.25, shown as 25%. The int cast truncates, so 0.257 also shows 25%. An
    /// empty song array leaves the target at 0 and avoids dividing by zero.
    /// </summary>
    private void processJsonData(string json) {
        jdSongList = JsonUtility.FromJson<SongList>(json);
        int total = jdSongList.songdata.Length * _nPositions;
        float target = 0;
        if (total != 0) {
            target = DataPersistanceManager.instance.GetCurrentGameData().GetTotalStarsObtained("justdance") / (float)total;
        }
        imagePercentage.DOFillAmount(target, 0.5f);
        textPercentage.text = ((int)(target * 100)).ToString() + "%";
    }

    /// <summary>
    /// On a network or HTTP error only the error is logged, so jdSongList and the gauge keep their
    /// previous values; the using block disposes the request either way.
    /// </summary>
    IEnumerator getData() {
		Debug.Log("Processing Data, in :" + jsonURL);


		string login = authenticate("USERNAME_PLACEHOLDER", "PASSWORD_PLACEHOLDER");

        using (UnityWebRequest _request = UnityWebRequest.Get(jsonURL)) {
            _request.SetRequestHeader("AUTHORIZATION", login);
            yield return _request.SendWebRequest();

            if (_request.isNetworkError || _request.isHttpError) {
                Debug.Log(_request.error);
            } else {
                processJsonData(_request.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Builds an HTTP Basic authorization value: "user:pass" is encoded to ISO-8859-1 bytes,
    /// converted to Base64 and prefixed with "Basic ".
    /// </summary>
    private string authenticate(string username, string password) {
        string auth = username + ":" + password;
        auth = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(auth));
        auth = "Basic " + auth;
        return auth;
    }

    private void OnDisable(){
        onHighBeat = null;
        onLowBeat = null;
        bigCoverObject.gameObject.SetActive(false);

        MenuEvents.current.onSelectSong -= SelectSongByName;
        MenuEvents.current.onJoyconButtonPressed -= JoyconButtonPressed;
    }

    /// <summary>
    /// Acts as a confirmation: a select event only moves on to coach selection when it names the
    /// song already in focus, and any other name is ignored.
    /// </summary>
    private void SelectSongByName(string songCodeName) {
        if (songCodeName == selectedSongName) {
            MenuEvents.current.DoGoMenu("coach-selection", "");
        }
    }

    /// <summary>
    /// Moves the last cover to the front, so every cover shifts one slot right and the previous
    /// song reaches the selected slot: A B C D becomes D A B C, and A replaces B as the selection.
    /// </summary>
    public void LeftPressed(){
        if (existsSongs){
			songsHolder.transform.GetChild(songsHolder.transform.childCount-1).SetAsFirstSibling();
            UpdatePositions();
		}
    }

	private bool isHighBeat;
    private float time;
    private float nextTimeAction;
    private Sequence sequenceChangeSongCover;
    private int offset;

	/// <summary>
	/// nextTimeAction starts at 0, so the first frame fires at once. It then advances by only one
	/// period per frame, so a frame longer than a period leaves it behind, and it catches up over
	/// the following frames. A period change only takes effect after the next toggle.
	/// </summary>
	private void Update() {
		//Berat de la cancion onBeat
		time = Time.timeSinceLevelLoad;
        if (time > nextTimeAction){
            nextTimeAction += period;
            isHighBeat = !isHighBeat;
            if (isHighBeat){
                onHighBeat?.Invoke();
            }else{
                onLowBeat?.Invoke();
            }
        } //done
		// The beat keeps running with no songs; only the navigation below needs covers.
		if (!existsSongs) return;


		var scroll = playerInput.actions["Scroll"].ReadValue<float>();
        if (scroll < 0){
            if (verticalView){
                // Allows scrolling until the last grid row is visible, with nine covers (three
                // rows) fitting on screen: 14 covers give ceil(5 / 3) = 2 row offsets, and 9 or
                // fewer give a limit of 0, so no scrolling.
                int limit = Mathf.CeilToInt((songsHolderCatalog.transform.childCount - 9) / 3f);
                if (offset < limit){
                    offset += 1;
                    UpdatePositionCatalog();
                }
            }
            else{
                LeftPressed();
            }
        }
        if (scroll > 0){
            if (verticalView){
                if (offset > 0){
                    offset -= 1;
                    UpdatePositionCatalog();
                }
            }else{
                RightPressed();
            }
        }
    }

    /// <summary>
    /// Mirror of LeftPressed: the first cover moves to the end, so A B C D becomes B C D A and C
    /// becomes the selection.
    /// </summary>
    public void RightPressed(){
        if (existsSongs)
        {
            songsHolder.transform.GetChild(0).SetAsLastSibling();
            UpdatePositions();
        }
    }

    /// <summary>
    /// In the carousel, the clicked child is rotated into slot 1. With childId 3, comparison is 2,
    /// so two front covers move to the end and the old index 3 lands at 1. childId 0 rotates once
    /// the other way, and childId 1 needs no move.
    /// </summary>
    public void ChangeToSquare(int childId){
        Debug.Log("Selected song child number:" + childId);
        if (!existsSongs){ return; }
        if (verticalView){
            SelectSong(childId);
        }
        else{
            // Kills the pending cover-change sequence without completing it, so its callbacks
            // never show or play the previous song.
            sequenceChangeSongCover.Kill(false);
            int comparison = childId - 1;
            if (comparison > 0){
                for (int i = 0; i < comparison; i++){
                    songsHolder.transform.GetChild(0).SetAsLastSibling();
                }
            }
            else if (comparison == -1){
                songsHolder.transform.GetChild(songsHolder.transform.childCount - 1).SetAsFirstSibling();
            }
        }
		UpdatePositions();
    }

    void UpdatePositions(){
        if (!verticalView){
            // Slot 1 is the selection and slot 0 is parked on the left; with a single cover, the
            // selection falls back to index 0.
            int selected = Mathf.Min(1, songsHolder.transform.childCount - 1);
            for (int i = 0; i < songsHolder.transform.childCount; i++){
                var currentElement = songsHolder.transform.GetChild(i);
                // With the default sizes, the parked cover is centred at x + 150, the selected one
                // at x + 300 + 200 + 18 = x + 518, and index 2 at x + 300 + 400 + 150 + 36 = x +
                // 886. This leaves an 18-unit gap between the selected cover's right edge (718)
                // and the next cover's left edge (736).
                if (i < selected){ //inicio
                    currentElement.DOMove(new Vector2(songsHolder.transform.position.x + coversizeX / 2, songsHolder.transform.position.y), 0.4f);
                }else if(i == selected){ //seleccionado
                    currentElement.gameObject.GetComponent<RectTransform>().DOSizeDelta(new Vector2(selectedCoversizeX, selectedCoversizeX / 1.7777f), 0.4f);
                    currentElement.DOMove(new Vector2(songsHolder.transform.position.x + coversizeX + selectedCoversizeX / 2 + coversGap, songsHolder.transform.position.y), 0.4f);
                    currentElement.gameObject.GetComponent<CoverInfoSetter>().ShowPlayButton();
                    // Skips the shrink and hide steps that all other covers receive after the
                    // branches.
                    continue;
                }else{ //demás
                    currentElement.DOMove(new Vector2(songsHolder.transform.position.x + (coversizeX * (i - 1)) + selectedCoversizeX + coversizeX / 2 + (coversGap * i), songsHolder.transform.position.y), 0.4f);
                }
                currentElement.gameObject.GetComponent<RectTransform>().DOSizeDelta(new Vector2(coversizeX, coversizeX / 1.7777f), 0.4f);
                currentElement.gameObject.GetComponent<CoverInfoSetter>().HidePlayButton();
            }
            // The children have already been reordered, so reading slot `selected` here gives the
            // newly focused cover.
            squareOnScreenName = songsHolder.transform.GetChild(selected).GetComponent<CoverInfoSetter>().GetSongName();
            squareOnScreen = songsHolder.transform.GetChild(selected).GetComponent<CoverInfoSetter>().GetCoverId();
			infoSong.GetComponent<BigCoverController>().FadeOutCover();
        }


        // For example, a bpm of 128 gives 60 / 64 = 0.9375 seconds per toggle. A color string that
        // fails to parse as an HTML hex color leaves the tint gray.
        if (StateDataController.songs.TryGetValue(squareOnScreenName ,out Song song)) {
            period = 60f / (song.bpm / 2);
            Color colorComponent = Color.gray;
			if (ColorUtility.TryParseHtmlString("#" + song.color, out Color color)) {
				colorComponent = color;
			}
            colorUiMaterial.DOColor(colorComponent, 0.4F);
            colorBackgroundReplaceMaterial.DOColor(colorComponent, 0.4F);

        } else {
            period = 1;
        }

		// Kept in a field so ChangeToSquare can kill it. The order matters: the big cover updates
		// immediately, the preview volume fades to 0 over half a second, and only then is the clip
		// swapped, so the old audio does not cut off abruptly.
		sequenceChangeSongCover = DOTween.Sequence();
        //reset song preview to this new song! (Fade this part in)
        sequenceChangeSongCover.AppendCallback(() => {
			ChangeBigCoverData(squareOnScreenName);
		});
        sequenceChangeSongCover.Append(musicPreviewSource.DOFade(0, 0.5f));
		sequenceChangeSongCover.AppendCallback(() => {
			ChangeSong(squareOnScreenName);
		});

		selectedSongName = squareOnScreenName;
		// Stored in a static field as well, so the choice outlives this component.
		StateDataController.selectedSongName = selectedSongName;

		if (squareOnScreen < songCount){
            Sequence playerSquareAction = DOTween.Sequence();
            if (!loaded){
                string selectedMode = "";
                Debug.Log("Selected mode: " + selectedMode);

                playerSquareAction.AppendCallback(() => {
                    loaded = true;
                });
            }
        }else{
            // Fades the preview to silence, stops it once the fade ends, and resumes the menu
            // music.
            musicPreviewSource.DOFade(0, 0.5f).OnComplete(musicPreviewSource.Stop);
            musicMenu.UnPause();
        }
    }

    /// <summary>
    /// Catalog counterpart of UpdatePositions: only the chosen grid cell shows its play button, the
    /// grid is laid out again, and then the same period, tint and preview steps run for that cover.
    /// </summary>
    void SelectSong(int songIdMenu){
        songsHolderCatalog.transform.GetChild(songIdMenu);
        Song song;

        for (int i = 0; i < songsHolderCatalog.transform.childCount; i++)
        {
            if (i == songIdMenu)
            {
                songsHolderCatalog.transform.GetChild(i).gameObject.GetComponent<CoverInfoSetter>().ShowPlayButton();
            }
            else
            {
                songsHolderCatalog.transform.GetChild(i).gameObject.GetComponent<CoverInfoSetter>().HidePlayButton();
            }
            
        }
        UpdatePositionCatalog();
        squareOnScreenName = songsHolderCatalog.transform.GetChild(songIdMenu).GetComponent<CoverInfoSetter>().GetSongName();
        squareOnScreen = songsHolderCatalog.transform.GetChild(songIdMenu).GetComponent<CoverInfoSetter>().GetCoverId();
        infoSong.GetComponent<BigCoverController>().FadeOutCover();
        if (StateDataController.songs.TryGetValue(squareOnScreenName, out song))
        {
            period = 60f / (song.bpm / 2);
            Color colorComponent = Color.gray;
            if (ColorUtility.TryParseHtmlString("#" + song.color, out Color color))
            {
                colorComponent = color;
                
            }
            colorUiMaterial.DOColor(colorComponent, 0.4F);
            colorBackgroundReplaceMaterial.DOColor(colorComponent, 0.4F);

        }
        else
        {
            period = 1;
        }

        sequenceChangeSongCover = DOTween.Sequence();
        //reset song preview to this new song! (Fade this part in)
        sequenceChangeSongCover.AppendCallback(() => {
            ChangeBigCoverData(squareOnScreenName);
        });
        sequenceChangeSongCover.Append(musicPreviewSource.DOFade(0, 0.5f));
        sequenceChangeSongCover.AppendCallback(() => {
            ChangeSong(squareOnScreenName);
        });

        selectedSongName = squareOnScreenName;
        StateDataController.selectedSongName = selectedSongName;

        if (squareOnScreen < songCount)
        {
            Sequence playerSquareAction = DOTween.Sequence();
            if (!loaded)
            {
                string selectedMode = "";
                Debug.Log("Selected mode: " + selectedMode);

                playerSquareAction.AppendCallback(() => {
                    loaded = true;
                });
            }
        }
        else
        {
            musicPreviewSource.DOFade(0, 0.5f).OnComplete(musicPreviewSource.Stop);
            musicMenu.UnPause();
        }
    }

    /// <summary>
    /// Cell i sits in column i % 3 and row i / 3. With the defaults, x = base + 150 + 345 × column,
    /// and y = base − 200 − 168.8 − 270.8 × row + 270.8 × offset. For example, i = 4 with offset 0
    /// lands at base + 495 horizontally and about base − 639.5 vertically. Each offset step moves
    /// the whole grid up by one row pitch.
    /// </summary>
    void UpdatePositionCatalog()
    {
            for (int i = 0; i < songsHolderCatalog.transform.childCount; i++)
            {
                var currentElement = songsHolderCatalog.transform.GetChild(i);
            currentElement.DOMove(new Vector2(songsHolderCatalog.transform.position.x + coversizeX/2 + (coversizeX * (i % 3)) + (coversGapCatalogX * (i % 3)),
                                              songsHolderCatalog.transform.position.y - topGap + (coversizeX/ 1.7777f +coversGapCatalogY) * offset  - coversizeX / 1.7777f 
                                              - (coversizeX/1.7777f *  Mathf.Floor(i/3)) - (coversGapCatalogY* Mathf.Floor(i / 3))), 0.4f);     //division borrada porque usaremos
                                                                                                                                               //por ahora todas las imagenes de 16/9
                
                currentElement.gameObject.GetComponent<RectTransform>().DOSizeDelta(new Vector2(coversizeX, coversizeX / 1.7777f), 0.4f);
            }
    }

	/// <summary>
	/// Activates the big cover before setting its data and fading it in, so the fade runs on a
	/// visible object.
	/// </summary>
	void ChangeBigCoverData(string songName) {
		bigCoverObject.SetActive(true);
		bigCoverObject.GetComponent<BigCoverController>().SetCoverData(songName);
		bigCoverObject.GetComponent<BigCoverController>().FadeInCover();
    }

	/// <summary>
	/// Finds the asset bundle registered for the song, then loads the asset named songName + suffix
	/// from it, e.g. songName + "_musicpreview". If no bundle is registered, it logs an error and
	/// returns null.
	/// </summary>
	AudioClip FindAssetsInBundle(string songName, string resourceTypeName) {
        //Subset of AssetBundle
        AssetBundle bundleAssets = null;
        //look for an assetbundle with the prefix of the resource at the dictionary
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName)) {
            StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out bundleAssets);
        }

        //if the bundle was not null
        if (bundleAssets != null) {
            return bundleAssets.LoadAsset<AudioClip>(songName + resourceTypeName);
        }else {
			Debug.LogError("Failed to load bundle");
        }
        return null;
    }

    /// <summary>
    /// Runs as the last callback of the cover-change sequence, after the old preview has faded out.
    /// </summary>
    void ChangeSong(string songName){
        //select the audio clip for the song preview
        musicPreviewSource.clip = FindAssetsInBundle(songName, "_musicpreview");
        musicPreviewSource.Play();

        //Video starts in the same place as the audio
        videoPreviewSource.time = musicPreviewSource.time;
        MenuEvents.current.DoPlayPreview();

        //show the music source with a 0.5 second fade in
        musicPreviewSource.DOFade(1, 0.5f);

        // Without a preview clip, the menu music is resumed and faded back in; otherwise it fades
        // out and pauses only after the fade ends.
        if (musicPreviewSource.clip == null){
            musicMenu.UnPause();
            //fade menu music in
            musicMenu.DOFade(1, 0.5f);
        }else{
            musicMenu.DOFade(0, 0.5f).OnComplete(musicMenu.Pause);
        }
    }

    public int GetOnScreenSongId() {
        return squareOnScreen;
    }
    public string GetOnScreenSongCodeName() {
        return selectedSongName;
    }

    public void LoadData(GameData data) {
    }

    /// <summary>
    /// Removing an existing entry first lets Add replace the value for this song instead of meeting
    /// a duplicate key.
    /// </summary>
    public void SaveData(ref GameData data) {
        if (data.justdance_songScores.ContainsKey(selectedSongName)) {
            data.justdance_songScores.Remove(selectedSongName);
        }
        data.justdance_songScores.Add(selectedSongName, Random.Range(0, _nPositions));
    }

    public void SaveSongStars() {
        DataPersistanceManager.instance.SaveGame();
    }

    /// <summary>
    /// The controller number is not used, so every controller drives the menu the same way. "a"
    /// goes straight to coach selection without the name check in SelectSongByName.
    /// </summary>
    private void JoyconButtonPressed(int joyconNumber, string buttonPressed) {
        switch (buttonPressed) {
            case "right":
                RightPressed();
                break;
            case "left":
                LeftPressed();
                break;
            case "a":
                MenuEvents.current.DoGoMenu("coach-selection", "");
                break;
            default:
                break;
        }
    }

    public void ChangeToCatalogView() {
        verticalView = !verticalView;
        if (verticalView) { ChangeToVerticalView(); } else { ChangeToHorizontalView(); }
    }

    /// <summary>
    /// Walks from the last index down, so each reparented cover does not shift the indices still to
    /// be visited. Because SetParent appends each cover at the end, the grid gets the carousel's
    /// order reversed: A B C becomes C B A. It then selects the first grid cell.
    /// </summary>
    public void ChangeToVerticalView() {
        bigCoverObject.GetComponent<BigCoverController>().ChangeView(true);
        for (int i = songsHolder.transform.childCount - 1; i >= 0; i--)
        {
            songsHolder.transform.GetChild(i).SetParent(songsHolderCatalog.transform);
        }
        backgroundCatalog.SetActive(true);
        backgroundNormal.SetActive(false);
        if (existsSongs) SelectSong(0);
    }

    /// <summary>
    /// Uses the same reverse walk as ChangeToVerticalView, so moving the covers back reverses their
    /// order once more, and then the carousel is laid out again.
    /// </summary>
    public void ChangeToHorizontalView() {
        bigCoverObject.GetComponent<BigCoverController>().ChangeView(false);
        for (int i = songsHolderCatalog.transform.childCount - 1; i >= 0; i--)
        {
            songsHolderCatalog.transform.GetChild(i).SetParent(songsHolder.transform);
        }
        backgroundNormal.SetActive(true);
        backgroundCatalog.SetActive(false);
        if (existsSongs) UpdatePositions();
    }

    /// <summary>
    /// JsonUtility needs the Serializable attribute and a public field whose name matches the JSON
    /// key songdata. The gauge uses only the length of the array.
    /// </summary>
    [System.Serializable]
    public class SongList
    {
        public SongData[] songdata;
    }

    [System.Serializable]
    public class SongData
    {
    }

}
