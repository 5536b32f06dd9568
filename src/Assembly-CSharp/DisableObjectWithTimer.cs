/*
 * Deactivates its GameObject timerSeconds after each enable; enabling it again starts a fresh
 * timer.
 */
using System.Collections;
using UnityEngine;

public class DisableObjectWithTimer : MonoBehaviour
{
    private void OnEnable()
    {
        base.StartCoroutine(this.DisableObject());
    }

    public IEnumerator DisableObject()
    {
        yield return new WaitForSeconds(this.timerSeconds);
        base.gameObject.SetActive(false);
        yield break;
    }

    [SerializeField]
    private float timerSeconds;
}
