/*
 * Shows a shake badge for one player. When that player's result arrives as score type 8 or 9, it
 * shows success or failure, waits resultTime seconds, then shrinks and destroys itself.
 */
using DG.Tweening;
using UnityEngine;

public class ShakeMoveController : MonoBehaviour
{
    [SerializeField] private GameObject shakeSuccess;
    [SerializeField] private GameObject shakeFail;
    [SerializeField] private float resultTime = 1f;

    private string playerId;

    public void SetPlayerId(string id)
    {
        playerId = id;
    }

    private void OnEnable()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
        GameEvents.current.onScoreSend += ShowResult;
    }

    private void OnDisable()
    {
        GameEvents.current.onScoreSend -= ShowResult;
    }

    private void ShowResult(int scoreType, string id)
    {
        if (id != playerId || (scoreType != 8 && scoreType != 9))
        {
            return;
        }
        // Type 8 turns on only the success marker and type 9 only the failure marker.
        shakeSuccess.SetActive(scoreType == 8);
        shakeFail.SetActive(scoreType == 9);
        transform.DOScale(0f, 0.3f).SetDelay(resultTime).SetEase(Ease.InBack).OnComplete(() => Destroy(gameObject));
    }
}
