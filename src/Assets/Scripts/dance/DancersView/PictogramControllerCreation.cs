/*
 * Turns pictogram-creation events into pictogram images on a rail. Each event supplies a path,
 * which a coroutine loads through WWW and, on success, turns into a sprite on a newly instantiated
 * pictogram object. The subscription is added in Start and removed in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PictogramControllerCreation : MonoBehaviour
{
    private string songName = "";

    public Sprite[] allPictograms;
    public GameObject pictogram;
    public GameObject rielPictograms;
    [Header("Events")]
    public GameEvent onChoreoEnd;

    public GameObject gameController;
    GameObject currentPictogram;
    [SerializeField] private Transform startPosition;

    // Start is called before the first frame update
    void Start()
    {
        CreationEvents.current.onPictogramCreate+=InstantiatePictogram;
    }
    void OnDestroy()
    {
        CreationEvents.current.onPictogramCreate-=InstantiatePictogram;
    }

    /// <summary>
    /// Each event starts its own load, so several loads can overlap, and currentPictogram ends up
    /// holding whichever one finished last.
    /// </summary>
    void InstantiatePictogram(string pictoframPath)
    {
        StartCoroutine(LoadPictoImage(pictoframPath));
    }
    IEnumerator LoadPictoImage(string pictoframPath)
    {
        using WWW www = new WWW(pictoframPath);//Set file path
        yield return www;//Wait until load completes
        Texture2D texture = new Texture2D(1024, 1024, TextureFormat.DXT1, false); //Create new texture
        www.LoadImageIntoTexture(texture); //Load loaded contents of the www request into the texture
        // The rect is sized from texture.width and height read after loading, not from the 1024
        // used to create the texture.
        Sprite image = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)); //Set as sprite
        if(image != null && string.IsNullOrEmpty(www.error)) {
            currentPictogram = Instantiate(pictogram, startPosition);
            
            // SetParent keeps the world position by default, so the pictogram stays where
            // startPosition placed it while moving under the rail.
            currentPictogram.transform.SetParent(rielPictograms.transform);
            currentPictogram.GetComponent<Pictogram>().StartAnimation();
            currentPictogram.GetComponent<Image>().sprite = image;          
        } else {
            Debug.Log("Pictogram in: "+pictoframPath+" NOT FOUND");
        }
        
    }
}
