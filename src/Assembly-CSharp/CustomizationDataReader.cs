/*
 * Parses a JSON text asset into customization records on Awake and copies the first record's lists
 * into the shared collections on StateDataController. Colors and aliases are added one by one,
 * while avatars, feedback styles and menu songs are added as key and name pairs matched by
 * position.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static CustomizationDataReader;

public class CustomizationDataReader : MonoBehaviour
{
    [Serializable]
    public class Data
    {
        public string[] colors;
        public string[] avatars;
        public string[] avatarNames;
        public string[] aliases;
        public string[] feedbackStyles;
        public string[] feedbackStyleNames;
        public string[] menuSongs;
        public string[] menuSongNames;
    }

    [Serializable]
    public class DataList
    {        
        public Data[] data;
    }

    public TextAsset dataListJSON;
    public DataList dataList = new DataList();

    private void Awake()
    {
        dataList = JsonUtility.FromJson<DataList>(dataListJSON.text);

        // Only data[0] is read here; other records are reached only through GetSongData.
        foreach (string c in dataList.data[0].colors)
        {
            StateDataController.colors.Add(c);
        }

        int i = 0;
        foreach (string a in dataList.data[0].avatars)
        {
            // The key at position i is paired with avatarNames[i], so a names array shorter than
            // its keys array throws when indexed. The feedback-style and menu-song loops follow
            // the same rule.
            StateDataController.avatars.Add(a , dataList.data[0].avatarNames[i]);
            i++;
        }

        foreach (string n in dataList.data[0].aliases)
        {
            StateDataController.aliases.Add(n);
        }

        int j = 0;
        foreach (string fs in dataList.data[0].feedbackStyles) {
            StateDataController.feedbackStyles.Add(fs, dataList.data[0].feedbackStyleNames[j]);
            j++;
        }

        int x = 0;
        foreach (string ms in dataList.data[0].menuSongs) {
            StateDataController.menuSongs.Add(ms , dataList.data[0].menuSongNames[x]);
            x++;
        }
    }


    /// <summary>
    /// Returns the record at index id with no bounds check, so an id outside data throws.
    /// </summary>
    public Data GetSongData(int id)
    {
        return dataList.data[id];
    }


}
