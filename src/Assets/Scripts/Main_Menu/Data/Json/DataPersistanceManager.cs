/*
 * Keeps each player profile as a JSON file in a Profiles folder under persistent data and loads
 * them all into one dictionary keyed by file name. The selected profile is remembered across
 * sessions through PlayerPrefs. After each change, UpdateState mirrors the profiles and the
 * selection into StateDataController and notifies the menu. NewGame, LoadGame, SaveGame and
 * profile switching push data to, or pull it from, the active IDataPersistance components in the
 * scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class DataPersistanceManager : MonoBehaviour
{
    public static DataPersistanceManager instance { get; private set; }

    private const string selectedProfileKey = "selectedProfileId";

    /// <summary>
    /// Maps profile id to data, where the id is the file name without .json, so profile2.json loads
    /// as profile2.
    /// </summary>
    private Dictionary<string, GameData> profiles = new Dictionary<string, GameData>();
    private string selectedProfileId;
    private GameData gameData;

    private string ProfilesFolder => Path.Combine(Application.persistentDataPath, "Profiles");

    private void Awake()
    {
        // A second manager destroys its own GameObject and returns before touching any state, so
        // the first one keeps the profiles.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        ReadProfiles();
        selectedProfileId = PlayerPrefs.GetString(selectedProfileKey, "");
        // A stored id with no loaded file falls back to the first profile, or to null when there
        // are none, which leaves gameData null.
        if (!profiles.ContainsKey(selectedProfileId))
        {
            selectedProfileId = profiles.Keys.FirstOrDefault();
        }
        gameData = selectedProfileId != null ? profiles[selectedProfileId] : null;
        UpdateState();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void ReadProfiles()
    {
        profiles.Clear();
        if (!Directory.Exists(ProfilesFolder))
        {
            return;
        }
        // Files are read in sorted path order; one that fails to parse is logged and skipped, and
        // one that parses to null is dropped silently.
        foreach (string file in Directory.GetFiles(ProfilesFolder, "*.json").OrderBy(f => f))
        {
            try
            {
                GameData data = JsonConvert.DeserializeObject<GameData>(File.ReadAllText(file));
                if (data != null)
                {
                    profiles[Path.GetFileNameWithoutExtension(file)] = data;
                }
            }
            catch (JsonException e)
            {
                Debug.LogError("Error reading profile " + file + ": " + e.Message);
            }
        }
    }

    private void WriteProfile(string profileId, GameData data)
    {
        Directory.CreateDirectory(ProfilesFolder);
        File.WriteAllText(Path.Combine(ProfilesFolder, profileId + ".json"), JsonConvert.SerializeObject(data, Formatting.Indented));
    }

    /// <summary>
    /// Gives StateDataController this same dictionary instance, so later edits show there, but
    /// profilesCount is a snapshot that only another call refreshes.
    /// </summary>
    private void UpdateState()
    {
        StateDataController.profilesGameData = profiles;
        StateDataController.profilesCount = profiles.Count;
        StateDataController.selectedProfileId = selectedProfileId;
        StateDataController.currentGameData = gameData;
        StateDataController.justDanceStars = gameData != null ? gameData.justdance_songStars : new Dictionary<string, int>();
        if (MenuEvents.current != null)
        {
            MenuEvents.current.DoInGameLoaded();
        }
    }

    /// <summary>
    /// FindObjectsOfType skips inactive objects, so disabled components are neither loaded nor
    /// saved; the query is lazy and scans when enumerated.
    /// </summary>
    private IEnumerable<IDataPersistance> FindAllDataPersistanceObjects()
    {
        return FindObjectsOfType<MonoBehaviour>().OfType<IDataPersistance>();
    }

    public void NewGame()
    {
        // Starts at count plus one and climbs past taken names: with profile1 and profile3 present
        // it tries profile3, then settles on profile4. The new profile exists only in memory until
        // SaveGame writes it.
        int number = profiles.Count + 1;
        while (profiles.ContainsKey("profile" + number))
        {
            number++;
        }
        selectedProfileId = "profile" + number;
        gameData = new GameData();
        profiles[selectedProfileId] = gameData;
        PlayerPrefs.SetString(selectedProfileKey, selectedProfileId);
        UpdateState();
        foreach (IDataPersistance dataPersistanceObject in FindAllDataPersistanceObjects())
        {
            dataPersistanceObject.LoadData(gameData);
        }
    }

    public void LoadGame()
    {
        // Rereads disk first, which drops unsaved in-memory profiles, so LoadGame right after
        // NewGame without a save reports no data; the null check avoids TryGetValue throwing on a
        // null key.
        ReadProfiles();
        if (selectedProfileId == null || !profiles.TryGetValue(selectedProfileId, out gameData))
        {
            Debug.Log("No data was found. A New Game needs to be started before data can be loaded.");
            gameData = null;
            UpdateState();
            return;
        }
        UpdateState();
        foreach (IDataPersistance dataPersistanceObject in FindAllDataPersistanceObjects())
        {
            dataPersistanceObject.LoadData(gameData);
        }
    }

    public void SaveGame()
    {
        if (gameData == null)
        {
            Debug.LogWarning("No data was found. A New Game needs to be started before data can be saved.");
            return;
        }
        // Components may replace gameData through the ref parameter, so the entry is reassigned
        // before the file is written and UpdateState republishes it.
        foreach (IDataPersistance dataPersistanceObject in FindAllDataPersistanceObjects())
        {
            dataPersistanceObject.SaveData(ref gameData);
        }
        profiles[selectedProfileId] = gameData;
        WriteProfile(selectedProfileId, gameData);
        UpdateState();
    }

    public void ChangeSelectedProfileId(string newProfileId)
    {
        selectedProfileId = newProfileId;
        // A null id is stored and looked up as an empty string because the dictionary rejects null
        // keys; an id with no profile leaves gameData null and notifies no components.
        PlayerPrefs.SetString(selectedProfileKey, newProfileId ?? "");
        profiles.TryGetValue(newProfileId ?? "", out gameData);
        UpdateState();
        if (gameData != null)
        {
            foreach (IDataPersistance dataPersistanceObject in FindAllDataPersistanceObjects())
            {
                dataPersistanceObject.LoadData(gameData);
            }
        }
    }

    public void DeleteProfileData(string profileId)
    {
        string path = Path.Combine(ProfilesFolder, profileId + ".json");
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        profiles.Remove(profileId);
        // Deleting the selected profile moves the selection to the first remaining profile, or to
        // null.
        if (selectedProfileId == profileId)
        {
            selectedProfileId = profiles.Keys.FirstOrDefault();
            gameData = selectedProfileId != null ? profiles[selectedProfileId] : null;
            PlayerPrefs.SetString(selectedProfileKey, selectedProfileId ?? "");
        }
        UpdateState();
    }

    public string GetSelectedProfileId()
    {
        return selectedProfileId;
    }

    public bool HasGameData()
    {
        return gameData != null;
    }

    public GameData GetCurrentGameData()
    {
        return gameData;
    }

    public GameData GetProfileGameData(string profileId)
    {
        GameData data;
        return profiles.TryGetValue(profileId, out data) ? data : null;
    }

    /// <summary>
    /// Returns the live dictionary, so a caller's edits change the manager's state directly.
    /// </summary>
    public Dictionary<string, GameData> GetAllProfilesGameData()
    {
        return profiles;
    }
}
