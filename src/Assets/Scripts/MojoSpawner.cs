using System.Collections.Generic;
using UnityEngine;

public class MojoSpawner : MonoBehaviour
{
    [SerializeField] private GameObject coinPrefab;
    [SerializeField] private Songs songData;
    [SerializeField] private int coinPoints = 100;

    // - One coin waits here for each requested song, in the order of the songs
    private List<GameObject> coins = new List<GameObject>();

    // - A coin for the song just requested, kept until its song is played
    public void SpawnNewCoin()
    {
        GameObject coin = Instantiate(coinPrefab, transform);
        // Disabled so the coin waits here until SendCoinToUser enables it.
        coin.GetComponent<IxsatoToMojoController>().enabled = false;
        // Expects AddSong to have just appended the request, so the requester sits at index
        // maxSongs - 1.
        coin.GetComponent<IxsatoToMojoController>().SetUser(songData.userNames[songData.maxSongs - 1]);
        coin.GetComponent<IxsatoToMojoController>().SetPointsValue(coinPoints);
        coins.Add(coin);
    }

    // - The song was played: its coin flies to the user who requested it
    public void SendCoinToUser()
    {
        // Both this and SkipSong take the oldest coin, matching songs being played in request
        // order. An empty list is a no-op.
        if (coins.Count > 0)
        {
            coins[0].GetComponent<IxsatoToMojoController>().enabled = true;
            coins.RemoveAt(0);
        }
    }

    // - The song was skipped: its coin is lost
    public void SkipSong()
    {
        if (coins.Count > 0)
        {
            Destroy(coins[0]);
            coins.RemoveAt(0);
        }
    }
}
