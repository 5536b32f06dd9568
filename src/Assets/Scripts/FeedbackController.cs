/*
 * Shows a single hit-feedback tag for the score this object was given, and can later remove the
 * whole object.
 */
using UnityEngine;

public class FeedbackController : MonoBehaviour
{
    public GameObject tagGreat;
    public GameObject tagOk;
    public GameObject tagX;

    public GameObject gameController;

    public GameObject particlesOK;
    public GameObject particlesGreat;

    [Range(0, 3)]
    public int currentScore;

    private void Awake()
    {
        if (gameController == null)
        {
            // Searched only when nothing was assigned in the Inspector; it stays null if no active
            // object has the GameController tag.
            gameController = GameObject.FindWithTag("GameController");
        }

        // currentScore 0, 1 and 2 activate the X, OK and Great tags. A value of 3, allowed by the
        // Inspector range, or any other value set from code falls to default and deactivates all
        // three.
        switch (currentScore)
        {
            case 0:
                tagX.SetActive(true);
                break;
            case 1:
                tagOk.SetActive(true);
                break;
            case 2:
                tagGreat.SetActive(true);
                break;
            default:
                tagX.SetActive(false);
                tagOk.SetActive(false);
                tagGreat.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Destroys the whole GameObject, taking the tags and every other component with it, not just
    /// this script.
    /// </summary>
    private void DestroyScore()
    {
        Destroy(this.gameObject);
    }
}
