/*
 * Spawns pictograms on one pictobar, left or right, when GameEvents.onPictogramCreate fires, and
 * fades the bar in and out with choreography start and end. On enable it sizes the bar from the
 * song's coach count and tags. Each sprite is loaded from the song's asset bundle, or from its zip
 * file when the bundle entry is null. The spawned object is then handed to Pictogram for its
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using DG.Tweening;

public class PictogramController : MonoBehaviour
{

    public Sprite[] allPictograms;
    public GameObject pictogram;
    public GameObject rielPictograms;
    public GameObject gameController;

    [Header("Events")]
    public GameEvent onChoreoEnd;
    private GameObject currentPictogram;

    [SerializeField]
    private Transform startPosition;
    [SerializeField]
    private bool leftPictobar;

    private string songName = "";
    private int coachesCount = 1;
    private CanvasGroup canvasGroup;
    private Song songData;

void OnEnable()
    {
        GameEvents.current.onChoreoStart += StartAnimation;
        GameEvents.current.onChoreoEnd += EndAnimation;
        // The bar starts invisible and StartAnimation fades it in. Without a CanvasGroup, all
        // fades are skipped.
        if(TryGetComponent(out canvasGroup))
        {
            canvasGroup.alpha = 0f;
        }
        coachesCount = gameController.GetComponent<GameController>().GetCoachesCount(); 
        StateDataController.songs.TryGetValue(gameController.GetComponent<GameController>().GetSongName(), out songData); 
        // With 1 coach the bar is 1200 wide; with 2 coaches it is 1290 unless the song is tagged
        // "double pictobar". Other counts keep the current size.
        switch(coachesCount)
        {
            case 1:
                GetComponent<RectTransform>().sizeDelta = new Vector2(1200f,473.3472f);
            break;
            case 2:
                if (!songData.tags.Contains("double pictobar"))
                {
                    GetComponent<RectTransform>().sizeDelta = new Vector2(1290f,473.3472f);
                }
            break;
        }
    }

    void OnDisable()
    {
        GameEvents.current.onChoreoStart -= StartAnimation;
        GameEvents.current.onChoreoEnd -= EndAnimation;
        if(canvasGroup)
        {
            canvasGroup.alpha = 0f;
        }
    }
    void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so spawn requests are still received while
        // the component is disabled.
        GameEvents.current.onPictogramCreate += InstantiatePictogram;
    }

    void OnDestroy()
    {
        GameEvents.current.onPictogramCreate -= InstantiatePictogram;
    }

    private void StartAnimation()
    {
        if(canvasGroup)
        {
            canvasGroup.DOFade(1f,0.5f);
        }
        
    }

    private void EndAnimation()
    {
        if(canvasGroup)
        {
            canvasGroup.DOFade(0f,0.5f);
        }
        
    }

    private Sprite AssignPictogram(string pictoName)
    {
        songName = gameController.GetComponent<GameController>().GetSongName();
        Sprite pictoSprite = null;

        // A non-null bundle is loaded from directly, while a null one means the sprite is read
        // from the zip at songCodeNameToZipPath. Songs missing from the map return null, and then
        // no pictogram is spawned.
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName))
        {
            if (StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out AssetBundle bundle))
            {
                if (bundle == null)
                {
                    pictoSprite = StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songName], pictoName);
                }
                else
                {
                    pictoSprite = bundle.LoadAsset<Sprite>(pictoName);
                }

                if(pictoSprite == null )
                {
                    Debug.Log("Picto not found: " + pictoName);
                }
            }
        }
        return pictoSprite;
    }

    private void InstantiatePictogram(string pictoName, bool isLeft)
    {
        // Each controller serves one side. Requests for the other side are dropped, and so is
        // every request when the showPictos preference is 0; the preference defaults to shown.
        if (isLeft != leftPictobar || PlayerPrefs.GetInt("showPictos", 1) == 0)
        {
            return;
        }
        
        Sprite pictoSprite = AssignPictogram(pictoName);

        if(pictoSprite != null)
        {
            // Spawned under startPosition and then reparented. SetParent keeps the world position
            // by default, so the pictogram starts at startPosition but moves as a child of
            // rielPictograms.
            currentPictogram = Instantiate(pictogram, startPosition);
            switch(coachesCount)
            {
                case 2:
                case 3:
                // For 2 to 4 coaches, each pictogram is shrunk to 371x256 unless the song uses a
                // double pictobar.
                case 4:
                    if (!songData.tags.Contains("double pictobar"))
                    {
                        currentPictogram.GetComponent<RectTransform>().sizeDelta = new Vector2(371f,256f);
                    }
                break;
            }
            
            currentPictogram.transform.SetParent(rielPictograms.transform);
            currentPictogram.GetComponent<Pictogram>().StartAnimation();

            currentPictogram.GetComponent<Image>().sprite = pictoSprite;
        }

    }
}
