/*
 * Animates one pictogram. StartAnimation slides it linearly over 3.5 s to the position of its
 * parent's first child. PerformEndAnimation then raises the pictogram mark, scales it to 1.1 while
 * fading its Image to transparent over 0.25 s, and destroys the object. Game pause and resume
 * events affect only the movement sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class Pictogram : MonoBehaviour
{
    private Sequence pictoMovement;
    private Sequence pictoDestroy;

    void Start()
    {
        GameEvents.current.paused += PauseAnimation;
        GameEvents.current.resumed += ResumeAnimation;
    }

    void OnDestroy()
    {
        GameEvents.current.paused -= PauseAnimation;
        GameEvents.current.resumed -= ResumeAnimation;
    }

    
    void PauseAnimation()
    {
        pictoMovement.Pause();
    }
    
    void ResumeAnimation()
    {
        pictoMovement.Play();
    }
    public void StartAnimation()
    {
        // The target is read from the parent at call time, so the parent must be set before
        // StartAnimation. PictogramController reparents the object first.
        Transform referencePoint = gameObject.transform.parent.GetChild(0).transform;
        pictoMovement = DOTween.Sequence(); 
        pictoMovement.Append(transform.DOMove(referencePoint.position, 3.5f).SetEase(Ease.Linear));
        pictoMovement.AppendCallback(()=> 
        {
            PerformEndAnimation();
        });
        
        

    }

    void PerformEndAnimation()
    {
        GameEvents.current.DoPictogramMark();
        pictoDestroy = DOTween.Sequence(); 
        pictoDestroy.Append(transform.DOScale(1.1f,0.25f));
        pictoDestroy.Join(GetComponent<Image>().DOColor(new Color(1,1,1,0),0.25f));

        pictoDestroy.AppendCallback(()=> 
        {
            DestroyPictogram();
        });
    }

    void DestroyPictogram()
    {
        pictoMovement.Kill();
        pictoDestroy.Kill();
        Destroy(gameObject);
    }
}
