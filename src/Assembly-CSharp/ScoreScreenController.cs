/*
 * Holds references to the score text fields and the game controller, and restarts play by
 * reloading the active scene through its build index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScoreScreenController : MonoBehaviour {    
    public TextMeshProUGUI scoreGreat;
    public TextMeshProUGUI scoreOK;
    public TextMeshProUGUI scoreX;
    public TextMeshProUGUI scoreMaxCombo;
    public TextMeshProUGUI scoreP1;
    public GameController gameController;

    public void Restart() {
        SceneManager.GetActiveScene();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
