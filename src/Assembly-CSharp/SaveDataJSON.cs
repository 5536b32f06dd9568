using System;
using System.IO;
using UnityEngine;

public static class SaveDataJSON
{
    public static bool SavePlayerData()
    {
        string text = Application.persistentDataPath + SaveDataJSON.directory;
        if (!Directory.Exists(text))
        {
            Directory.CreateDirectory(text);
        }
        string text2 = JsonUtility.ToJson(new PlayerData(), true);
        if (SaveDataJSON.encryptData)
        {
            text2 = SaveDataJSON.EncryptDecrypt(text2);
            File.WriteAllText(text + SaveDataJSON.fileName, text2);
        }
        else
        {
            File.WriteAllText(text + SaveDataJSON.fileName, text2);
        }
        Debug.Log("Saving Data");
        return true;
    }

    public static PlayerData LoadPlayerData()
    {
        string text = Application.persistentDataPath + SaveDataJSON.directory + SaveDataJSON.fileName;
        PlayerData playerData = new PlayerData();
        if (File.Exists(text))
        {
            string text2 = File.ReadAllText(text);
            if (SaveDataJSON.encryptData)
            {
                text2 = SaveDataJSON.EncryptDecrypt(text2);
            }
            playerData = JsonUtility.FromJson<PlayerData>(text2);
        }
        else
        {
            Debug.Log("Save file does not exist!");
        }
        return playerData;
    }

    public static void DeleteSaveData()
    {
        string text = Application.persistentDataPath + SaveDataJSON.directory + SaveDataJSON.fileName;
        if (File.Exists(text))
        {
            File.Delete(text);
        }
    }

    private static string EncryptDecrypt(string data)
    {
        string text = "";
        for (int i = 0; i < data.Length; i++)
        {
            text += Convert.ToChar((int)data[i] ^ (int)SaveDataJSON.keyWord[i % SaveDataJSON.keyWord.Length]).ToString();
        }
        return text;
    }

    private static string directory = "/SaveData/";

    private static string fileName = "Data.dat";

    private static readonly string keyWord = "46751946";

    private static bool encryptData = true;
}
