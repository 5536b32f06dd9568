/*
 * Lets the user drag one edge of a movement clip to change its length in whole beats. Init has to
 * run first, and MovementClipHandler calls it at Start with the shared ClipData, the clip's
 * RectTransform, the side and the time label, copying beatWidth into pixelsPerBeat. The right
 * handle changes only the duration, and the left handle moves the start while changing the
 * duration so the end stays put. Each candidate size is checked against the other clips in the
 * MovementClipsData two levels up before the rect is tweened and beats and duration are written
 * back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class MovementClipResizeHandler : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    public RectTransform clipRect;
    public bool isRightHandle;
    private float pixelsPerBeat;

    /// <summary>
    /// Clip size and position captured at drag start and then added to with each drag delta, so
    /// snapping is worked out from the running unsnapped value.
    /// </summary>
    private Vector2 startSize;
    private Vector2 startPos;
    public int startBeat;

    public int newStartBeat;
    public int durationBeats;

    private ClipData data;
    private TextMeshProUGUI textTime;

    public void Init(ClipData clipData, RectTransform clipRect, bool isRightHandle, TextMeshProUGUI textTime) {
        data = clipData;
        pixelsPerBeat = clipData.beatWidth;
        this.clipRect = clipRect;
        this.isRightHandle = isRightHandle;
        this.textTime = textTime;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        startSize = clipRect.sizeDelta;
        startPos = clipRect.anchoredPosition;
        // Beat index of the clip's start when the drag began; the left handle measures how far the
        // start moved from here.
        startBeat = Mathf.RoundToInt((startPos.x - JDMakerMovements.current.startOffsetWidth) / pixelsPerBeat);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (isRightHandle) // Right Handle
        {
            startSize += new Vector2(eventData.delta.x, 0);

            // Adjust the max limit to not go out of the totalWidth and final Beat
            durationBeats = Mathf.Clamp(Mathf.RoundToInt(startSize.x / pixelsPerBeat), 1, JDMakerMovements.current.totalBeats - Mathf.RoundToInt((startPos.x - JDMakerMovements.current.startOffsetWidth) / pixelsPerBeat));

            // The current startTime with the new length must not overlap another clip; otherwise
            // nothing changes.
            if (CanResize(durationBeats * data.beatDuration)) {
                Vector2 dragResizePosition = new Vector2(durationBeats * pixelsPerBeat, startSize.y);

                // Tween the RectTransform to the new snapped position
                clipRect.DOSizeDelta(dragResizePosition, 0.2f).SetEase(Ease.OutQuad);

                data.beats = durationBeats;
                data.duration = durationBeats * data.beatDuration;
                SetTimeText();
            }

        } else { // Left Handle
            // The left handle shifts the position while the size is rebuilt from the width at drag
            // start.
            startPos += new Vector2(eventData.delta.x, 0);

            // Calculate the new size and enforce minimum width
            int size = Mathf.Max(1, Mathf.RoundToInt(startSize.x / pixelsPerBeat));

            durationBeats = size;

            int newStartBeat = this.newStartBeat = Mathf.RoundToInt((startPos.x - JDMakerMovements.current.startOffsetWidth) / pixelsPerBeat);

            // Calculate the difference of beats from start
            int beatDifference = startBeat - newStartBeat; 
            // Example: a 4-beat clip starting at beat 5 dragged to beat 3 gets 4 + 2 = 6 beats and
            // keeps its end; dragged to beat 9 it gets 0 beats and the move is ignored.
            durationBeats += beatDifference;

            if (durationBeats >= 1f) {

                // A start before the first beat is refused.
                if (Mathf.RoundToInt((startPos.x - JDMakerMovements.current.startOffsetWidth) / pixelsPerBeat) < 0) {
                    return;
                }

                // The new start and the new length are checked together, since both change at
                // once.
                if (CanMoveAndResize(newStartBeat * data.beatDuration + JDMakerMovements.current.startTimeOffset, durationBeats * data.beatDuration)) {
                    // Calculate the new position (aligning to beats)
                    Vector2 dragEndPosition = new Vector2(newStartBeat * pixelsPerBeat + JDMakerMovements.current.startOffsetWidth, startPos.y);

                    // Tween the RectTransform to the new snapped position
                    clipRect.DOAnchorPos(dragEndPosition, 0.2f).SetEase(Ease.OutQuad);

                    data.startTime = newStartBeat * data.beatDuration + JDMakerMovements.current.startTimeOffset;

                    // Sets the new Size
                    dragEndPosition = new Vector2(durationBeats * pixelsPerBeat, startSize.y);

                    // Tween the RectTransform to the new size
                    clipRect.DOSizeDelta(dragEndPosition, 0.2f).SetEase(Ease.OutQuad);

                    // beats and duration stay consistent: duration is always beats times
                    // beatDuration.
                    data.beats = durationBeats;
                    data.duration = durationBeats * data.beatDuration;
                    SetTimeText();
                }
            }
        }
    }

    /// <summary>
    /// Same overlap test as the clip's own move check: spans overlapping by more than epsilon are
    /// refused, so clips that touch end to start are allowed.
    /// </summary>
    private bool CanMoveAndResize(float newStart, float newDuration) {
        float epsilon = 0.001f;
        float end = newStart + newDuration;

        // The handle sits under the clip, and the clip under the container that holds
        // MovementClipsData.
        foreach(ClipData other in transform.parent.parent.GetComponent<MovementClipsData>().allClips) {
            float otherEnd = other.startTime + other.duration;

            if (other != data && newStart < otherEnd - epsilon && other.startTime < end - epsilon) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks only a new length, because the right handle keeps data.startTime as it is.
    /// </summary>
    private bool CanResize(float newDuration) {
        float epsilon = 0.001f;
        float end = data.startTime + newDuration;

        foreach(ClipData other in transform.parent.parent.GetComponent<MovementClipsData>().allClips) {
            float otherEnd = other.startTime + other.duration;

            if (other != data && data.startTime < otherEnd - epsilon && other.startTime < end - epsilon) {
                return false;
            }
        }

        return true;
    }

    private void SetTimeText() {
        textTime.text = $"<b>{FormatTimeInput(data.startTime)}</b>\n{data.duration.ToString("F2")} s";
    }

    private string FormatTimeInput(float totalSeconds)
	{
		// Convert seconds to MM:SS.mmm format
		int minutes = Mathf.FloorToInt(totalSeconds / 60);
		int seconds = Mathf.FloorToInt(totalSeconds % 60);
		// Example: 62.5 s gives 01:02.500.
		int milliseconds = Mathf.FloorToInt((totalSeconds * 1000) % 1000);

		return $"{minutes:D2}:{seconds:D2}.{milliseconds:D3}";
	}
}
