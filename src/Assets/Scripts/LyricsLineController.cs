/*
 * Moves and reveals one lyric line. GameEvents onMoveLine and onShowLine carry a line id, and only
 * the line with a matching id reacts, either tweening to the target transform given through
 * SetData over 0.5 s or fading its CanvasGroup in.
 */
using UnityEngine;
using DG.Tweening;

public class LyricsLineController : MonoBehaviour
{
    [SerializeField]
    private int lineId;

    private Transform tarjetTransform;
    private void Start()
    {
        GameEvents.current.onMoveLine += MoveLine;
        GameEvents.current.onShowLine += ShowLine;
    }

    private void OnDestroy()
    {
        GameEvents.current.onMoveLine -= MoveLine; 
        GameEvents.current.onShowLine -= ShowLine;
    }
    public void SetData(int lineId, Transform tarjetTransform)
    {
        this.lineId = lineId;
        this.tarjetTransform = tarjetTransform;
    }

    private void ShowLine(int id)
    {
        if(id == lineId)
        {
            GetComponent<CanvasGroup>().DOFade(1f,0.3f);
        }
    }
    private void MoveLine(int id)
    {
        if (id == lineId)
        {
            transform.DOMove(tarjetTransform.position, 0.5f);
        }
    }
}
