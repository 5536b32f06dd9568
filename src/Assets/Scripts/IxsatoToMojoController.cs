/*
 * Flies a coin to one user's mojo counter and credits that user's points when it lands. SetUser
 * and SetPointsValue must be called before Start runs. Start finds the scene's ObjectController
 * and Users and starts the move. When the move completes, the coin adds the points, updates the
 * counter and destroys itself.
 */
using DG.Tweening;
using UnityEngine;

public class IxsatoToMojoController : MonoBehaviour
{
    [SerializeField] private float travelTime = 1.5f;

    private string username;
    private int pointsValue;
    private ObjectController objectController;
    private Users usersData;

    public void SetUser(string username)
    {
        this.username = username;
    }

    public void SetPointsValue(int points)
    {
        pointsValue = points;
    }

    // - The coin flies to the mojo of its user
    private void Start()
    {
        objectController = FindObjectOfType<ObjectController>();
        usersData = FindObjectOfType<Users>();
        // The target position is read once here, so the coin does not follow the text if it moves
        // during the flight.
        GameObject mojoText = objectController.GetUserObject(objectController.GetUserId(username)).GetComponent<UserChat>().GetMojoText();
        transform.DOMove(mojoText.transform.position, travelTime).SetEase(Ease.InBack).OnComplete(() => { CreditPoints(); });
    }

    private void CreditPoints()
    {
        for (int i = 0; i < usersData.usersCount; i++)
        {
            // Every user whose name matches is credited, not only the first one.
            if (usersData.GetUserName(i) == username)
            {
                usersData.AddPointsToUser(i, pointsValue);
                objectController.GetUserObject(objectController.GetUserId(username)).GetComponent<UserChat>().GetMojoText().GetComponent<NumberCounter>().Value = usersData.GetUserPoints(i);
            }
        }
        Debug.Log(pointsValue + " of mojos was added to: " + username);
        Destroy(gameObject);
    }
}
