/*
 * A list entry for one mashup move. SetMoveData fills in its name, difficulty label and image.
 * Clicking the entry asks MenuEvents to preview the move by its code. A second button is hidden at
 * Start, shown by ShowEraseButton, and sends the same code to MenuEvents.AddClip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonMashupMove : MonoBehaviour
{
    [SerializeField]
    private string moveCode;

    [SerializeField]
    private TextMeshProUGUI textMoveName;
    [SerializeField]
    private TextMeshProUGUI textMoveDifficulty;
    [SerializeField]
    private Image imageMove;
    [SerializeField]
    private Sprite spriteNotFound;

    [SerializeField]
    private GameObject buttonAdd;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(PreviewMove);

        buttonAdd.GetComponent<Button>().onClick.AddListener(AddMove);
        buttonAdd.SetActive(false);
    }

    public void SetMoveData(string moveCode, string moveName, int difficulty, Sprite image)
    {
        this.moveCode = moveCode;

        textMoveName.text = moveName;
        // Difficulty arrives zero-based and is shown out of seven, so 0 reads "Difficulty: 1/7"
        // and 6 reads "Difficulty: 7/7".
        textMoveDifficulty.text = "Difficulty: " + (difficulty + 1).ToString() + "/7";

        if (image != null)
        {
            imageMove.sprite = image;
        }
        else
        {
            imageMove.sprite = spriteNotFound;
        }
    }

    public void PreviewMove()
    {
        MenuEvents.current.ShowMovePreview(moveCode);
    }

    public void ShowEraseButton()
    {
        buttonAdd.SetActive(true);
    }

    public void HideEraseButton()
    {
        buttonAdd.SetActive(false);
    }

    private void AddMove()
    {
        MenuEvents.current.AddClip(moveCode);
    }
}
