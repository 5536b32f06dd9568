/*
 * Filters the grid of song covers by a search text. Each edit to the input field closes any open
 * preview and restarts a one-second countdown. When the countdown runs out, every cover whose song
 * tags contain the text is shown and the rest are hidden. The match count goes into a localization
 * token, and the layout is rebuilt at the end of the frame so the grid reflows. A query queued in
 * shared state is applied when the menu opens, and the menu scales in and out as it opens and
 * closes.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using Lean.Localization;
using System.Collections;

public class SearchbarController : MonoBehaviour
{
    [Header("Loacalization")]
    [SerializeField] GameObject songCoverPrefab;
    [Header("Loacalization")]
    [SerializeField] GameObject songsHolder;
    [Header("Loacalization")]
    [SerializeField] GameObject inputText;
    [Header("Loacalization")]
    [SerializeField] GameObject menuSectionSongs;
    [Header("Loacalization")]
    [SerializeField] GameObject previewPlayer;
    [SerializeField] TextMeshProUGUI textResult;
    [SerializeField] LeanToken tokenResults;
    [SerializeField] Button closeMenu;
    [SerializeField] private Button background;
    /// <summary>
    /// Holds the latest text and the seconds left before it is searched. FixedUpdate counts the
    /// delay down.
    /// </summary>
    string textInput = "";
    float delay = 0;

    void Start()
    {
        inputText.GetComponent<TMP_InputField>().onValueChanged.AddListener(SearchByText);
        inputText.GetComponent<TMP_InputField>().onSelect.AddListener(DisablePlayer);
        closeMenu.onClick.AddListener(CloseMenu);
        background.onClick.AddListener(CloseMenu);
    }

    public void OpenMenu()
    {
        this.gameObject.SetActive(true);
    }

    void OnEnable()
    {
        LeanLocalization.UpdateTranslations();
        MenuEvents.current.OnCloseSeachMenu += CloseMenu;
        // A pending query is copied into the field, searched and then cleared, so it is applied
        // only once. The search itself still waits for the one-second delay.
        if (StateDataController.seachQueue != "")
        {
            inputText.GetComponent<TMP_InputField>().text = StateDataController.seachQueue;
            SearchByText(inputText.GetComponent<TMP_InputField>().text);
            StateDataController.seachQueue = "";
        }
        transform.localScale = Vector2.zero;
        // SetUpdate(true) runs the tween on unscaled time, so it plays even when the time scale is
        // zero.
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutQuint).SetUpdate(true);
        StartCoroutine(WaitOneFrameThenRebuild());
    }

    private void OnDisable()
    {
        MenuEvents.current.OnCloseSeachMenu -= CloseMenu;
    }
    void CloseMenu()
    {
        transform.DOScale(0, 0.3f).SetEase(Ease.OutQuint).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }

    void SearchByText(string text)
    {
        MenuEvents.current.DoClosePreview();
        textInput = text;
        // Each change resets the delay to one second. Typing "abc" with 0.2s gaps therefore
        // searches only once, a second after the last key.
        delay = 1f;



    }

    void DisablePlayer(string arg)
    {
        MenuEvents.current.DoClosePreview();
    }

    void FixedUpdate()
    {
        if (delay > 0)
        {
            delay -= Time.fixedDeltaTime;
            if (delay <= 0)
            {
                ShowSongCovers(textInput);

            }
        }

    }
    /// <summary>
    /// Matching is a case-insensitive substring test on the tags. An empty text matches every song,
    /// because IndexOf with an empty string returns 0. Only covers in the shared search list are
    /// shown or hidden.
    /// </summary>
    void ShowSongCovers(string text)
    {

        List<string> matchingNames = StateDataController.songs
            .Where(data => data.Value.tags.IndexOf(text, System.StringComparison.CurrentCultureIgnoreCase) > -1)
           .OrderBy(data => data.Value.name) // Ordenamos por el nombre de la canción (Value.name)
           .Select(data => data.Key) // Seleccionamos solo el código de la canción (Key)
           .ToList();
        List<GameObject> songsToShow = StateDataController.searchSongs.Where(cover => matchingNames.Contains(cover.GetComponent<ButtonSongInfoSetter>().songCodeName)).ToList();


        List<string> notMatchingNames = StateDataController.songs
            .Where(data => data.Value.tags.IndexOf(text, System.StringComparison.CurrentCultureIgnoreCase) == -1)
           .OrderBy(data => data.Value.name) // Ordenamos por el nombre de la canción (Value.name)
           .Select(data => data.Key) // Seleccionamos solo el código de la canción (Key)
           .ToList();
        List<GameObject> songsToHide = StateDataController.searchSongs.Where(cover => notMatchingNames.Contains(cover.GetComponent<ButtonSongInfoSetter>().songCodeName)).ToList();

        foreach (GameObject song in songsToShow)
        {
            song.gameObject.SetActive(true);
        }

        foreach (GameObject song in songsToHide)
        {
            song.gameObject.SetActive(false);
        }

        StartCoroutine(WaitOneFrameThenRebuild());


        tokenResults.SetValue(songsToShow.Count);
        LeanLocalization.UpdateTranslations();
    }

    private IEnumerator WaitOneFrameThenRebuild()
    {
        // Waits until the end of the frame so the activation changes are in place before both
        // layouts are rebuilt.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(songsHolder.GetComponent<RectTransform>());
        LayoutRebuilder.ForceRebuildLayoutImmediate(menuSectionSongs.GetComponent<RectTransform>());


    }
}
