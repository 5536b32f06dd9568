/*
 * Pops up for a selected gold move and shows its time. It lets the user mark the move prepare or
 * explode on the matching slider knob, or remove it through the timing menu. The popup scales in
 * with a tween each time it is enabled.
 */
using System;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GoldMovesMenu : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textTime;
    [SerializeField] private Button buttonPrepare;
    [SerializeField] private Button buttonExplode;
    [SerializeField] private Button buttonRemoveGoldMove;
    [SerializeField] private JdMakerTimingData menuTiming;

    private GoldMoveKnob goldMoveKnob;

    void Start()
    {
        buttonPrepare.onClick.AddListener(() => SetGoldMoveType("prepare"));
        buttonExplode.onClick.AddListener(() => SetGoldMoveType("explode"));
        buttonRemoveGoldMove.onClick.AddListener(RemoveGoldMove);
    }

    private void OnEnable()
    {
        transform.localScale = Vector2.zero;
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutExpo);
    }

    public void SetKnobData(GoldMoveKnob knob)
    {
        goldMoveKnob = knob;
        // Value is a fraction of the video after its start offset: 0.25 of a 130 s video starting
        // at 10 s gives 30 s, shown as Time: 00:30.000. Only the minutes component is shown, so
        // whole hours drop out.
        float goldMoveTime = knob.Value * (float)(StateDataController.jdMakerVideoPlayer.length - StateDataController.jdMakerVideoStartTime);
        TimeSpan timeSpan = TimeSpan.FromSeconds(goldMoveTime);
        textTime.text = string.Format("Time: {0:D2}:{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
    }

    private void SetGoldMoveType(string type)
    {
        SliderKnobGoldMove knob = FindObjectsOfType<SliderKnobGoldMove>().FirstOrDefault(k => k.goldMoveKnob == goldMoveKnob);
        if (knob != null)
        {
            knob.SetType(type);
        }
        // The menu closes even when no slider knob matches.
        gameObject.SetActive(false);
    }

    private void RemoveGoldMove()
    {
        // The menu stays open when the timing menu reports that nothing was removed.
        if (menuTiming.RemoveGoldMove(goldMoveKnob))
        {
            gameObject.SetActive(false);
        }
    }
}
