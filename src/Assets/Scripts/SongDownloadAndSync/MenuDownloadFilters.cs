/*
 * When Apply is pressed, collects the ids of the ticked filter toggles and hands them to the song
 * downloader as special filters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuDownloadFilters : MonoBehaviour
{
	[SerializeField] private MenuSongDownloaderController songDownloader;
	[SerializeField] private Toggle[] toggleFilters;
	[SerializeField] private string[] filterIds;
	[SerializeField] private Button buttonApply;

	private void Start()
	{
		buttonApply.onClick.AddListener(ApplyFilters);
	}

	private void ApplyFilters()
	{
		List<string> specialFilters = new List<string>();

		// Toggles and ids pair by index, so filterIds needs at least as many entries; the first
		// list passed on is always empty.
		for (int i = 0; i < toggleFilters.Length; i++)
		{
			if (toggleFilters[i].isOn)
				specialFilters.Add(filterIds[i]);
		}

		gameObject.SetActive(false);
		songDownloader.ApplyFilters(new List<string>(), specialFilters);
	}
}
