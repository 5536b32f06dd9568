/*
 * Drives the big song cover. SetCoverData passes the song to two SongCardInfo panels, one large
 * and one small, and loads the video preview from the song's AssetBundle in a coroutine. When
 * MenuEvents raises onPreviewReady, the video starts at the music preview's current time, its mask
 * fades in and the background scales up. ChangeView slides the two panels between positions, and
 * the fade methods act on whichever panel matches the current view.
 */
using System.Collections;
using Coffee.UISoftMask;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Video;

public class BigCoverController : MonoBehaviour
{
	[SerializeField]
	private VideoPlayer videoPreviewSource;

	[SerializeField]
	private RenderTexture videoTexture;

	[SerializeField]
	private AudioSource musicPreviewSource;

	[SerializeField]
	private SoftMask videoPlayerMask;

	[SerializeField]
	private Transform previewBackground;

	[Header("Song Info")]
	[SerializeField]
	private GameObject bigCoverInfo;

	[SerializeField]
	private GameObject smallCoverInfo;

	private bool verticalView;

	public bool hasVideoPreview;

	/// <summary>
	/// Captured in Start, these are the world positions ChangeView returns each panel to.
	/// </summary>
	private Vector2 originalPosSmallCover;

	private Vector2 originalPosBigCover;

	private void Start()
	{
		MenuEvents.current.onPreviewReady += this.OnVideoPrepared;
		this.bigCoverInfo.SetActive(true);
		this.originalPosSmallCover = this.smallCoverInfo.transform.position;
		this.originalPosBigCover = this.bigCoverInfo.transform.position;
	}

	private void OnDestroy()
	{
		MenuEvents.current.onPreviewReady -= this.OnVideoPrepared;
	}

	private void OnVideoPrepared()
	{
		this.videoPreviewSource.Play();
		// Seeking to the music preview's time keeps video and audio in step.
		this.videoPreviewSource.time = this.musicPreviewSource.time;
		if (this.hasVideoPreview)
		{
			Sequence sequence = DOTween.Sequence();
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

	private void OnDisable()
	{
		this.videoPreviewSource.Stop();
		// Zero scale hides the background until OnVideoPrepared grows it again.
		this.previewBackground.localScale = new Vector2(0f, 0f);
		base.transform.localScale = new Vector2(1f, 1f);
		if (this.hasVideoPreview)
		{
			this.videoPlayerMask.alpha = 0f;
		}
	}

	public void SetCoverData(string songName)
	{
		this.bigCoverInfo.GetComponent<SongCardInfo>().SetCoverData(songName);
		this.smallCoverInfo.GetComponent<SongCardInfo>().SetCoverData(songName);
		base.StartCoroutine(this.CheckResourceVideo(songName, "_videopreview"));
	}

	public void FadeOutCover()
	{
		if (this.verticalView)
		{
			this.smallCoverInfo.GetComponent<SongCardInfo>().FadeOutCover();
			return;
		}
		this.bigCoverInfo.GetComponent<SongCardInfo>().FadeOutCover();
	}

	public void FadeInCover()
	{
		if (this.verticalView)
		{
			this.smallCoverInfo.SetActive(true);
			this.smallCoverInfo.GetComponent<SongCardInfo>().FadeInCover();
			return;
		}
		this.bigCoverInfo.SetActive(true);
		this.bigCoverInfo.GetComponent<SongCardInfo>().FadeInCover();
	}

	/// <summary>
	/// In the vertical view the small panel returns home and the big one slides down by its own
	/// height; in the horizontal view the small one slides left by its width and the big one
	/// returns. Offsets start from the current local position, so two vertical calls in a row move
	/// the big panel down twice its height.
	/// </summary>
	public void ChangeView(bool isVertical)
	{
		this.verticalView = isVertical;
		if (isVertical)
		{
			this.smallCoverInfo.transform.DOMove(this.originalPosSmallCover, 0.4f, false).SetEase(Ease.InOutSine);
			this.bigCoverInfo.transform.DOLocalMoveY(this.bigCoverInfo.transform.localPosition.y - this.bigCoverInfo.GetComponent<RectTransform>().sizeDelta.y, 0.4f, false).SetEase(Ease.InOutSine);
			return;
		}
		this.smallCoverInfo.transform.DOLocalMoveX(this.smallCoverInfo.transform.localPosition.x - this.smallCoverInfo.GetComponent<RectTransform>().sizeDelta.x, 0.4f, false).SetEase(Ease.InOutSine);
		this.bigCoverInfo.transform.DOMove(this.originalPosBigCover, 0.4f, false).SetEase(Ease.InOutSine);
	}

	/// <summary>
	/// Loads the clip asynchronously and calls Prepare only when it is found; when the song has no
	/// bundle nothing changes, so the previous clip and flag remain.
	/// </summary>
	private IEnumerator CheckResourceVideo(string songName, string resource)
	{
		AssetBundle assetBundle;
		if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName) && StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out assetBundle))
		{
			AssetBundleRequest request = assetBundle.LoadAssetAsync<VideoClip>(songName + resource);
			yield return request;
			VideoClip videoClip = request.asset as VideoClip;
			if (videoClip != null)
			{
				this.hasVideoPreview = true;
				this.videoPreviewSource.clip = videoClip;
				this.videoPreviewSource.Prepare();
			}
			else
			{
				this.hasVideoPreview = false;
			}
		}
	}
}
