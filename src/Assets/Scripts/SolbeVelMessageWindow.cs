/*
 * Shows a message and closes itself when OK is pressed by shrinking to zero, then deactivating.
 */
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SolbeVelMessageWindow : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI messageText;
    [SerializeField]
    private Button buttonOk;

    // Start is called before the first frame update
    void Start()
    {
        buttonOk.onClick.AddListener(CloseWindow);
    }

    public void SetText(string text)
    {
        messageText.text = text;
    }

    private void CloseWindow()
    {
        transform.DOScale(0, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
            // Scale is restored after deactivation so the next activation shows the window at full
            // size.
            transform.localScale = Vector3.one;
        });
    }
}
