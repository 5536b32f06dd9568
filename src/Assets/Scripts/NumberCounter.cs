/*
 * Shows an integer on a text that counts up or down to each new value over about countTime
 * seconds. The counter group is made visible for showTime seconds on request. Setting Value
 * restarts the count from whatever number the text shows. On an inactive object the text jumps
 * straight to the value.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class NumberCounter : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private CanvasGroup counterGroup;
    [SerializeField] private float countTime = 1f;
    [SerializeField] private int countFPS = 30;
    [SerializeField] private float showTime = 5f;

    private int value;
    private Coroutine countingCoroutine;
    private Coroutine showCoroutine;

    public int Value
    {
        get
        {
            return value;
        }
        set
        {
            this.value = value;
            if (countingCoroutine != null)
            {
                StopCoroutine(countingCoroutine);
            }
            if (isActiveAndEnabled)
            {
                countingCoroutine = StartCoroutine(CountText());
            }
            else
            {
                text.text = value.ToString();
            }
        }
    }

    // - Shows the counter for a while
    public void EnableCounter()
    {
        if (showCoroutine != null)
        {
            StopCoroutine(showCoroutine);
        }
        showCoroutine = StartCoroutine(ShowCounter());
    }

    private IEnumerator ShowCounter()
    {
        counterGroup.alpha = 1;
        yield return new WaitForSeconds(showTime);
        counterGroup.alpha = 0;
    }

    // - Counts the text from the number it shows up to the value
    private IEnumerator CountText()
    {
        int shownValue;
        // Text that is not a number counts from 0.
        int.TryParse(text.text, out shownValue);
        // With countTime 1 and countFPS 30 this gives 30 steps of 1/30 s; a product below 0.5
        // still gives one step.
        int steps = Mathf.Max(1, Mathf.RoundToInt(countTime * countFPS));
        WaitForSeconds wait = new WaitForSeconds(1f / countFPS);
        for (int step = 1; step <= steps; step++)
        {
            // Integer division rounds each step toward zero, and the last step lands exactly on
            // value: from 0 to 100 in 30 steps, step 1 shows 3.
            text.text = (shownValue + (value - shownValue) * step / steps).ToString();
            yield return wait;
        }
        countingCoroutine = null;
    }
}
