/*
 * Starts the song recap animations on another object, and plays a given clip through its own
 * AudioSource, which it fetches when enabled.
 */
using UnityEngine;

public class AnimationAvatarChain : MonoBehaviour
{
    public GameObject songRecap;

    private AudioSource audioSource;

    public void startSequence()
    {
        songRecap.GetComponent<SongRecapController>().DoAnimations();
    }

    private void OnEnable()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void PlaySound(AudioClip clip)
    {
        audioSource.clip = clip;
        audioSource.Play();
    }
}
