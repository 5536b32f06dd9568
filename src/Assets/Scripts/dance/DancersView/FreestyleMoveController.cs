/*
 * Shows a freestyle badge for one player. It pops in when enabled, then shrinks and destroys
 * itself when that player's score event with type 7 arrives.
 */
using DG.Tweening;
using UnityEngine;

public class FreestyleMoveController : MonoBehaviour
{
    private string playerId;

    public void SetPlayerId(string id)
    {
        playerId = id;
    }

    private void OnEnable()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
        GameEvents.current.onScoreSend += EndFreestyle;
    }

    private void OnDisable()
    {
        GameEvents.current.onScoreSend -= EndFreestyle;
    }

    private void EndFreestyle(int scoreType, string id)
    {
        // Ignores events for other players and other score types.
        if (id != playerId || scoreType != 7)
        {
            return;
        }
        transform.DOScale(0f, 0.3f).SetEase(Ease.InBack).OnComplete(() => Destroy(gameObject));
    }
}
