/*
 * Pops a download-info window in from the mouse position and keeps its box image pulsing. Continue
 * navigates to the connection-info menu.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MenuDownloadInfo : MonoBehaviour
{
    [SerializeField]
    private GameObject imageBox;
    [SerializeField]
    private Button buttonContinue;

    private Sequence sequenceBox;

    // Start is called before the first frame update
    private void Start()
    {
        buttonContinue.onClick.AddListener(Continue);

        // Box animation
        sequenceBox = DOTween.Sequence();

        sequenceBox.Append(imageBox.transform.DOScale(1.2f, 3f).SetEase(Ease.InOutSine));
        sequenceBox.Append(imageBox.transform.DOScale(1f, 3f).SetEase(Ease.InOutSine));

        // A loop count of -1 repeats forever, giving a 6 s cycle from 1 to 1.2 and back to 1.
        // Because the loop never ends on its own, OnDestroy kills it.
        sequenceBox.SetLoops(-1, LoopType.Restart);
    }

    private void OnEnable()
    {
        // Set position
        transform.position = Input.mousePosition;

        // Animation
        transform.DOLocalMove(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.OutBack);

        transform.localScale = new Vector3(0, 0, 0);
        transform.DOScale(1, 0.5f).SetEase(Ease.OutBack);
    }

    private void OnDestroy()
    {
        sequenceBox.Kill();
    }

    private void Continue()
    {
        MenuEvents.current.DoGoMenu("connection-info", "");
    }
}
