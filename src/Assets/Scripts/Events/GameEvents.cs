/*
 * Acts as the central gameplay event hub, reached through the static current reference that Awake
 * sets. Song timing, pictograms, lyrics, scoring and effects each have their own events. Each Do
 * method, and Pause and Resume, raises its event only when something is subscribed. GameController
 * raises the beat, choreography, song-start and pictogram events and listens for paused and
 * resumed. The freestyle and shake move controllers listen for onScoreSend.
 */
using UnityEngine;

public class GameEvents : MonoBehaviour
{
    public static GameEvents current;

    // Song
    public event System.Action<int> onBeat;
    public event System.Action onChoreoStart;
    public event System.Action onChoreoEnd;
    public event System.Action onSongStart;
    public event System.Action paused;
    public event System.Action resumed;

    // Pictograms
    public event System.Action<string, bool> onPictogramCreate;
    public event System.Action onPictogramMark;

    // Lyrics
    public event System.Action<int> onShowLine;
    public event System.Action<int> onFillWord;
    public event System.Action<int> onMoveLine;
    public event System.Action onNextLine;

    // Score
    public event System.Action<string, int> onPlayerScore;
    public event System.Action<int> onScorePoints;
    public event System.Action<int, string> onScoreSend;
    public event System.Action<string> onSetLeaderScore;
    public event System.Action<int> onSetScoreTier;
    public event System.Action<float, string> onMotionSend;

    // Effects
    public event System.Action<string> onAvatarAnimation;
    public event System.Action onScreenShake;
    public event System.Action<string> onTransition;

    private void Awake()
    {
        current = this;
    }

    /// <summary>
    /// When GameController calls this, beatInMeasure is its running beat index modulo 4, so
    /// listeners receive 0, 1, 2, 3, 0 and so on.
    /// </summary>
    public void DoBeat(int beatInMeasure)
    {
        if (onBeat != null)
        {
            onBeat(beatInMeasure);
        }
    }

    public void DoChoreoStart()
    {
        if (onChoreoStart != null)
        {
            onChoreoStart();
        }
    }

    public void DoChoreoEnd()
    {
        if (onChoreoEnd != null)
        {
            onChoreoEnd();
        }
    }

    public void DoSongStart()
    {
        if (onSongStart != null)
        {
            onSongStart();
        }
    }

    /// <summary>
    /// Pause and Resume only raise paused and resumed; GameController's handlers stop and restart
    /// its video and music, and nothing here tracks whether the game is already paused.
    /// </summary>
    public void Pause()
    {
        if (paused != null)
        {
            paused();
        }
    }

    public void Resume()
    {
        if (resumed != null)
        {
            resumed();
        }
    }

    /// <summary>
    /// isLeft is false for pictograms from GameController's main list and true for those from its
    /// left list, which double-pictobar songs use.
    /// </summary>
    public void DoPictogramCreate(string pictogramName, bool isLeft)
    {
        if (onPictogramCreate != null)
        {
            onPictogramCreate(pictogramName, isLeft);
        }
    }

    public void DoPictogramMark()
    {
        if (onPictogramMark != null)
        {
            onPictogramMark();
        }
    }

    public void DoShowLine(int lineId)
    {
        if (onShowLine != null)
        {
            onShowLine(lineId);
        }
    }

    public void DoFillWord(int wordId)
    {
        if (onFillWord != null)
        {
            onFillWord(wordId);
        }
    }

    public void DoMoveLine(int lineId)
    {
        if (onMoveLine != null)
        {
            onMoveLine(lineId);
        }
    }

    public void DoNextLine()
    {
        if (onNextLine != null)
        {
            onNextLine();
        }
    }

    /// <summary>
    /// Raises onPlayerScore with the player id and total, not onScorePoints.
    /// </summary>
    public void DoScorePoints(string playerId, int totalScore)
    {
        if (onPlayerScore != null)
        {
            onPlayerScore(playerId, totalScore);
        }
    }

    /// <summary>
    /// scoreType is a numeric code: the move controllers treat 7 as the end of a freestyle, and 8
    /// and 9 as a successful or failed shake.
    /// </summary>
    public void DoScoreSend(int scoreType, string playerId)
    {
        if (onScoreSend != null)
        {
            onScoreSend(scoreType, playerId);
        }
    }

    public void DoSetLeaderScore(string playerId)
    {
        if (onSetLeaderScore != null)
        {
            onSetLeaderScore(playerId);
        }
    }

    public void DoMotionSend(float motion, string playerId)
    {
        if (onMotionSend != null)
        {
            onMotionSend(motion, playerId);
        }
    }

    public void DoAvatarAnimation(string animationName)
    {
        if (onAvatarAnimation != null)
        {
            onAvatarAnimation(animationName);
        }
    }

    public void DoScreenShake()
    {
        if (onScreenShake != null)
        {
            onScreenShake();
        }
    }

    public void DoSomethingOnTransition(string transitionName)
    {
        if (onTransition != null)
        {
            onTransition(transitionName);
        }
    }
}
