/*
 * Provides shared helpers: an HTTP Basic authorization value built from stored credentials, a
 * reachability check using a HEAD request, removal of the cache folder, and random sampling from a
 * dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public static class GlobalFunctions
{
    private const string filesUsername = "USERNAME_PLACEHOLDER";
    private const string filesPassword = "PASSWORD_PLACEHOLDER";

    public static string authenticate()
    {
        string auth = filesUsername + ":" + filesPassword;
        // Encodes user:password as ISO-8859-1 bytes, then as Base64, and prefixes Basic.
        auth = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(auth));
        return "Basic " + auth;
    }

    public static async Task<bool> CheckInternetConnectionAsync(string url, int timeoutSeconds)
    {
        using UnityWebRequest request = UnityWebRequest.Head(url);
        request.timeout = timeoutSeconds;
        try
        {
            await request.SendWebRequest();
        }
        catch (System.Exception)
        {
            // Any exception counts as unreachable; otherwise only a successful result returns
            // true.
            return false;
        }
        return request.result == UnityWebRequest.Result.Success;
    }

    public static void DeleteCacheFiles()
    {
        if (Directory.Exists(StateDataController.CacheFolder))
        {
            // Removes the cache folder itself along with everything inside it.
            Directory.Delete(StateDataController.CacheFolder, true);
        }
    }

    public static List<KeyValuePair<TKey, TValue>> GetRandomElements<TKey, TValue>(Dictionary<TKey, TValue> source, int count)
    {
        List<KeyValuePair<TKey, TValue>> pool = source.ToList();
        List<KeyValuePair<TKey, TValue>> result = new List<KeyValuePair<TKey, TValue>>();
        // Samples without replacement: each picked pair leaves the pool, so none repeats, and
        // asking for 5 from 3 entries returns all 3 in random order.
        while (result.Count < count && pool.Count > 0)
        {
            int index = Random.Range(0, pool.Count);
            result.Add(pool[index]);
            pool.RemoveAt(index);
        }
        return result;
    }
}
