/*
 * Flashes a bubble image when a menu beat matches this component's beat id, then picks a new
 * random id, so the flash moves between beats.
 */
using DG.Tweening;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

public class SplashCoachComponent : MonoBehaviour
{
    [SerializeField] private Image bubbleBeat;

    [SerializeField] private int idBeat;

    Sequence sequence;
    private void Start()
    {
        MenuEvents.current.onBeat += BeatBubble;
    }

    private void OnDestroy()
    {
        MenuEvents.current.onBeat -= BeatBubble;
        sequence.Kill();
    }

    private void BeatBubble(int id)
    {
        if (id == idBeat)
        {
            sequence = DOTween.Sequence();
            sequence.Append(bubbleBeat.DOFade(0.4f, 0.1f));
            sequence.Append(bubbleBeat.DOFade(0, 0.5f));

            // Random.Range with int arguments excludes the upper bound, so the next id is 0 to 3.
            idBeat = Random.Range(0, 4);
        }
    }
}
