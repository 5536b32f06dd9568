/*
 * Builds song file addresses from a fixed base plus a code name and passes them through a prefix
 * map read from the environment. It also forwards the VIP check to StateDataController and
 * downloads an image into a centred sprite.
 */
using System.Linq;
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
        return MapUrl(songFilesUrl + songCodeName);
    }

    // The GAME_URL_MAP setting (`prefix=replacement;...`, longest prefix first), for addresses fetched by .NET's own WebClient
    private static string MapUrl(string url)
    {
        // An unset variable splits into one empty entry that the filter drops, so the URL comes
        // back unchanged.
        string[] pairs = (System.Environment.GetEnvironmentVariable("GAME_URL_MAP") ?? "").Split(';');
        // Entries need at least one character before the =. Ordering by the position of = tries
        // longer prefixes first, so with a=x;abc=y the URL abcdef becomes ydef.
        foreach (string pair in pairs.Where(p => p.IndexOf('=') > 0).OrderByDescending(p => p.Trim().IndexOf('=')))
        {
            string prefix = pair.Substring(0, pair.IndexOf('=')).Trim();
            // Matching ignores case, and the replacement is trimmed before the rest of the URL is
            // appended.
            if (url.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
            {
                return pair.Substring(pair.IndexOf('=') + 1).Trim() + url.Substring(prefix.Length);
            }
        }
        return url;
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
        // Any exception from the send is ignored, and this result check decides instead, logging a
        // warning and returning null when the download did not succeed.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning("Could not load image " + url + ": " + request.error);
            return null;
        }
        Texture2D texture = DownloadHandlerTexture.GetContent(request);
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        // Names the sprite after the URL's last segment without its extension.
        sprite.name = System.IO.Path.GetFileNameWithoutExtension(url);
        return sprite;
    }
}
