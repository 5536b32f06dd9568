using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public static class GameUtilities
{
    private const string songFilesUrl = "https://files.example/files/songs/";

    public static bool CheckForVipStatus()
    {
        return StateDataController.CheckForVipStatus();
    }

    public static string GetSongUrlFile(string songCodeName)
    {
        return songFilesUrl + songCodeName;
    }

    public static async UniTask<Sprite> GetRemoteSprite(string url)
    {
        using UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
        try
        {
            await request.SendWebRequest();
        }
        catch (System.Exception)
        {
        }
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning("Could not load image " + url + ": " + request.error);
            return null;
        }
        Texture2D texture = DownloadHandlerTexture.GetContent(request);
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = System.IO.Path.GetFileNameWithoutExtension(url);
        return sprite;
    }
}
