/*
 * Caches the AudioSource on its own GameObject each time the component is enabled.
 */
using UnityEngine;

public class MenuController : MonoBehaviour
{
    private AudioSource audioSource;

    [SerializeField] private AudioClip soundHover;

    private void OnEnable()
    {
        audioSource = GetComponent<AudioSource>();
    }
}
