/*
 * While enabled, loops a linear move of the squares object from a start point to world position
 * (960, 540, 0), and kills the tweens when disabled.
 */
using UnityEngine;
using DG.Tweening;

public class CornerController : MonoBehaviour
{
    [SerializeField] private GameObject squares;
    [SerializeField] private GameObject startPosition;
    [SerializeField] private float speedsquares;
    [SerializeField] private float speedGradient;

    private Sequence loopSquares;
    private Sequence loopGradient;

    private void OnEnable()
    {

        // Resetting first makes each enable start the loop from the same point.
        squares.transform.position = startPosition.transform.position;

        loopSquares = DOTween.Sequence();
        loopSquares.Append(squares.transform.DOMove(new Vector3(960, 540, 0), speedsquares, false).SetEase(Ease.Linear));
        // A loop count of -1 repeats forever, and each pass lasts speedsquares seconds.
        loopSquares.SetLoops(-1, LoopType.Restart);
    }

    private void OnDisable()
    {
        loopSquares.Kill();
        loopGradient.Kill();
    }
}
