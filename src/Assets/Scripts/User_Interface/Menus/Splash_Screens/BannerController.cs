/*
 * Runs two endless DOTween loops from Start. The coaches scale up to 1.1 and back to 1 over 5
 * seconds each way, a 10 second cycle. The swipe object waits 10 seconds, jumps to swipeStartPos
 * and slides to swipeEndPos in 1.2 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class BannerController : MonoBehaviour
{
    [Header("Percentage fill")]

    [SerializeField] private Image imagePercentage;
    [SerializeField] private TMP_Text textPercentage;

    [Header("Transforms")]

    [SerializeField] private Transform swipeStartPos;
    [SerializeField] private Transform swipeEndPos;
    [SerializeField] private Transform swipeObject;
    [SerializeField] private Transform coaches;

    private void Start()
    {
        Sequence coachesSequence = DOTween.Sequence();
        coachesSequence.Append(coaches.DOScale(1.1f, 5).SetEase(Ease.InOutSine));
        coachesSequence.Append(coaches.DOScale(1f, 5).SetEase(Ease.InOutSine));
        coachesSequence.SetLoops(-1, LoopType.Restart);


        Sequence swipeSequence = DOTween.Sequence();
        swipeSequence.AppendInterval(10);
        // A zero-length move snaps the object back to the start before each sweep; the target
        // positions are captured when the sequence is built.
        swipeSequence.Append(swipeObject.DOMove(swipeStartPos.position, 0f, false));
        swipeSequence.Append(swipeObject.DOMove(swipeEndPos.position, 1.2f, false));
        swipeSequence.SetLoops(-1, LoopType.Restart);
    }

}
