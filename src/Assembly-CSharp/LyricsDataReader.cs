/*
 * Loads a song's lyrics JSON from an asset bundle or a zip file, builds line and word UI objects
 * from it, and drives their timing each frame. SetSongToLoad has to run first: it parses the
 * entries, resets the counters and calls CreateLyrics, which groups consecutive entries into lines
 * using their line-ending flag. Update compares StateDataController.elapsedSongTime with each
 * entry's time and raises one fill event per word. MoveLine advances the line counter and raises
 * move and show events. It runs two seconds after the first line is shown, and again on each
 * onNextLine event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

public class LyricsDataReader : MonoBehaviour
{
    
    [Serializable]
    public class Lyrics
    {        
        /// <summary>
        /// Both values are in milliseconds; every reader divides them by 1000 to get seconds.
        /// </summary>
        public int time;
        public int duration;
        public string text;
        /// <summary>
        /// A value of 1 marks the last word of a line, so the next entry opens a new line object.
        /// </summary>
        public int isLineEnding;
    }


    [Serializable]
    public class LyricsData
    {
        public Lyrics[] lyrics;
    }

    public LyricsData jdLyricsData = new LyricsData();
    /// <summary>
    /// Line objects built by CreateLyrics; they are destroyed and the list is cleared on each
    /// reload, and RefreshLines rebuilds their layout.
    /// </summary>
    private List<GameObject> lineLyricsList = new List<GameObject>();

    private Lyrics currentLyrics;
    public string currentLyricsDataJSON;

    private Color colorLyrics;

    private string songName;

    public bool hasLyrics = false;

    private int showNewLine = 1;
    [SerializeField]
    private GameObject wordLyricsPrefab;
    [SerializeField]
    private GameObject lineLyricsPrefab;

    [SerializeField]
    private GameObject shadowObject;

    [SerializeField]
    private Transform spawnPoint; // Where the lyrics spawn off-screen

    [SerializeField]
    private Transform movePoint; // Target position for lyrics movement

    [SerializeField]
    private Transform spawnPointSingAlong; // Where the lyrics spawn off-screen

    [SerializeField]
    private Transform movePointSingAlong; // Target position for lyrics movement

    [SerializeField]
    private Image shineLine;

    private int lyricsIterator = 0;
    /// <summary>
    /// Index of the line that the next MoveLine moves; the line after it is the one shown.
    /// </summary>
    private int currentLineId = 0;
    /// <summary>
    /// Index of the next entry to fill; Update advances it by at most one per frame.
    /// </summary>
    private int currentWordId = 0;

    private bool isFirstLine = true;

    private void OnEnable() {
        // Paired with the unsubscribe in OnDisable; each enable also queues a layout rebuild one
        // frame later.
        GameEvents.current.onNextLine += MoveLine;

        RefreshLines();
    }

    private void OnDisable() {
        GameEvents.current.onNextLine -= MoveLine;
    }

    public void SetSongToLoad(string songName)
    {
        this.songName = songName;

        // Only songs with an entry in songCodeNameToAssetBundle are loaded; others set an error
        // message and keep the previous lyrics state.
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName))
        {
            AssetBundle assetBundle;
            StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out assetBundle);

            string loadedData = "";

            // A null bundle entry means the song is read from its zip path, using the entry name
            // "<song>_lyrics".
            if (assetBundle == null) {
                string path = StateDataController.songCodeNameToZipPath[songName];

                loadedData = StateDataController.LoadJsonFromZip(path, songName + "_lyrics");
            }
            else {
                TextAsset loadedDataFiles = assetBundle.LoadAsset<TextAsset>(songName + "_lyrics");

                // A missing asset leaves loadedData empty, which sets hasLyrics to false below.
                if(loadedDataFiles != null) {
                    loadedData = loadedDataFiles.text;
                }
            }

            if (!string.IsNullOrEmpty(loadedData))
            {
                // We've got lyrics
                hasLyrics = true;
                currentLyricsDataJSON = loadedData;
                // The parsed data must hold at least one entry, because lyrics[0] is read next.
                jdLyricsData = JsonUtility.FromJson<LyricsData>(currentLyricsDataJSON);

                // Parsed and ready to start
                currentLyrics = jdLyricsData.lyrics[0];

                // Load custom color if any
                colorLyrics = Color.yellow; // Default color
                Color parsedColor;
                // The stored color gets a '#' prefix before parsing, e.g. "FF8800" becomes
                // "#FF8800"; a failed parse keeps yellow.
                if(ColorUtility.TryParseHtmlString("#" + StateDataController.songs[songName].lyricsColor , out parsedColor)) {
                    // Parsed
                    colorLyrics = parsedColor;
                }

                // Setup variables to start
                lyricsIterator = 0;
                showNewLine = 1;
                currentLineId = 0;
                currentWordId = 0;
                isFirstLine = true;

                // Data is parsed, do the lyrics setup
                CreateLyrics();

            }
            else
            {
                // No lyrics
                hasLyrics = false;
            }
        }
        else
        {
            StateDataController.errorMessage = "Data lyrics JSON not found";
        }
    }

    /// <summary>
    /// Converts entry i to seconds, e.g. time 12500 becomes 12.5; an i outside the array throws.
    /// </summary>
    public LyricsWord GetTimeByIteration(int i)
    {
        Lyrics data = jdLyricsData.lyrics[i];

        // Return the structured data
        return new LyricsWord() {
            time = data.time / 1000.0f,
            duration = data.duration / 1000.0f,
            text = data.text,
            isLineEnding = data.isLineEnding
        };
    }

    private void CreateLyrics()
    {
        // Reset lyrics
        foreach (GameObject line in lineLyricsList) {
            GameObject.Destroy(line);
        }
        lineLyricsList.Clear();

        int iLine = 0;
        int iWord = 0;
        // Starts at 1 so the very first entry opens a line object.
        int lastWasNewLine = 1;
        GameObject currentLineObj = null;

        Transform currentSpawn = spawnPoint;
        Transform currentMove = movePoint;

        // Type 1 uses the sing-along anchors, hides the shadow and shows the shine line; any other
        // type uses the default anchors with the shadow.
        if(StateDataController.songs[songName].lyricsType == 1) {
            currentSpawn = spawnPointSingAlong;
            currentMove = movePointSingAlong;

            shadowObject.SetActive(false);
            shineLine.gameObject.SetActive(true);

        } else {
            shadowObject.SetActive(true);
            shineLine.gameObject.SetActive(false);
        }

        for (int i = 0; i < jdLyricsData.lyrics.Length; i++)
        {
            if (lastWasNewLine == 1) 
            {
                // Create a line for this word

                currentLineObj = Instantiate(lineLyricsPrefab, currentSpawn, false);
                currentLineObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0 , 0);

                if (StateDataController.songs[songName].lyricsType == 1) {
                    currentLineObj.GetComponent<RectTransform>().pivot = new Vector2(0.5f , 0.5f);
                }

                // Lines get consecutive indices from 0, which match the currentLineId values sent
                // by MoveLine.
                currentLineObj.GetComponent<LyricsLineController>().SetData(iLine , currentMove);

                lineLyricsList.Add(currentLineObj);
                iLine++;
            }

            GameObject newWord = Instantiate(wordLyricsPrefab, currentLineObj.transform);

            // Entries ending in a space get a right margin of 9, which adds a gap after that word
            // within the line.
            if (jdLyricsData.lyrics[i].text.EndsWith(" "))
            {
                var margins = new Vector4(0 , 0 , 9 , 0);
                newWord.GetComponent<TMPro.TextMeshProUGUI>().margin = margins;
            }
            // iWord counts across all lines, so word ids match the global currentWordId used in
            // DoFillWord.
            newWord.GetComponent<LyricsController>().SetData(iWord, jdLyricsData.lyrics[i].time / 1000f , jdLyricsData.lyrics[i].duration / 1000f, jdLyricsData.lyrics[i].text, jdLyricsData.lyrics[i].isLineEnding);

            // Lyrics color setup
            newWord.GetComponent<LyricsController>().SetTextColor( colorLyrics );

            iWord++;
            // Decides whether the next entry opens a new line; flags 0,0,1,0,1 give one line of
            // three words and one of two.
            lastWasNewLine = jdLyricsData.lyrics[i].isLineEnding;

            if (lastWasNewLine == 1)
            {                             
                // Only lines closed by a flagged entry are hidden here; a last line whose final
                // entry has no flag keeps its alpha.
                currentLineObj.GetComponent<CanvasGroup>().alpha = 0; // Line is loaded but invisible
            }
        }
    }

    private void DoLineAnimation()
    {
        // Fades the shine line out over 0.2 s, then back in over 0.2 s.
        shineLine.DOFade(0, 0.2f).OnComplete(() => {
            shineLine.DOFade(1, 0.2f);
        });
    }

    public void RefreshLines()
    {
        StartCoroutine(WaitOneFrameThenRebuild());
    }

    IEnumerator WaitOneFrameThenRebuild()
    {
        // Waits for the end of the frame so that words created this frame exist before their
        // layout is forced.
        yield return new WaitForEndOfFrame();
        foreach (GameObject wordObj in lineLyricsList)
        {
            // Get associated HorizontalLayoutGroup
            HorizontalLayoutGroup horizGroup = wordObj.GetComponent<HorizontalLayoutGroup>();

            // Force update
            horizGroup.enabled = false;
            // Disabling the group, recomputing its horizontal input and rebuilding, then enabling
            // it again, makes the group measure word widths again.
            horizGroup.CalculateLayoutInputHorizontal();
            LayoutRebuilder.ForceRebuildLayoutImmediate(wordObj.GetComponent<RectTransform>());
            horizGroup.enabled = true;
        }

        // Force ParentGroup as well
        if (lineLyricsList.Count > 0 && lineLyricsList[0] != null) {
            // Within one load all lines share the first line's parent, so rebuilding that parent
            // and toggling it off and on refreshes the whole block.
            LayoutRebuilder.ForceRebuildLayoutImmediate(lineLyricsList[0].transform.parent.GetComponent<RectTransform>());
            lineLyricsList[0].transform.parent.gameObject.SetActive(false);
            lineLyricsList[0].transform.parent.gameObject.SetActive(true);

        }
        
    }

    void Update() {
        // Check if the text time is right, to spawn the next word
        if (jdLyricsData.lyrics.Length > currentWordId) {

            // If it's the first time, we wait 2 seconds to start
            if(isFirstLine && (StateDataController.elapsedSongTime + 2) > (jdLyricsData.lyrics[0].time / 1000f)) {
                GameEvents.current.DoShowLine(0);
                StartCoroutine(MoveLineTime(2f));
                isFirstLine = false;
            }

            // Only one word fills per frame, so entries that are already due catch up over the
            // following frames.
            if (StateDataController.elapsedSongTime > (jdLyricsData.lyrics[currentWordId].time / 1000f)) {
                // Start Paint
                GameEvents.current.DoFillWord(currentWordId);

                currentWordId++; // Wait for next cycle
                if (currentWordId < jdLyricsData.lyrics.Length) {
                    showNewLine = jdLyricsData.lyrics[currentWordId].isLineEnding;
                }
            }
        }
    }

    IEnumerator MoveLineTime(float time) {
        yield return new WaitForSeconds(time);
        MoveLine();
    }

    void MoveLine() {
        if (shineLine.gameObject.activeSelf) {
            DoLineAnimation();
        }

        GameEvents.current.DoMoveLine(currentLineId);
        GameEvents.current.DoShowLine(currentLineId+1);
        currentLineId++;
    }
}
