/*
 * Acts as a tab switcher for the customization screen. Each of the eight buttons passes a string
 * key to ShowMenu. ShowMenu turns off all eight panels, then activates the one whose key matches.
 * Re-enabling the component returns the view to the player-info panel, so the last tab chosen is
 * not kept between visits.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class MenuCustomization : MonoBehaviour
{
    [SerializeField]
    private Button buttonPlayerInfo;
    [SerializeField]
    private Button buttonAliases;
    [SerializeField]
    private Button buttonColors;
    [SerializeField]
    private Button buttonAvatars;
    [SerializeField]
    private Button buttonBackgrounds;
    [SerializeField]
    private Button buttonScoringEffects;
    [SerializeField]
    private Button buttonStarStyles;
    [SerializeField]
    private Button buttonMenuTracks;

    [SerializeField]
    private GameObject panelPlayerInfo;
    [SerializeField]
    private GameObject panelAliases;
    [SerializeField]
    private GameObject panelColors;
    [SerializeField]
    private GameObject panelAvatars;
    [SerializeField]
    private GameObject panelBackgrounds;
    [SerializeField]
    private GameObject panelScoringEffects;
    [SerializeField]
    private GameObject panelStarStyles;
    [SerializeField]
    private GameObject panelMenuTracks;

    // Start is called before the first frame update
    private void Start()
    {
        // Listeners are added in Start, which runs once per component lifetime. Disabling and
        // re-enabling the menu therefore never registers duplicate handlers. Each lambda only
        // forwards its fixed key, so clicking Colors runs ShowMenu("colors").
        buttonPlayerInfo.onClick.AddListener(() =>
        {
            ShowMenu("player-info");
        });

        buttonAliases.onClick.AddListener(() =>
        {
            ShowMenu("aliases");
        });

        buttonColors.onClick.AddListener(() =>
        {
            ShowMenu("colors");
        });

        buttonAvatars.onClick.AddListener(() =>
        {
            ShowMenu("avatars");
        });

        buttonBackgrounds.onClick.AddListener(() =>
        {
            ShowMenu("backgrounds");
        });

        buttonScoringEffects.onClick.AddListener(() =>
        {
            ShowMenu("scoring-effects");
        });

        buttonStarStyles.onClick.AddListener(() =>
        {
            ShowMenu("star-styles");
        });

        buttonMenuTracks.onClick.AddListener(() =>
        {
            ShowMenu("menu-tracks");
        });
    }

    /// <summary>
    /// Panels are switched by string key. A key that matches no case leaves every panel hidden,
    /// because the switch has no default branch.
    /// </summary>
    private void ShowMenu(string menu)
    {
        // Hide all panels
        panelPlayerInfo.SetActive(false);
        panelAliases.SetActive(false);
        panelColors.SetActive(false);
        panelAvatars.SetActive(false);
        panelBackgrounds.SetActive(false);
        panelScoringEffects.SetActive(false);
        panelStarStyles.SetActive(false);
        panelMenuTracks.SetActive(false);

        // Show active menu
        switch (menu)
        {
            case "player-info":
                panelPlayerInfo.SetActive(true);
                break;
            case "aliases":
                panelAliases.SetActive(true);
                break;
            case "colors":
                panelColors.SetActive(true);
                break;
            case "avatars":
                panelAvatars.SetActive(true);
                break;
            case "backgrounds":
                panelBackgrounds.SetActive(true);
                break;
            case "scoring-effects":
                panelScoringEffects.SetActive(true);
                break;
            case "star-styles":
                panelStarStyles.SetActive(true);
                break;
            case "menu-tracks":
                panelMenuTracks.SetActive(true);
                break;
        }
    }

    private void OnEnable()
    {
        // Reset menu shown
        ShowMenu("player-info");
    }
}
