using System.IO;
using UnityEngine;
using UnityEngine.Video;

public class OnlineVideoGetter : MonoBehaviour
{
    [SerializeField] string assetName = "videopreview";
    [SerializeField] string bundleNam = "testbundle";

    [SerializeField] VideoPlayer player;

    AssetBundle bundle;

   void Start()
    {
        string mapBundlePath = Path.Combine(Application.streamingAssetsPath, bundleNam);

        bundle = AssetBundle.LoadFromFile(mapBundlePath);

        // LoadFromFile returns null when the file is missing or can't be read as a bundle, and the
        // player then keeps its current clip.
        if (bundle == null)
        {
            Debug.LogError("Failed to load bundle");
            return;
        }

        VideoClip asset = bundle.LoadAsset<VideoClip>(assetName);
        player.clip = asset;
    }

    // The clip streams from the bundle while it plays, so the bundle stays open until this player goes.
    void OnDestroy()
    {
        if (bundle != null)
            bundle.Unload(unloadAllLoadedObjects: false);
    }
}
