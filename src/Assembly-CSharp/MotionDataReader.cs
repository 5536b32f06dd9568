/*
 * Loads one coach's motion JSON for a song from an asset bundle or a zip file into jdMotionData
 * and answers queries about it. SetSongToLoad has to run before the getters, which read beatTimes
 * and movementsData directly. The counting methods scan beatTimes by movementType, and the
 * ByIteration methods copy one entry into Movement or MovementData.
 */
using System;
using UnityEngine;

public class MotionDataReader : MonoBehaviour {
    [Serializable]
    public class BeatTimes {
        public double beatTime;
        public double duration;
        public string movementType;
    }
    [Serializable]
    public class MovementsData {                
        public float motionAverage;
        public double movementTime;
        public double punchTime;
    }
    [Serializable]
    public class MotionData {
        public BeatTimes[] beatTimes;
        public MovementsData[] movementsData;
    }
    public TextAsset currentMotionDataJSON;

    public MotionData jdMotionData = new MotionData();
    private BeatTimes beatTimes;

    public bool loaded = false;

    public void SetSongToLoad(string songName, string coachId) {
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName)) {
            AssetBundle assetBundle;
            StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out assetBundle);

            // Starts as "{}", but the bundle branch replaces it with null when the asset is
            // missing, which skips parsing.
            string loadedData = "{}";

            if (assetBundle == null) {
                string path = StateDataController.songCodeNameToZipPath[songName];

                loadedData = StateDataController.LoadJsonFromZip(path, songName + "_motiondata_" + coachId);
            }
            else {
                // The asset name joins song, suffix and coach, e.g. song "abc" with coach "2"
                // gives "abc_motiondata_2".
                loadedData = assetBundle.LoadAsset<TextAsset>(songName + "_motiondata_" + coachId)?.text;
            }

            if (loadedData != null) {
                // If plain parsing throws, the text is passed through EncryptDecryptJson and
                // parsed again. If that also throws, only a log line is written and the previous
                // jdMotionData stays.
                try {
                    jdMotionData = JsonUtility.FromJson<MotionData>(loadedData);
                } catch {
                    try {
                        string decryptedJson = StateDataController.EncryptDecryptJson(loadedData);
                        jdMotionData = JsonUtility.FromJson<MotionData>(decryptedJson);
                    } catch {
                        Debug.Log("DATA JSON is not correct");
                    }                    
                }
            }
        }
        else {
            return;
        }
    }

    /// <summary>
    /// Counts every entry whose type is not "freestyle", so gold, finish and shake entries are all
    /// included.
    /// </summary>
    public int GetTotalMoves() {
        int i = 0;

        foreach (BeatTimes moves in jdMotionData.beatTimes) {
            if (moves.movementType != "freestyle")
                i++;
        }

        return i;
    }

    public MovementData GetMoveDataByIteration(int i) {
        // An i past the end returns null instead of throwing; a negative i still throws.
        if (i < jdMotionData.movementsData.Length) {
            return new MovementData() {
                motionAverage = jdMotionData.movementsData[i].motionAverage,
                movementTime = jdMotionData.movementsData[i].movementTime,
                punchTime = jdMotionData.movementsData[i].punchTime
            };
        }
        return null;
    }

    /// <summary>
    /// Counts entries typed exactly "gold"; the comparison is case-sensitive.
    /// </summary>
    public int GetTotalGoldMoves() {
        int i = 0;

        foreach (BeatTimes moves in jdMotionData.beatTimes) {
            if (moves.movementType == "gold")
                i++;
        }

        return i;
    }

    public int GetTotalFinishMoves() {
        int i = 0;

        foreach (BeatTimes moves in jdMotionData.beatTimes) {
            if (moves.movementType == "finish")
                i++;
        }

        return i;
    }

    public int GetTotalShakeMoves() {
        int i = 0;

        foreach (BeatTimes moves in jdMotionData.beatTimes) {
            if (moves.movementType == "shake")
                i++;
        }

        return i;
    }

    /// <summary>
    /// No bounds check; an i outside beatTimes throws.
    /// </summary>
    public Movement GetMovementByIteration(int i) {
        BeatTimes data = jdMotionData.beatTimes[i];

        // Return the structured data
        return new Movement() {
            beatTime = data.beatTime,
            duration = data.duration,
            movementType = data.movementType
        };
    }
}
