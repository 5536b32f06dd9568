/*
 * Fills and animates the large cover panel for a catalog song. SetCoverData loads the blurred
 * cover and video preview from the song's AssetBundle, then fills in name, artist, score, star
 * labels and difficulty from StateDataController and the current profile. When MenuEvents raises
 * onPreviewReady, the video plays, its soft mask fades in and the preview background scales up.
 * Beats from SongListController pulse the background and sweep a highlight across it. Disabling
 * kills the tweens, stops the video and resets the scales and mask.
 */
using Coffee.UIEffects;
using Coffee.UISoftMask;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class BigCoverCatalogController : MonoBehaviour
{
	[SerializeField]
	private Image backgroundImage;

	[SerializeField]
	private Image shineBackImage;

	[SerializeField]
	private Transform swipeStartPos;

	[SerializeField]
	private Transform swipeEndPos;

	[SerializeField]
	private Transform swipeObject;

	[SerializeField]
	private VideoPlayer videoPreviewSource;

	[SerializeField]
	private RenderTexture videoTexture;

	[SerializeField]
	private AudioSource musicPreviewSource;

	[SerializeField]
	private SoftMask videoPlayerMask;

	[SerializeField]
	private TextMeshProUGUI songNameText;

	[SerializeField]
	private TextMeshProUGUI songArtistText;

	[SerializeField]
	private TextMeshProUGUI scoreText;

	[SerializeField]
	private bool isHovering;

	[SerializeField]
	private Transform previewBackground;

	private int stars;

	[SerializeField]
	private Image starsImage;

	[SerializeField]
	private int difficultySong;

	[SerializeField]
	private GameObject textDifficulty;

	[SerializeField]
	private GameObject labelSuperstar;

	[SerializeField]
	private GameObject labelMegastar;

	[SerializeField]
	private GameObject labelUltrastar;

	/// <summary>
	/// Set by CheckResourceVideo, this flag gates the mask fade on prepare and the mask reset on
	/// disable.
	/// </summary>
	public bool hasVideoPreview;

	/// <summary>
	/// Counts high beats between sweeps of the swipe object.
	/// </summary>
	private int totalBeats;

	/// <summary>
	/// Both beat handlers return at once while this is false.
	/// </summary>
	private bool canBounce;

	private bool isPlayingPreview;

	private Sequence sequenceBackground;

	private Sequence sequenceBackgroundShine;

	private Sequence sequenceSweep;

	private void Start()
	{
		// Subscribed in Start and removed in OnDestroy, so the video handler stays attached while
		// the object is only disabled.
		MenuEvents.current.onPreviewReady += this.OnVideoPrepared;
	}

	private void OnDestroy()
	{
		MenuEvents.current.onPreviewReady -= this.OnVideoPrepared;
	}

	private void OnVideoPrepared()
	{
		// Plays even when no clip was found, since only the mask fade depends on hasVideoPreview.
		this.videoPreviewSource.Play();
		if (this.hasVideoPreview)
		{
			Sequence sequence = DOTween.Sequence();
			this.isPlayingPreview = true;
			// Tweens a local copy from the mask's current alpha to 1 over 0.25 s and writes it
			// back on each update.
			float fade = this.videoPlayerMask.alpha;
			sequence.AppendCallback(delegate()
			{
				DOTween.To(() => fade, delegate(float x)
				{
					fade = x;
				}, 1, 0.25f).OnUpdate(delegate
				{
					this.videoPlayerMask.alpha = fade;
				});
			});
		}
		this.previewBackground.DOScale(1f, 0.4f).SetAutoKill(true).SetEase(Ease.OutBack);
	}

	private void OnEnable()
	{
		// The handlers are attached crosswise: onHighBeat runs OnLowBeat, and onLowBeat runs
		// OnHighBeat.
		SongListController.onHighBeat += this.OnLowBeat;
		SongListController.onLowBeat += this.OnHighBeat;
		this.swipeObject.DOMove(this.swipeStartPos.position, 0f, false);
	}

	private void OnDisable()
	{
		SongListController.onHighBeat -= this.OnLowBeat;
		SongListController.onLowBeat -= this.OnHighBeat;
		DOTween.Kill("squenceBright", false);
		DOTween.Kill("sequenceCoach", false);
		this.sequenceBackground.Kill(false);
		this.sequenceBackgroundShine.Kill(false);
		this.videoPreviewSource.Stop();
		this.sequenceSweep.Kill(false);
		this.previewBackground.localScale = new Vector2(0f, 0f);
		base.transform.localScale = new Vector2(1f, 1f);
		if (this.hasVideoPreview)
		{
			this.videoPlayerMask.alpha = 0f;
			this.isPlayingPreview = false;
		}
	}

	public void SetCoverData(string songName)
	{
		// Both lookups return null when the song has no AssetBundle entry, and the video lookup
		// also sets hasVideoPreview.
		this.backgroundImage.sprite = this.CheckResource(songName, "_cover_blur");
		this.videoPreviewSource.clip = this.CheckResourceVideo(songName, "_videopreview");
		this.videoPreviewSource.Prepare();
		if (StateDataController.songs != null)
		{
			Song song;
			StateDataController.songs.TryGetValue(songName, out song);
			this.songNameText.text = song.name;
			this.songArtistText.text = song.artist;
			int score = 0;
			// A song with no saved score shows 0, because TryGetValue writes the default int.
			DataPersistanceManager.instance.GetCurrentGameData().justdance_songScores.TryGetValue(songName, out score);
			this.scoreText.text = score.ToString();
			this.SetStars(songName);
			this.SetCoverDifficulty(song.difficulty);
		}
	}

	public void FadeInCover()
	{
		this.backgroundImage.DOFade(1f, 0.2f);
	}

	public void FadeOutCover()
	{
		this.sequenceBackground.Kill(false);
		this.sequenceBackgroundShine.Kill(false);
		this.backgroundImage.DOFade(0f, 0f);
		this.gameObject.SetActive(false);
	}

	private void OnLowBeat()
	{
		if (!this.canBounce)
		{
			return;
		}
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		this.sequenceBackgroundShine = DOTween.Sequence();
		this.sequenceBackgroundShine.Append(this.shineBackImage.DOFade(1f, 0.05f));
		this.sequenceBackgroundShine.Append(this.shineBackImage.DOFade(0.3f, 2f).SetEase(Ease.OutExpo));
	}

	private void OnHighBeat()
	{
		if (!this.canBounce)
		{
			return;
		}
		if (!base.gameObject.activeInHierarchy)
		{
			return;
		}
		// The background pops to 105% scale in 0.05 s and eases back to 100% over 2 s, while the
		// shine flashes and fades to 0.2.
		this.sequenceBackground = DOTween.Sequence();
		this.sequenceBackground.Append(this.backgroundImage.transform.DOScale(1.05f, 0.05f));
		this.sequenceBackground.Append(this.backgroundImage.transform.DOScale(1f, 2f).SetEase(Ease.OutExpo));
		this.sequenceBackgroundShine = DOTween.Sequence();
		this.sequenceBackgroundShine.Append(this.shineBackImage.DOFade(1f, 0.05f));
		this.sequenceBackgroundShine.Append(this.shineBackImage.DOFade(0.2f, 2f).SetEase(Ease.OutExpo));
		// Tracing from 0, five handled beats pass and the sixth sweeps and resets the count to 0;
		// the increment then makes it 1, so every later sweep comes on every fifth beat.
		if (this.totalBeats >= 5)
		{
			this.sequenceSweep = DOTween.Sequence();
			this.sequenceSweep.Append(this.swipeObject.DOMove(this.swipeStartPos.position, 0f, false));
			this.sequenceSweep.Append(this.swipeObject.DOMove(this.swipeEndPos.position, 0.7f, false));
			this.totalBeats = 0;
		}
		this.totalBeats++;
	}

	/// <summary>
	/// Returns the bundle sprite named by the song name plus the suffix, or the matching default
	/// from Resources when the bundle lacks it; it returns null when the song has no bundle at all.
	/// </summary>
	private Sprite CheckResource(string songName, string resource)
	{
		Sprite sprite = null;
		AssetBundle assetBundle;
		if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName) && StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out assetBundle))
		{
			Sprite loadedSprite = assetBundle.LoadAsset<Sprite>(songName + resource);
			if (loadedSprite != null)
			{
				sprite = loadedSprite;
			}
			else
			{
				sprite = Resources.Load<Sprite>("Maps/default/default" + resource);
			}
		}
		return sprite;
	}

	/// <summary>
	/// Loads the clip synchronously from the song's bundle, and when the song has no bundle,
	/// hasVideoPreview keeps its previous value.
	/// </summary>
	private VideoClip CheckResourceVideo(string songName, string resource)
	{
		VideoClip result = null;
		AssetBundle assetBundle;
		if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName) && StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out assetBundle))
		{
			VideoClip videoClip = assetBundle.LoadAsset<VideoClip>(songName + resource);
			if (videoClip != null)
			{
				this.hasVideoPreview = true;
				result = videoClip;
			}
			else
			{
				this.hasVideoPreview = false;
				result = null;
			}
		}
		return result;
	}

	/// <summary>
	/// Shows the superstar, megastar or ultrastar label for 6, 7 or 8 stars and hides all three
	/// below 6, then picks the stars sprite.
	/// </summary>
	public void SetStars(string songCodeName)
	{
		if (DataPersistanceManager.instance.GetAllProfilesGameData().Count > 0)
		{
			// With no profiles the lookup is skipped, so stars keeps the value from the previous
			// call.
			DataPersistanceManager.instance.GetCurrentGameData().justdance_songStars.TryGetValue(songCodeName, out this.stars);
		}
		if (this.stars < 6)
		{
			this.labelSuperstar.SetActive(false);
			this.labelMegastar.SetActive(false);
			this.labelUltrastar.SetActive(false);
		}
		else if (this.stars != 6)
		{
			// Values above 8 leave all three labels as they were.
			if (this.stars != 7)
			{
				if (this.stars == 8)
				{
					this.labelSuperstar.SetActive(false);
					this.labelMegastar.SetActive(false);
					this.labelUltrastar.SetActive(true);
				}
			}
			else
			{
				this.labelSuperstar.SetActive(false);
				this.labelMegastar.SetActive(true);
				this.labelUltrastar.SetActive(false);
			}
		}
		else
		{
			this.labelSuperstar.SetActive(true);
			this.labelMegastar.SetActive(false);
			this.labelUltrastar.SetActive(false);
		}
		// The path is built from the count, so 3 stars loads stars_03, and stars_00 is used when
		// no such sprite exists.
		Sprite sprite = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_0" + this.stars.ToString());
		if (sprite != null)
		{
			this.starsImage.sprite = sprite;
			return;
		}
		this.starsImage.sprite = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_00");
	}

	public void SetCoverDifficulty(int difficulty)
	{
		// Only stores the value; difficultyBar is not touched here.
		this.difficultySong = difficulty;
	}

	[SerializeField]
	private GameObject[] difficultyBar = new GameObject[4];
}
