/*
 * Fills one song cover tile. It loads the cover sprite from the song's asset bundle, or from a zip
 * when the bundle entry is null, and uses a default cover when neither yields a sprite. The
 * difficulty bars light up cumulatively. The star sprite comes from the current profile's saved
 * star count for the song. Showing or hiding the play button tweens its scale and marks the
 * ButtonCover as selected or not.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
public class CoverInfoSetter : MonoBehaviour
{

    [SerializeField]
    string songCodeName;
    [SerializeField]
    Image coverImage;
    
    [SerializeField]
    Image starsImage;
    [SerializeField]
    int coverId;

    [SerializeField]
    Transform buttonPlay;
    [SerializeField]
    GameObject[] difficultyBar = new GameObject[4];
    [SerializeField]
    ButtonCover buttonCover;

    /// <summary>
    /// This keeps its last value between calls, because it is only reassigned when at least one
    /// profile exists.
    /// </summary>
    int stars;

    void Start()
    {
        
    }

    /// <summary>
    /// Refreshing on enable makes stars earned since the tile was last shown appear.
    /// </summary>
    void OnEnable(){
        SetStars();   
    }

    /// <summary>
    /// The sprite name is the song name plus "_cover", for example "songA_cover".
    /// </summary>
    public void SetCoverImage(string songName)
    {

        FindAssetsInBundle(songName, "_cover");
       
    }
    public void ShowPlayButton(){
        buttonPlay.DOScale(1f,0.4f).SetEase(Ease.OutBack).SetAutoKill();
        buttonCover.SetSelected(true);
    }

    public void HidePlayButton(){
        buttonPlay.DOScale(0f,0.4f).SetEase(Ease.InBack).SetAutoKill();
        buttonCover.SetSelected(false);
    }

    void FindAssetsInBundle(string songName, string resourceTypeName){
        
        if(StateDataController.songCodeNameToAssetBundle.ContainsKey(songName)){
            if(StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out var bundle)){
            // A null bundle entry means the song is stored as a zip. The zip path is looked up
            // under the same song name.
            var selectedCover  = bundle != null ? bundle.LoadAsset<Sprite>(songName+resourceTypeName) : StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songName], songName+resourceTypeName);
            if(selectedCover != null){
                coverImage.sprite=selectedCover;
            
             return;
            }
            // A song that is known but has no cover sprite falls back to the default cover.
            coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
            }
       
        }else{
            coverImage.sprite = Resources.Load<Sprite>("Maps/default/default_cover");
        }
        
    }

    public void SetCodeNameSong(string name)
    {
        songCodeName = name;
        SetStars();
    }

    public string GetSongName()
    {
        return songCodeName;
    }

    /// <summary>
    /// A difficulty from 0 to 3 activates bars 0 through that index, so 2 lights bars 0, 1 and 2.
    /// Bars are only switched on, never off, and other values change nothing.
    /// </summary>
    public void SetCoverDifficulty(int difficulty)
    {
        switch(difficulty){
            case 0:
            difficultyBar[0].SetActive(true);
            break;
            case 1:
            difficultyBar[0].SetActive(true);
            difficultyBar[1].SetActive(true);
            break;
              case 2:
            difficultyBar[0].SetActive(true);
            difficultyBar[1].SetActive(true);
            difficultyBar[2].SetActive(true);
            break;
              case 3:
            difficultyBar[0].SetActive(true);
            difficultyBar[1].SetActive(true);
            difficultyBar[2].SetActive(true);
            difficultyBar[3].SetActive(true);
            break;
            default:
            break;
        }
    }

    public void SetCoverId(int id)
    {
        coverId = id;
    }

    public int GetCoverId()
    {
        return coverId;
    }

    public void SetStars()
    {
        // With no profiles, stars keeps its previous value. A song missing from the dictionary
        // sets it to 0 through TryGetValue.
        if(DataPersistanceManager.instance.GetAllProfilesGameData().Count > 0){
            DataPersistanceManager.instance.GetCurrentGameData().justdance_songStars.TryGetValue(songCodeName, out stars);
        }
        // The star count is appended after "stars_0", so 3 loads "stars_03". A count with no
        // matching sprite falls back to "stars_00".
        var spriteToLoad = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_0" + stars.ToString());
        if(spriteToLoad != null){
            starsImage.sprite = spriteToLoad;
            return;
        }
        starsImage.sprite = Resources.Load<Sprite>("Sprites/HUD/ui/stars/stars_00");
    }
}
