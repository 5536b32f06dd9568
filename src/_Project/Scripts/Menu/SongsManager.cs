/*
 * Looks up the BundleSongsReader and MotionDataReader components on its own GameObject during
 * Awake and keeps them, so they are set before any Start runs; GetComponent gives null for a
 * missing component.
 */
using MongoDB.Bson;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class SongsManager : MonoBehaviour
{
    private BundleSongsReader songListReader;
    private MotionDataReader motionDataReader;

    [SerializeField] private GameObject songCoverPrefab;
    [SerializeField] private GameObject songsHolder;

    [SerializeField] private GameObject songListObject;

    private void Awake()
    {
        songListReader = GetComponent<BundleSongsReader>();
        motionDataReader = GetComponent<MotionDataReader>();
    }

    private void Start()
    {
    }
}
