/*
 * Shows the players whose score for one song beats the local player's high score, and fills
 * StateDataController.leaderBoardTop for the versus mode. OnEnable clears old rows and the shared
 * dictionary, SetSongInfo fetches up to 6 high scores, and each qualifying entry becomes a row and
 * a dictionary entry. The local player is added last with score 0. Continue sets the game mode and
 * hands the song to the coach selection menu; the "back" sidebar event returns to the song info
 * menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class MenuModeChallengeForTheTop : MonoBehaviour
{
    /// <summary>
    /// Set by SetSongInfo and passed on when Continue opens the coach menu.
    /// </summary>
    [SerializeField] private String songCodeName;
    [SerializeField] private GameObject topPlayerPrefab;
    [SerializeField] private GameObject topPlayerHolder;
    [SerializeField] private Button buttonContinue;
    [SerializeField] private GameObject coachSelectionMenu;
    [SerializeField] private GameObject menuSongInfo;
    
    public AudioSource musicPreview;

    private void OnEnable()
    {
        // Clears rows and the shared leaderboard each time the menu opens, so a new song doesn't
        // inherit the last one's players.
        for (int i = 0; i < topPlayerHolder.transform.childCount; i++)
        {
            Destroy(topPlayerHolder.transform.GetChild(i).gameObject);
        }
        MenuEvents.current.onSidebarButtonClick += OpenMenu;
        StateDataController.leaderBoardTop.Clear();
    }

    private void OnDisable()
    {
        MenuEvents.current.onSidebarButtonClick -= OpenMenu;
    }
    void OpenMenu(string menuId)
    {
        if (menuId == "back")
        {
            this.gameObject.SetActive(false);
            menuSongInfo.SetActive(true);
        }
    }

    void Start()
    {
        buttonContinue.onClick.AddListener(OpenCoachSongMenu);
    }

    public void SetSongInfo(string songCodeName)
    {
        this.songCodeName = songCodeName;
        // Fades the preview volume to 0.6 over 0.2 seconds.
        musicPreview.DOFade(0.6f, 0.2f);
        TryGetTopGlobalScores(songCodeName);
    }

    void TryGetTopGlobalScores(string songCodeName)
    {
        StartCoroutine(TryGetTopGlobalScoresCoroutine(songCodeName));
    }

    IEnumerator TryGetTopGlobalScoresCoroutine(string songCodeName)
    {
        yield return GameDataManager.instance.GetHighscoresCoroutine(
            songCodeName,
            6,
            entries =>
            {
                // counter grows only when a score differs from the previous one, so ties share a
                // rank: scores 900, 900, 800 in that order get ranks 1, 1, 2.
                int prevScore = 0;
                int counter = 0;
                foreach (var entry in entries)
                {
                    var userName = entry.username;
                    var score = entry.score;
                    // Only players above the local high score get a row and a leaderboard entry.
                    if (score > StateDataController.myHighScore)
                    {
                        GameObject topHolder = Instantiate(topPlayerPrefab, topPlayerHolder.transform);

                        if (prevScore != score)
                            counter++;
                        topHolder.GetComponent<MenuTopPlayer>().SetScoreData(userName, score, (counter).ToString());

                        // Add player to the leaderboard list
                        LeaderboardData leaderboardData = new LeaderboardData();
                        leaderboardData.userName = userName;
                        leaderboardData.score = score;
                        leaderboardData.position = counter;
                        StateDataController.leaderBoardTop.Add(userName, leaderboardData);
                        prevScore = score;
                    }
                }
                // Add local player at the end
                LeaderboardData localPlayerData = new LeaderboardData();
                localPlayerData.userName = DBManager.username;
                localPlayerData.score = 0;
                localPlayerData.position = 0;
                // The indexer overwrites any entry already stored under the local username,
                // leaving score 0 and position 0.
                if (DBManager.username != null)
                {
                    StateDataController.leaderBoardTop[DBManager.username] = localPlayerData;
                }
            },
            error =>
            {
                Debug.LogException(new Exception(error));
            }
        );
        // Runs after the high-score request finishes, so the count includes the local player when
        // a username is set.
        Debug.Log(StateDataController.leaderBoardTop.Count + " players were added to the versus list");
    }

    private void OpenCoachSongMenu()
    {
        // The game mode is set before the coach menu opens and this menu hides.
        StateDataController.selectedGamemode = EnumIds.Gamemode.ChallengeForTheTop;
        coachSelectionMenu.SetActive(true);
        coachSelectionMenu.GetComponent<CoachSelectionController>().LoadSongData(songCodeName);
        this.gameObject.SetActive(false);
    }

}
