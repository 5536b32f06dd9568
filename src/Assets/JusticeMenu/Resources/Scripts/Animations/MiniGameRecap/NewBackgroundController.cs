/*
 * While enabled, loops the squares toward local position (960, 540, 0) and pulses the shine
 * image's alpha, then stops both when disabled.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class NewBackgroundController : MonoBehaviour
{
	[SerializeField] private Image shineGradient;
	[SerializeField] private GameObject squares;
	[SerializeField] private float speedsquares;
	
	private Sequence loopSquares;
	private Sequence loopShine;

	private void OnEnable()
    {
		loopSquares = DOTween.Sequence();
        loopSquares.Append(squares.transform.DOLocalMove(new Vector3(960, 540, 0), speedsquares, false).SetEase(Ease.Linear));
        loopSquares.SetLoops(-1, LoopType.Restart);

		loopShine = DOTween.Sequence();
		// One shine cycle lasts 30 seconds: a fade up to 0.5 over 10, a 5-second hold, a fade to 0
		// over 10, then another 5-second hold.
		loopShine.Append(shineGradient.DOFade(0.5f, 10));
		loopShine.AppendInterval(5);
		loopShine.Append(shineGradient.DOFade(0, 10f));
		loopShine.AppendInterval(5);
		loopShine.SetLoops(-1);
    }

	private void OnDisable()
	{
		loopSquares.Kill();
		loopShine.Kill();
	}
}
