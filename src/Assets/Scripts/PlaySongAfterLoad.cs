/*
 * Raises GameEvents.DoSongStart whenever StartSong is invoked.
 */
using UnityEngine;

public class PlaySongAfterLoad : MonoBehaviour
{

    public void StartSong()
    {
        GameEvents.current.DoSongStart();
    }
}
