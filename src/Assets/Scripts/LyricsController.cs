/*
 * Shows one lyric word and animates its fill when GameEvents raises onFillWord with this word's
 * id. SetData stores the id and duration and writes the same text into both text fields; only
 * text2's color can be changed. When the linear fill tween ends on a word marked as a line ending,
 * the parent's CanvasGroup fades out and GameEvents.DoNextLine is raised.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class LyricsController : MonoBehaviour
{
    [SerializeField]
    private int wordId;

    /// <summary>
    /// 1 marks the last word of a line; any other value leaves CompleteAction with nothing to do.
    /// </summary>
    [SerializeField]
    private int isLineEnding;

    [SerializeField]
    private float time;
    
    [SerializeField]
    private float duration;

    [SerializeField]
    private TextMeshProUGUI text1;

    [SerializeField]
    private TextMeshProUGUI text2;

    [SerializeField]
    private Image imageFill;

    private void Start()
    {
        GameEvents.current.onFillWord += FillWord;
    }

    private void OnDestroy()
    {
        GameEvents.current.onFillWord -= FillWord;
    }
    public void SetData(int wordId, float time, float duration, string text, int isLineEnding)
    {
        this.wordId = wordId;
        this.time = time;
        this.duration = duration;
        this.isLineEnding = isLineEnding;
        text1.text = text;
        text2.text = text;
    }

    public void SetTextColor (Color color)
    {
        text2.color = color;
    }
    private void FillWord(int id)
    {
        if(id == wordId)
        { 
            imageFill.DOFillAmount(1f, duration).
            SetEase(Ease.Linear).
            OnComplete(CompleteAction);
        }
    }

    private void CompleteAction()
    {
        if(isLineEnding == 1)
        {
            transform.parent.GetComponent<CanvasGroup>().DOFade(0f, 0.3f);
            GameEvents.current.DoNextLine();
        }
    }
}
