/*
 * Turns the playback time of its own AudioSource into beat events, sending MenuEvents and onBeat
 * listeners an index that cycles from 0 to 3.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BeatSenderComponent : MonoBehaviour
{
	private void Start()
	{
		this.menuMusic = base.gameObject.GetComponent<AudioSource>();
		// At 120 bpm the period is 60 / 120 = 0.5 s, while a bpm of 0 gives an infinite period, so
		// no beat ever fires.
		this.period = 60f / this.bpm;
	}

	public void SetBpm(int value)
	{
		this.bpm = value;
		this.period = 60f / this.bpm;
	}

	private void Update()
	{
		if (this.menuMusic.clip != null)
		{
			this.elapsedSongTime = this.menuMusic.time;
			// A time below one period means the song has just started or looped, so the beat
			// schedule starts over.
			if (this.elapsedSongTime < this.period)
			{
				this.nextTimeAction = this.period;
			}
			if (this.elapsedSongTime > this.nextTimeAction)
			{
				this.nextTimeAction += this.period;
				MenuEvents.current.DoMenuBeat(this.iBeat);
				MenuEvents.current.DoBeat(this.iBeat);
				BeatSenderComponent.onBeat?.Invoke(this.iBeat);
				this.iBeat++;
				if (this.iBeat >= 4)
				{
					this.iBeat = 0;
				}
			}
		}
	}

	[SerializeField]
	private int bpm = 120;

	[SerializeField]
	private float period;

	[SerializeField]
	private float elapsedSongTime;

	[SerializeField]
	private float nextTimeAction;

	private AudioSource menuMusic;

	[SerializeField]
	private int iBeat;

	public static event Action<int> onBeat;
}
