/*
 * One numbered slot on the mashup timeline. Every section subscribes to the shared MenuEvents
 * selection and move events, and each handler acts only when the broadcast index equals this
 * section's moveIndex, so one event updates only the matching slots. A slot starts empty with its
 * add button showing. SetMove swaps in the move's image and title, and EraseClip reports the erase
 * and swaps back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MashupTimelineSection : MonoBehaviour
{
    [SerializeField]
    private int moveIndex;

    [SerializeField]
    private Button buttonSelect;
    [SerializeField]
    private Button buttonClip;

    [SerializeField]
    private TextMeshProUGUI textIndex;
    [SerializeField]
    private TextMeshProUGUI textClipName;
    [SerializeField]
    private Image imageMove;
    [SerializeField]
    private Sprite spriteNotFound;

    [SerializeField]
    private bool moveSelected;

    [SerializeField]
    private GameObject moveDataButton;
    [SerializeField]
    private GameObject buttonErase;

    [SerializeField]
    private GameObject buttonAddMove;

    // Start is called before the first frame update
    void Start()
    {
        buttonSelect.onClick.AddListener(SelectThisMoveIndex);
        buttonClip.onClick.AddListener(SelectThisMoveIndex);
        buttonErase.GetComponent<Button>().onClick.AddListener(EraseClip);

        MenuEvents.current.OnSelectMoveIndex += SelectMoveIndex;
        MenuEvents.current.OnSetMove += SetMove;

        moveDataButton.SetActive(false);
        buttonAddMove.SetActive(true);
        buttonErase.SetActive(false);
    }

    /// <summary>
    /// Unsubscribing here stops MenuEvents from calling handlers on a destroyed section.
    /// </summary>
    private void OnDestroy()
    {
        MenuEvents.current.OnSelectMoveIndex -= SelectMoveIndex;
        MenuEvents.current.OnSetMove -= SetMove;
    }

    private void SetMove(int index, string clipCode)
    {
        if (index == moveIndex)
        {
            moveDataButton.SetActive(true);
            buttonAddMove.SetActive(false);

            // The clip code appears twice in the resource path, e.g. code "abc" loads
            // "MashupsData/Data/abc/abc_image"; if no sprite is found, spriteNotFound is shown
            // instead.
            Sprite spriteMove = Resources.Load<Sprite>("MashupsData/Data/" + clipCode + "/" + clipCode + "_image");
            if (spriteMove != null)
            {
                imageMove.sprite = spriteMove;
            }
            else
            {
                imageMove.sprite = spriteNotFound;
            }

            MashupMove move = Resources.Load<MashupMove>("MashupsData/Moves/" + clipCode);
            // If no MashupMove asset exists for the code, the title text keeps whatever it showed
            // before.
            if (move != null)
            {
                textClipName.text = move.title;
            }
        }
    }

    public void ShowEraseButton()
    {
        buttonErase.SetActive(true);
    }

    public void HideEraseButton()
    {
        buttonErase.SetActive(false);
    }

    public void SetMoveIndex(int index)
    {
        this.moveIndex = index;
        textIndex.text = index.ToString();
    }

    /// <summary>
    /// Runs on every section for each selection broadcast. The chosen slot turns yellow with a
    /// suffix, e.g. index 3 reads "3 SELECTED", and every other slot goes back to a white plain
    /// number.
    /// </summary>
    private void SelectMoveIndex(int index)
    {
        if (index == moveIndex)
        {
            textIndex.color = Color.yellow;
            textIndex.text = moveIndex.ToString() + " SELECTED";
        }
        else
        {
            textIndex.color = Color.white;
            textIndex.text = moveIndex.ToString();
        }
    }

    private void SelectThisMoveIndex()
    {
        MenuEvents.current.SelectMoveIndex(moveIndex);
    }

    private void EraseClip()
    {
        // Only the add/data buttons are swapped back; the image and title text keep the erased
        // move's values until SetMove runs again.
        MenuEvents.current.EraseClip(moveIndex);

        moveDataButton.SetActive(false);
        buttonAddMove.SetActive(true);
    }
}
