/*
 * Sets the song grids' cover size and places the song preview player inside fixed screen limits.
 * Cover size is a zoom step from 0 to maxZoom that picks a cell size from coverSizes for both the
 * song and favorite grids, saved in PlayerPrefs under "coversZoom". Preview requests arrive
 * through MenuEvents.onPreviewPlay, subscribed in Start and removed in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MenuSongsController : MonoBehaviour
{

    public static MenuSongsController current;

    [Header("Limit Positions")]
    [SerializeField] RectTransform limitPositionLeft;
    [SerializeField] RectTransform limitPositionRight;
    [SerializeField] RectTransform limitPositionTop;
    [SerializeField] RectTransform limitPositionBottom;

    [Header("Cover Size Changer")]
    [SerializeField] Button buttonMinus;
    [SerializeField] Button buttonPlus;
    [SerializeField] GridLayoutGroup gridSongs;
    [SerializeField] GridLayoutGroup gridFavoriteSongs;
    [SerializeField] int currentZoom = 2;
    [SerializeField] int maxZoom = 3;
    [SerializeField] Vector2[] coverSizes = new Vector2[] { new Vector2(233, 131), new Vector2(285, 160), new Vector2(364, 206), new Vector2(500, 281) };

    [Header("References")]
    [SerializeField] CanvasScaler canvas;

    [Header("Preview Player")]
    [SerializeField] GameObject previewPlayer;
    RectTransform previewPlayerRect;

    [SerializeField] bool hasZoomProperty = false;

    void Awake()
    {
        // Keeps one instance in current: a newer instance destroys the older component and takes
        // its place.
        if (current != this)
        {
            Destroy(current);
        }
        current = this;
    }
    void ChangeZoom(int zoomAmount)
    {
        // Clamps the step into 0..maxZoom before SetZoom applies it.
        currentZoom += zoomAmount;
        if (currentZoom <= 0)
        {
            currentZoom = 0;
        }
        else
        {
            buttonMinus.gameObject.SetActive(true);
        }

        if (currentZoom >= maxZoom)
        {
            buttonPlus.gameObject.SetActive(false);
            currentZoom = maxZoom;
        }
        SetZoom(currentZoom);

    }
    /// <summary>
    /// zoom indexes coverSizes, so it needs at least maxZoom + 1 entries; e.g. zoom 2 with the
    /// default sizes gives 364 x 206 cells. The arrows show or hide to match the ends of the range.
    /// </summary>
    void SetZoom(int zoom)
    {
        if (zoom <= 0)
        {
            buttonMinus.gameObject.SetActive(false);
        }
        else
        {
            buttonMinus.gameObject.SetActive(true);
        }
        if (zoom >= maxZoom)
        {
            buttonPlus.gameObject.SetActive(false);
        }
        else
        {
            buttonPlus.gameObject.SetActive(true);
        }

        // Saved on every change, so the next Start restores it.
        PlayerPrefs.SetInt("coversZoom", zoom);
        gridSongs.cellSize = coverSizes[zoom];
        gridFavoriteSongs.cellSize = coverSizes[zoom];

        StartCoroutine(WaitOneFrameThenRebuild());
    }

    IEnumerator WaitOneFrameThenRebuild()
    {
        yield return new WaitForEndOfFrame();

        LayoutRebuilder.ForceRebuildLayoutImmediate(gridSongs.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(gridSongs.transform.parent.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(gridFavoriteSongs.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(gridFavoriteSongs.transform.parent.GetComponent<RectTransform>());
    }

    void Start()
    {
        // Without hasZoomProperty, only the preview player is set up.
        if (hasZoomProperty)
        {
            if (PlayerPrefs.HasKey("coversZoom"))
            {
                StateDataController.menuZoom = PlayerPrefs.GetInt("coversZoom");
                SetZoom(StateDataController.menuZoom);
            }
            else
            {
                SetZoom(2);
            }
            buttonMinus.onClick.AddListener(() => ChangeZoom(-1));
            buttonPlus.onClick.AddListener(() => ChangeZoom(1));

            // Read after SetZoom has saved the value, so currentZoom matches the zoom just
            // applied.
            currentZoom = PlayerPrefs.GetInt("coversZoom", 2);
        }
        previewPlayerRect = previewPlayer.GetComponent<RectTransform>();

        MenuEvents.current.onPreviewPlay += PlayPreview;
    }

    private void OnDestroy()
    {
        MenuEvents.current.onPreviewPlay -= PlayPreview;
    }

    private void PlayPreview(bool isPreviewSearch, string songCodeName, Vector2 previewPosition)
    {
        // Previews from search are ignored here.
        if (!isPreviewSearch)
        {
            // Hidden while it is moved and clamped, then shown again.
            previewPlayer.SetActive(false);
            Vector3 newPosition = previewPosition;
            previewPlayer.transform.position = previewPosition;
            // sizeDelta is in canvas units; scaling by screen height over reference height gives
            // half extents in screen units, e.g. a 300 x 200 player on a 2160-high screen with a
            // 1080 reference gives 300 and 200.
            float realScale = Screen.height / canvas.referenceResolution.y;
            float width = (previewPlayerRect.sizeDelta.x / 2 * realScale);
            float height = (previewPlayerRect.sizeDelta.y / 2 * realScale);

            // At most one horizontal and one vertical correction apply; each moves the centre so
            // the player's edge touches the crossed limit.
            if (previewPlayerRect.position.x - width < limitPositionLeft.position.x) //Check left limit
            {
                newPosition = new Vector2(limitPositionLeft.position.x + width, previewPlayerRect.position.y);
            }
            else if (previewPlayerRect.position.x + width > limitPositionRight.position.x) //Check right limit
            {
                newPosition = new Vector2(limitPositionRight.position.x - width, previewPlayerRect.position.y);
            }

            if (previewPlayerRect.position.y + height > limitPositionTop.position.y) //Check top limit
            {
                // Keeps the x chosen above so a corner case corrects both axes.
                newPosition = new Vector2(newPosition.x, limitPositionTop.position.y - height);
            }
            else if (previewPlayerRect.position.y - height < limitPositionBottom.position.y) //Check bottom limit
            {
                newPosition = new Vector2(newPosition.x, limitPositionBottom.position.y + height);
            }

            previewPlayer.SetActive(true);
            previewPlayerRect.position = newPosition;
            previewPlayer.GetComponent<PreviewPlayerController>().SetSongInfo(songCodeName);
        }
    }
    private void OnEnable()
    {
        // The preview starts hidden each time the menu is enabled.
        previewPlayer.SetActive(false);
    }
}
