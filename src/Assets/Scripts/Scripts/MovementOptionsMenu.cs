/*
 * Context menu for one movement clip that lets the user change its move type or delete it. SetClip
 * must be called with a clip before any button is pressed, since both actions go through moveClip,
 * and it hides the button for the clip's current type. Picking a type recolors the clip through
 * ChangeClipType and closes the menu, while delete closes it only when JDMakerMovements reports
 * success. Enabling plays a scale-up tween, and any left click that misses the menu and its
 * children closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using System.Collections.Generic;

public class MovementOptionsMenu : MonoBehaviour
{
    private MovementClipHandler moveClip;

    [SerializeField] private GameObject buttonNormal;
    [SerializeField] private GameObject buttonGold;
    [SerializeField] private GameObject buttonFinish;
    [SerializeField] private GameObject buttonShake;
    [SerializeField] private GameObject buttonFreestyle;
    [SerializeField] private GameObject buttonDelete;


    void Start()
    {
        buttonNormal.GetComponent<Button>().onClick.AddListener(() => {SetMoveType("normal");});
        buttonGold.GetComponent<Button>().onClick.AddListener(() => {SetMoveType("gold");});
        buttonFinish.GetComponent<Button>().onClick.AddListener(() => {SetMoveType("finish");});
        buttonShake.GetComponent<Button>().onClick.AddListener(() => {SetMoveType("shake");});
        buttonFreestyle.GetComponent<Button>().onClick.AddListener(() => {SetMoveType("freestyle");});

        buttonDelete.GetComponent<Button>().onClick.AddListener(DeleteMove);
    }

    private void OnEnable()
    {
        transform.localScale = Vector2.zero;
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutExpo);
    }

    public void SetClip(MovementClipHandler movementClip) {
        moveClip = movementClip;

        // Show all buttons
        buttonNormal.SetActive(true);
        buttonGold.SetActive(true);
        buttonFinish.SetActive(true);
        buttonShake.SetActive(true);
        buttonFreestyle.SetActive(true);

        // Hides button of the movement type that is selected
        switch (moveClip.data.moveType) {
            case "normal": buttonNormal.SetActive(false); break;
            case "gold": buttonGold.SetActive(false); break;
            case "finish": buttonFinish.SetActive(false); break;
            case "shake": buttonShake.SetActive(false); break;
            case "freestyle": buttonFreestyle.SetActive(false); break;
        }
    }

    private void SetMoveType(string type) {
        moveClip.ChangeClipType(type);
        this.gameObject.SetActive(false);
    }

    private void DeleteMove() {
        // If the delete is refused, the menu stays open.
        if (JDMakerMovements.current.DeleteMove(moveClip)) {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Check if the left mouse button is clicked
        if (Input.GetMouseButtonDown(0))
        {
            // Create a PointerEventData for the current pointer position
            PointerEventData pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            // Perform a raycast to check for UI elements under the pointer
            List<RaycastResult> results = new List<RaycastResult>();
            // Raycasts every UI element under the pointer, so a click on any child of the menu
            // counts as a click on the menu.
            EventSystem.current.RaycastAll(pointerData, results);

            // Check if any raycast result corresponds to this GameObject or its children
            bool isPointerOverMenu = false;
            foreach (RaycastResult result in results)
            {
                if (result.gameObject == this.gameObject || result.gameObject.transform.IsChildOf(this.transform))
                {
                    isPointerOverMenu = true;
                    break;
                }
            }

            // Deactivate the GameObject if not clicking over it or its children
            if (!isPointerOverMenu)
            {
                // A click outside closes the menu without changing the clip.
                this.gameObject.SetActive(false);
            }
        }
    }
}
