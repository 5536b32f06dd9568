/*
 * Draws one movement clip on the timeline and lets the user drag it sideways, snapping its start
 * to whole beats. A drag position becomes a beat index using the JDMakerMovements.current offsets
 * and the clip's beatWidth, is checked for overlap against the clips listed in the parent's
 * MovementClipsData, and is then tweened into place and written back to ClipData.startTime. Both
 * resize handles get the same ClipData, RectTransform and time label at Start, so edge drags
 * update the same state. A button click asks to show the movement for the clip's span, a right
 * click raises the options-menu event, and ChangeClipType recolors the clip by move type.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class MovementClipHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IPointerClickHandler
{
    private RectTransform rect;
    /// <summary>
    /// Unsnapped position built up from drag deltas, kept apart from the tweened anchoredPosition
    /// so small moves add up instead of being lost to snapping.
    /// </summary>
    private Vector2 startPos;
    [SerializeField] private MovementClipResizeHandler resizeHandlerLeft;
    [SerializeField] private MovementClipResizeHandler resizeHandlerRight;
    [SerializeField] private TextMeshProUGUI textTime;
    [SerializeField] private TextMeshProUGUI textMotion;
    [SerializeField] private TextMeshProUGUI textPunch;

    /// <summary>
    /// Last clamped beat index computed during a drag; it is updated even when the overlap check
    /// then refuses the move.
    /// </summary>
    public int startBeat;
    public ClipData data;

    [Header("Colors Data")]
    private ColorClip colorsNormal;
    private ColorClip colorsGold;
    private ColorClip colorsFinish;
    private ColorClip colorsShake;
    private ColorClip colorsFreestyle;
    [SerializeField] private Image outline;

    /// <summary>
    /// Pair of colors for one move type: the clip body and its handles and outline.
    /// </summary>
    private class ColorClip {
        public Color background;
        public Color handles;

        public ColorClip(string hexBackground, string hexHandles) {
            ColorUtility.TryParseHtmlString(hexBackground, out background);
            ColorUtility.TryParseHtmlString(hexHandles, out handles);
        }
    }

    /// <summary>
    /// The color sets are built before ChangeClipType runs at the end, which needs them, and the
    /// handles are initialised before any drag can reach them.
    /// </summary>
    void Start()
    {
        colorsNormal = new ColorClip("#1B3B7B", "#135BEC");
        colorsGold = new ColorClip("#B39700", "#FFD700");
        colorsFinish = new ColorClip("#5800b3", "#7e00ff");
        colorsShake = new ColorClip("#b30087", "#ff00a8");
        colorsFreestyle = new ColorClip("#006D27", "#009334");

        data = GetComponent<ClipData>();
        rect = GetComponent<RectTransform>();

        GetComponent<MultiTargetButton>().onClick.AddListener(ShowMovement);

        resizeHandlerLeft.Init(data, rect, false, textTime);
        resizeHandlerRight.Init(data, rect, true, textTime);

        SetTimeText();
        SetMotionText();
        ChangeClipType(data.moveType);
    }

    private void ShowMovement() {
        MenuEvents.current.DoShowMovement(data.startTime, data.duration);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Moving the clip to last sibling draws it above the other clips while it is dragged.
        transform.SetAsLastSibling();
        startPos = rect.anchoredPosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        startPos += new Vector2(eventData.delta.x, 0);

        // Adjust the snapping and positioning logic
        int newStartBeat = Mathf.RoundToInt((startPos.x - JDMakerMovements.current.startOffsetWidth) / data.beatWidth);
        // Example: startPos.x 130, startOffsetWidth 10 and beatWidth 40 give round(120 / 40) =
        // beat 3; with 16 total beats and a 4-beat clip the start is clamped to 0..12, so the clip
        // never runs past the last beat.
        newStartBeat = startBeat = Mathf.Clamp(newStartBeat, 0, JDMakerMovements.current.totalBeats - data.beats);

        // The move is applied only if the clip's full span at the new start overlaps no other
        // clip; otherwise the clip stays where it was.
        if (CanMove(startBeat * data.beatDuration + JDMakerMovements.current.startTimeOffset)) {
            Vector2 dragEndPosition = new Vector2(newStartBeat * data.beatWidth + JDMakerMovements.current.startOffsetWidth, rect.anchoredPosition.y);

            // Tween the RectTransform to the new snapped position
            rect.DOAnchorPos(dragEndPosition, 0.2f).SetEase(Ease.OutQuad);

            data.startTime = newStartBeat * data.beatDuration + JDMakerMovements.current.startTimeOffset;
            SetTimeText();
        }
    }

    /// <summary>
    /// Treats spans as start plus duration and rejects the move if it overlaps another clip by more
    /// than epsilon. Example: this clip [2, 4) against another starting at 4: 4 &lt; 4 - 0.001
    /// fails, so clips that only touch are allowed.
    /// </summary>
    private bool CanMove(float newStart) {
        float epsilon = 0.001f;
        float end = newStart + data.duration;

        foreach(ClipData other in transform.parent.GetComponent<MovementClipsData>().allClips) {
            float otherEnd = other.startTime + other.duration;

            // The other != data check skips the clip's own entry in the shared list.
            if (other != data && newStart < otherEnd - epsilon && other.startTime < end - epsilon) {
                return false;
            }
        }

        return true;
    }

    private void SetTimeText() {
        textTime.text = $"<b>{FormatTimeInput(data.startTime)}</b>\n{data.duration.ToString("F2")} s";
    }

    public void SetMotionText() {
        // Zero values are shown in white as 0 and N/R, and any other value in yellow to three
        // decimals.
        textMotion.text = data.motionAverage == 0f ? "<color=white>0</color>" : "<color=yellow>" + data.motionAverage.ToString("F3") + "</color>";
        textPunch.text = data.punchTime == 0f ? "<color=white>N/R</color>" : "<color=yellow>" + data.punchTime.ToString("F3") + "</color>";
    }

    public void ChangeClipType(string type) {
        data.moveType = type;

        // An unknown type keeps the normal colors, but the string is still stored in
        // data.moveType.
        ColorClip currentColors = colorsNormal;

        switch(type) {
            case "normal": currentColors = colorsNormal; break;
            case "gold": currentColors = colorsGold; break;
            case "finish": currentColors = colorsFinish; break;
            case "shake": currentColors = colorsShake; break;
            case "freestyle": currentColors = colorsFreestyle; break;
        }

        GetComponent<Image>().color = currentColors.background;
        outline.color = currentColors.handles;
        resizeHandlerLeft.gameObject.GetComponent<Image>().color = currentColors.handles;
        resizeHandlerRight.gameObject.GetComponent<Image>().color = currentColors.handles;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Right-Click for Menu
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // Right clicks pass this clip's transform and handler to the listener; other buttons
            // fall through to the button's click.
            CreationEvents.current.DoMovementClipClick(transform, this);
        }
    }

    private string FormatTimeInput(float totalSeconds)
	{
		// Convert seconds to MM:SS.mmm format
		int minutes = Mathf.FloorToInt(totalSeconds / 60);
		// Example: 75.25 s gives 1 minute, 15 seconds and 250 ms, shown as 01:15.250.
		int seconds = Mathf.FloorToInt(totalSeconds % 60);
		int milliseconds = Mathf.FloorToInt((totalSeconds * 1000) % 1000);

		return $"{minutes:D2}:{seconds:D2}.{milliseconds:D3}";
	}
}
