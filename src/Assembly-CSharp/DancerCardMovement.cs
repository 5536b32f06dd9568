/*
 * Tilts a UI card toward the mouse pointer. On hover the card eases to the pointer-based angle
 * over 0.1 s, and Update then sets that angle every frame until the pointer leaves. On exit the
 * tween is killed and the card eases back flat over 0.3 s. With alwaysAnimate set, both pointer
 * handlers do nothing and Update tilts the card every frame.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class DancerCardMovement : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!this.alwaysAnimate)
        {
            // rotateCard turns on only once the entry tween completes, so Update and the tween
            // never both write the rotation during that first 0.1 s.
            TweenSettingsExtensions.OnComplete<DG.Tweening.Core.TweenerCore<Quaternion, Vector3, DG.Tweening.Plugins.Options.QuaternionOptions>>(
                base.transform.DORotate(this.CalculateAngle(), 0.1f, RotateMode.Fast), 
                delegate()
            {
                this.rotateCard = true;
            });
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!this.alwaysAnimate)
        {
            // Killing any pending entry tween stops its OnComplete from setting rotateCard back to
            // true after the pointer has left.
            base.transform.DOKill();
            this.rotateCard = false;
            base.transform.DORotate(new Vector3(0f, 0f, 0f), 0.3f, RotateMode.Fast);
        }
    }

    private void Start()
    {
        this.rectTransform = base.GetComponent<RectTransform>();
    }

    private Vector3 CalculateAngle()
    {
        float offsetX = Input.mousePosition.x - base.transform.position.x;
        float offsetY = Input.mousePosition.y - base.transform.position.y;
        // The horizontal offset from the card's position drives the Y angle, and the vertical
        // offset drives the X angle. Each uses half the card's sizeDelta as its input bounds and
        // plus or minus speedX or speedY as its output bounds.
        float angleY = ExtensionMethods.Remap(offsetX, -this.rectTransform.sizeDelta.x / 2f, this.rectTransform.sizeDelta.x / 2f, this.speedX, -this.speedX);
        return new Vector3(ExtensionMethods.Remap(offsetY, this.rectTransform.sizeDelta.y / 2f, -this.rectTransform.sizeDelta.y / 2f, this.speedY, -this.speedY), angleY, 0f);
    }

    private void Update()
    {
        if (this.rotateCard || this.alwaysAnimate)
        {
            base.transform.rotation = Quaternion.Euler(this.CalculateAngle());
        }
    }

    private bool rotateCard;

    [SerializeField]
    private bool alwaysAnimate;

    private RectTransform rectTransform;

    [SerializeField]
    private float speedX;

    [SerializeField]
    private float speedY;
}
