using System.IO;
using UnityEngine;
using UnityEngine.Video;

public class OnlineVideoGetter : MonoBehaviour
{
    [SerializeField] string assetName = "videopreview";
    [SerializeField] string bundleNam = "testbundle";

    [SerializeField] VideoPlayer player;

   void Start()
    {
        string mapBundlePath = Path.Combine(Application.streamingAssetsPath, bundleNam);

        AssetBundle bundle = AssetBundle.LoadFromFile(mapBundlePath);

        if (bundle == null)
        {
            Debug.LogError("Failed to load bundle");
            return;
        }

        VideoClip asset = bundle.LoadAsset<VideoClip>(assetName);
        player.clip = asset;

        bundle.Unload(unloadAllLoadedObjects: false);
    }
}
