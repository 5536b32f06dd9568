/*
 * Keeps a full-screen fade image alive across scene loads. It fades the image to opaque when a
 * transition starts and back to transparent when it ends, each fade taking half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SceneTransition : MonoBehaviour
{
    [SerializeField] private Image imageSceneTransition;
    

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }

    private void Start()
    {
        // Starts fully transparent.
        imageSceneTransition.DOFade(0, 0);
        TransitionEvents.current.onTransitionStart += DoSceneTransitionStart;
        TransitionEvents.current.onTransitionEnd += DoSceneTransitionEnd;
    }

    private void OnDestroy()
    {
        // Detaches from the shared transition events when this object is destroyed.
        TransitionEvents.current.onTransitionStart -= DoSceneTransitionStart;
        TransitionEvents.current.onTransitionEnd -= DoSceneTransitionEnd;
    }

    private void DoSceneTransitionStart()
    {
        // Fade here
        imageSceneTransition.DOFade(1, 0.5f);
    }

    private void DoSceneTransitionEnd()
    {
        // Fade here
        imageSceneTransition.DOFade(0, 0.5f);
    }
}
