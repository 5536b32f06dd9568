/*
 * Keeps a five-slot star bar in step with player score events and tracks which player leads. Each
 * onPlayerScore event may update the shared maximum score and raise a leader event, then advances
 * starNumber by at most one step. Values 0 to 4 fill normal stars at starScore thresholds; 5 to 7
 * restyle all five slots as superstar, megastar and ultrastar at PlayerCardController's scores; 8
 * is the end state. RestartStars has to run first: it loads the style, resets the maximum and the
 * leader, and clears the slots. It also places an empty star in slot 0, because ScorePoints
 * destroys the first child of each slot it fills.
 */
using UnityEngine;

public class scorebarController : MonoBehaviour {
    public GameObject gameController;
    public GameObject[] starPosition;
    /// <summary>
    /// The index matches starNumber and the starPosition slot for each of the five normal stars.
    /// </summary>
    public int[] starScore = { 2000, 4000, 6000, 8000, 10000 };

    string playerIdLeaderScore = "";

    /// <summary>
    /// Values 0 to 5 count the filled normal stars; 6, 7 and 8 mark the superstar, megastar and
    /// ultrastar tiers.
    /// </summary>
    private int starNumber = 0;

    [SerializeField] private StarStyle currentStarStyle;

    void Start() {
        GameEvents.current.onPlayerScore += ScorePoints;
        DG.Tweening.DOTween.Init();
    }

    private void OnDestroy() {
        GameEvents.current.onPlayerScore -= ScorePoints;
    }

    public int GetStar() {
        return starNumber;
    }
    public void RestartStars() {
        Debug.Log("RESTARTING STARBAR");

        string selectedStarStyleName = DataPersistanceManager.instance.GetCurrentGameData().starStyle;
        // The style name comes from the current profile; if no asset matches, "jdnext" is used.
        StarStyle selectedStarStyle = Resources.Load<StarStyle>("Customization/StarStyles/" + selectedStarStyleName);
        if (selectedStarStyle != null) {
            currentStarStyle = selectedStarStyle;
        }
        else {
            currentStarStyle = Resources.Load<StarStyle>("Customization/StarStyles/jdnext");
        }

        StateDataController.maxCurrentSongScore = 0;
        playerIdLeaderScore = "";

        starNumber = 0;
        foreach (GameObject starPos in starPosition) {
            if (starPos.transform.childCount > 0) {
                Destroy(starPos.transform.GetChild(0).gameObject);
            }
        }
        GameObject emptyStar = Instantiate(currentStarStyle.empty, starPosition[0].transform);
        emptyStar.transform.SetParent(starPosition[0].transform, false);
    }
    void ScorePoints(string playerId,int playerScore) {        
        int maxScore = StateDataController.maxCurrentSongScore;
        // The maximum changes only when a score exceeds it by more than 1: with a maximum of 500,
        // a score of 501 changes nothing and 502 replaces it. A leader event is raised only when
        // the leading id changes.
        if ((playerScore - maxScore) > 1) {
            StateDataController.maxCurrentSongScore = playerScore;
            if (playerId != playerIdLeaderScore) {
                playerIdLeaderScore = playerId;
                GameEvents.current.DoSetLeaderScore(playerId);
            }
        }

        if (starNumber < 5) {
            // starNumber is shared by all players, so the first score from any player that reaches
            // a threshold fills that star.
            if (playerScore >= starScore[starNumber]) {
                Destroy(starPosition[starNumber].transform.GetChild(0).gameObject);
                GameObject star = Instantiate(currentStarStyle.star, starPosition[starNumber].transform);
                star.transform.SetParent(starPosition[starNumber].transform, false);
                // An empty placeholder goes into the next slot so that its later fill has a child
                // to destroy; slot 4 has no next slot.
                if(starNumber < 4) {
                    GameObject emptyStar = Instantiate(currentStarStyle.empty, starPosition[starNumber+1].transform);
                    emptyStar.transform.SetParent(starPosition[starNumber+1].transform, false);                    
                }
                starNumber++;
            }
        }
        else {
            // One event moves up at most one tier: a score above the megastar value with
            // starNumber 5 only reaches 6, and a later event is needed for megastar.
            if (starNumber == 5) {
                if (playerScore >= PlayerCardController._superstarScore) {
                    for (int i = 0; i < 5; i++) {
                        Destroy(starPosition[i].transform.GetChild(0).gameObject);
                        GameObject superstar = Instantiate(currentStarStyle.superstar, starPosition[i].transform);
                        superstar.transform.SetParent(starPosition[i].transform, false);                        
                    }                    
                    starNumber = 6;
                }
            }
            else {
                if (starNumber == 6) {
                    if (playerScore >= PlayerCardController._megastarScore) {
                        for (int i = 0; i < 5; i++) {
                            Destroy(starPosition[i].transform.GetChild(0).gameObject);
                            GameObject megastar = Instantiate(currentStarStyle.megastar, starPosition[i].transform);
                            megastar.transform.SetParent(starPosition[i].transform, false);
                        }
                        starNumber = 7;
                    }
                }
                else {
                    if (starNumber == 7) {
                        if (playerScore >= PlayerCardController._ultrastarScore) {
                            for (int i = 0; i < 5; i++) {
                                Destroy(starPosition[i].transform.GetChild(0).gameObject);
                                GameObject ultrastar = Instantiate(currentStarStyle.ultrastar, starPosition[i].transform);
                                ultrastar.transform.SetParent(starPosition[i].transform, false);
                            }
                            starNumber = 8;
                        }
                    }
                }
            }
        }
    }
}
