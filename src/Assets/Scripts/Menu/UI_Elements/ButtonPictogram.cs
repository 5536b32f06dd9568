/*
 * Holds one pictogram name and image, filled through the two setters, and on click passes the name
 * to CreationEvents.DoSelectPictogram.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ButtonPictogram : MonoBehaviour
{
    /// <summary>
    /// Public and serialized, so it can be set in the Inspector or through SetPictogramName.
    /// </summary>
    [SerializeField]
    public string pictogramName;

    [SerializeField]
    Image pictoSprite;

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(SelectPictogram);
    }

    public void SetPictogramName(string pictoName){
        pictogramName = pictoName;
    }

    public void SetPictogramImage(Sprite image){
        pictoSprite.sprite = image;
    }

    void SelectPictogram(){
        CreationEvents.current.DoSelectPictogram(pictogramName);
    }
}
