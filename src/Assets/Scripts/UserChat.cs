/*
 * Drives one chat bubble: SetChatter writes the chatter's name and message, SetChatActive and
 * SetChatInactive show or hide the bubble, and SetError and SetId fill the error and id labels,
 * which their Set...Active calls then show for labelTime seconds. Each label keeps its own
 * coroutine handle, so a repeated call restarts that label's timer instead of letting the older
 * timer hide it early. The getters hand out parts of the bubble so that other code can switch them
 * on or off, and this class keeps no record of their state.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class UserChat : MonoBehaviour
{
    // - Chat bubble
    [SerializeField] private TextMeshProUGUI chatterText;
    [SerializeField] private TextMeshProUGUI messageText;
    [SerializeField] private GameObject chatObject;

    // - Labels shown for a while
    [SerializeField] private TextMeshProUGUI errorText;
    [SerializeField] private GameObject errorObject;
    [SerializeField] private TextMeshProUGUI idText;
    [SerializeField] private GameObject idObject;
    [SerializeField] private float labelTime = 5f;

    // - Parts of the bubble
    [SerializeField] private GameObject avatarObject;
    [SerializeField] private GameObject emoteObject;
    [SerializeField] private GameObject energyObject;
    [SerializeField] private GameObject subObject;
    [SerializeField] private GameObject vipObject;
    [SerializeField] private GameObject modObject;
    [SerializeField] private GameObject scoreObject;
    [SerializeField] private GameObject avatarUnlocker;
    [SerializeField] private GameObject newAvatarObject;
    [SerializeField] private GameObject mojoText;
    [SerializeField] private GameObject userBackObject;
    [SerializeField] private GameObject simonDiceObject;

    /// <summary>
    /// Each label has its own handle, so the error and id timers never stop each other. For
    /// example, with labelTime 5, if the error is shown at 0s and again at 3s, the first timer is
    /// stopped and the label hides at 8s rather than at 5s.
    /// </summary>
    private Coroutine errorCoroutine;
    private Coroutine idCoroutine;

    public void SetChatter(string chatter, string message)
    {
        chatterText.text = chatter;
        messageText.text = message;
    }

    public void SetChatActive()
    {
        chatObject.SetActive(true);
    }

    public void SetChatInactive()
    {
        chatObject.SetActive(false);
    }

    public void SetError(string error)
    {
        errorText.text = error;
    }

    public void SetErrorActive()
    {
        if (errorCoroutine != null)
        {
            StopCoroutine(errorCoroutine);
        }
        errorCoroutine = StartCoroutine(LabelTimer(errorObject));
    }

    public void SetId(int id)
    {
        // An id of 7 gives "#7", and a negative id keeps its sign, as in "#-3".
        idText.text = "#" + id.ToString();
    }

    public void SetIdActive()
    {
        if (idCoroutine != null)
        {
            StopCoroutine(idCoroutine);
        }
        idCoroutine = StartCoroutine(LabelTimer(idObject));
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so while Time.timeScale is 0 the label stays visible. If
    /// this GameObject is deactivated during the wait, the coroutine stops and the label is left
    /// shown.
    /// </summary>
    private IEnumerator LabelTimer(GameObject label)
    {
        label.SetActive(true);
        yield return new WaitForSeconds(labelTime);
        label.SetActive(false);
    }

    public GameObject GetAvatarObject()
    {
        return avatarObject;
    }

    public GameObject GetEmoteObject()
    {
        return emoteObject;
    }

    public GameObject GetEnergyObject()
    {
        return energyObject;
    }

    public GameObject GetSUBObject()
    {
        return subObject;
    }

    public GameObject GetVIPObject()
    {
        return vipObject;
    }

    public GameObject GetMODObject()
    {
        return modObject;
    }

    public GameObject GetScoreObject()
    {
        return scoreObject;
    }

    public GameObject GetAvatarUnlocker()
    {
        return avatarUnlocker;
    }

    public GameObject GetNewAvatarObject()
    {
        return newAvatarObject;
    }

    public GameObject GetMojoText()
    {
        return mojoText;
    }

    public GameObject GetUserBackObject()
    {
        return userBackObject;
    }

    public GameObject GetSimonDiceObject()
    {
        return simonDiceObject;
    }
}
