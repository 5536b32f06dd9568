/*
 * Song-cover button that enlarges its cover slightly on hover. When clicked, it either opens the
 * coach-selection menu, if SetSelected has marked it selected, or asks the Songlist object's
 * SongListController to switch to the square at this song's sibling index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class ButtonCover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    [SerializeField]
    GameObject coverObject;
    [SerializeField]
    GameObject songObject;

    Button button;
    GameObject songListController;
    bool selected = false;

    // Start is called before the first frame update
    void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(SelectSong);

        // The Songlist object is looked up by name once at start. If none exists, clicks on an
        // unselected cover do nothing.
        songListController = GameObject.Find("Songlist");
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        coverObject.transform.DOScale(1.05f, 0.4f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        coverObject.transform.DOScale(1f, 0.4f);
    }

    public void SetSelected(bool status){
        selected = status;
    }

    private void SelectSong(){

        if(selected){
            MenuEvents.current.DoGoMenu("coach-selection","");
        }else{
            if(songListController != null){
                songListController.GetComponent<SongListController>().ChangeToSquare(songObject.transform.GetSiblingIndex());
            }
        }
    }
}
