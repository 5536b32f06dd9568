/*
 * Saves, loads and deletes the player's settings as one JSON file under the persistent data path.
 * Saving snapshots DBManager through a new PlayerData, optionally XORs the text with a repeating
 * key and writes it. Loading reverses those steps. When the file is absent, loading returns a
 * fresh PlayerData, which reads DBManager again.
 */
using System;
using System.IO;
using UnityEngine;

public static class SaveDataJSON
{
    public static bool SavePlayerData()
    {
        string folder = Application.persistentDataPath + SaveDataJSON.directory;
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        string json = JsonUtility.ToJson(new PlayerData(), true);
        if (SaveDataJSON.encryptData)
        {
            json = SaveDataJSON.EncryptDecrypt(json);
            File.WriteAllText(folder + SaveDataJSON.fileName, json);
        }
        else
        {
            File.WriteAllText(folder + SaveDataJSON.fileName, json);
        }
        Debug.Log("Saving Data");
        // Returns true on every path that completes; IO failures throw instead of returning false.
        return true;
    }

    public static PlayerData LoadPlayerData()
    {
        string path = Application.persistentDataPath + SaveDataJSON.directory + SaveDataJSON.fileName;
        PlayerData playerData = new PlayerData();
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            if (SaveDataJSON.encryptData)
            {
                json = SaveDataJSON.EncryptDecrypt(json);
            }
            playerData = JsonUtility.FromJson<PlayerData>(json);
        }
        else
        {
            Debug.Log("Save file does not exist!");
        }
        return playerData;
    }

    public static void DeleteSaveData()
    {
        string path = Application.persistentDataPath + SaveDataJSON.directory + SaveDataJSON.fileName;
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    private static string EncryptDecrypt(string data)
    {
        string result = "";
        for (int i = 0; i < data.Length; i++)
        {
            // XOR with the same key undoes itself, so this one method both scrambles and restores.
            // The key repeats by index: with an 8-character key, position 10 uses key character 10
            // % 8 = 2.
            result += Convert.ToChar(data[i] ^ SaveDataJSON.keyWord[i % SaveDataJSON.keyWord.Length]).ToString();
        }
        return result;
    }

    private static string directory = "/SaveData/";

    private static string fileName = "Data.dat";

    private static readonly string keyWord = "46751946";

    private static bool encryptData = true;
}
