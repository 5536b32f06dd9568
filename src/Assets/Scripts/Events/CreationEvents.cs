/*
 * Serves as a scene-wide event hub for the creation tools. Publishers call the public methods, and
 * each method raises its matching event only when that event has subscribers. Listeners reach the
 * hub through the static current reference. Player playback, timing knobs, pictogram selection and
 * movement clips each get their own events.
 */
using UnityEngine;

public class CreationEvents : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to whichever instance woke last and null before that, so a subscriber that
    /// touches it earlier gets a NullReferenceException.
    /// </summary>
    public static CreationEvents current;

    // Player
    public event System.Action OnPlayerReset;
    public event System.Action OnPlayerPause;
    public event System.Action OnPlayerPlay;
    public event System.Action<bool> OnPlayerToggle;
    public event System.Action<double> OnPlayerSetTime;
    public event System.Action<float> OnPlayerTimeUpdate;
    public event System.Action<bool> OnMenuMusicToggle;

    // Timing
    public event System.Action<Transform, GoldMoveKnob> OnKnobClick;
    public event System.Action<Transform, PictoKnob> OnPictoKnobClick;
    public event System.Action<string, float> OnAddKnobAtTime;
    public event System.Action<string> onSelectedPictogram;
    public event System.Action<string> onPictogramCreate;

    // Movements
    public event System.Action<int> OnAddMovementClip;
    public event System.Action<Transform, MovementClipHandler> OnMovementClipClick;

    private void Awake()
    {
        current = this;
    }

    /// <summary>
    /// The null check turns a call with no subscribers into a no-op instead of a throw, and every
    /// raiser below follows the same pattern.
    /// </summary>
    public void ResetPlayer()
    {
        if (OnPlayerReset != null)
        {
            OnPlayerReset();
        }
    }

    public void PausePlayer()
    {
        if (OnPlayerPause != null)
        {
            OnPlayerPause();
        }
    }

    public void PlayPlayer()
    {
        if (OnPlayerPlay != null)
        {
            OnPlayerPlay();
        }
    }

    /// <summary>
    /// Passes the requested play state straight to listeners, without flipping any stored flag.
    /// </summary>
    public void TogglePlayer(bool play)
    {
        if (OnPlayerToggle != null)
        {
            OnPlayerToggle(play);
        }
    }

    public void PlayerSetTime(double time)
    {
        if (OnPlayerSetTime != null)
        {
            OnPlayerSetTime(time);
        }
    }

    public void ToggleMenuMusic(bool on)
    {
        if (OnMenuMusicToggle != null)
        {
            OnMenuMusicToggle(on);
        }
    }

    /// <summary>
    /// Forwards the clicked knob's transform together with its GoldMoveKnob data in one call.
    /// </summary>
    public void DoKnobClick(Transform knob, GoldMoveKnob data)
    {
        if (OnKnobClick != null)
        {
            OnKnobClick(knob, data);
        }
    }

    public void DoPictoKnobClick(Transform knob, PictoKnob data)
    {
        if (OnPictoKnobClick != null)
        {
            OnPictoKnobClick(knob, data);
        }
    }

    public void DoSelectPictogram(string pictogramName)
    {
        if (onSelectedPictogram != null)
        {
            onSelectedPictogram(pictogramName);
        }
    }

    public void DoAddMovementClip(int beatId)
    {
        if (OnAddMovementClip != null)
        {
            OnAddMovementClip(beatId);
        }
    }

    public void DoMovementClipClick(Transform clip, MovementClipHandler handler)
    {
        if (OnMovementClipClick != null)
        {
            OnMovementClipClick(clip, handler);
        }
    }
}
