/*
 * Holds process-wide callback slots for logout messages and joycon connections, a profile-change
 * event, and a helper that creates a DarkRift server object on demand.
 */
using DarkRift.Server.Unity;
using UnityEngine;

public static class GlobalCallbacks
{
    public delegate void OnLogout(MultiplayerGameModels.UserLogout message);
    public delegate void OnJoyconConnected(ushort joyconId);

    /// <summary>
    /// These are plain delegate fields rather than events, so any assignment replaces all existing
    /// handlers.
    /// </summary>
    public static OnLogout Callback_OnLogout;
    public static OnJoyconConnected Callback_OnJoyconConnected;
    public static event System.Action<string> Callback_ChangeProfile;

    public static void SetOnProfileChange(string profileId)
    {
        if (Callback_ChangeProfile != null)
        {
            Callback_ChangeProfile(profileId);
        }
    }

    public static void SetOnStartServer()
    {
        // Returns without creating anything when ServerManager.Instance is already set.
        if (ServerManager.Instance != null)
        {
            return;
        }
        GameObject serverObject = new GameObject("ServerManager");
        serverObject.AddComponent<XmlUnityServer>();
        serverObject.AddComponent<ServerManager>();
    }
}
