/*
 * Coach choice button that SetCoachData fills and DoSpawnAnimation then animates in. SetCoachData
 * loads the coach portrait and background sprites for a song, stores the coach id and target
 * scale, and colors the difficulty tag gradient by level. OnDisable resets the scale to zero,
 * moves the background to the horizontal screen centre at 18% of screen height, and kills the
 * spawn sequence, so the next spawn grows from nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ButtonCoach : MonoBehaviour
{

    [SerializeField]
    Image coachImage;
    [SerializeField]
    Image backgroundImage;
    [SerializeField]
    TextMeshProUGUI coachNameText;
    [SerializeField]
    TextMeshProUGUI difficultyText;
    [SerializeField]
    UIGradient difficultyTag;
    public float buttonSize = 1;
    int coachId;
    Sequence spawnCoach;
    /// <summary>
    /// Call this after SetCoachData, because buttonSize is read when the sequence is built. With a
    /// size of 0.8, the button eases from its current scale up to 0.8 over one second.
    /// </summary>
    public void DoSpawnAnimation()
    {
        spawnCoach = DOTween.Sequence();
        spawnCoach.Append(transform.DOScale(buttonSize, 1f).SetEase(Ease.OutExpo)); 
    }

    private void OnDisable() {
        backgroundImage.gameObject.transform.position = new Vector3(Screen.width / 2f, Screen.height * 0.18f);
        transform.localScale = new Vector3(0,0,0);
        spawnCoach.Kill();
    }

    private void OnDestroy() {
        spawnCoach.Kill();
    }

    public int GetCoachId()
    {
        return coachId;
    }

    public void SetCoachData(string songName, int coachNumber, string coachName, int coachDifficulty, int id, float size)
    {
        coachImage.sprite = CheckResource(songName, "_coach_" + coachNumber);
        backgroundImage.sprite = CheckResource(songName, "_background");
        coachNameText.text = coachName;
        coachId = id;
        buttonSize = size;
        Color color1 = Color.white;
        Color color2 = Color.gray;
        // Difficulty -1 hides the tag and keeps the white/gray defaults. Values 0 to 3 set the
        // label text and a two-color gradient. Any other value leaves the text unchanged with
        // white/gray colors.
        switch(coachDifficulty)
        {
            case -1:
                difficultyTag.gameObject.SetActive(false);
                break;
            case 0:
                color1 = new Color(39 / 255f, 200 / 255f,91/255f);
                color2 = new Color(42 / 255f, 118 / 255f,59/255f);
                difficultyText.text = "Easy";
                break;
            case 1:
                color1 = new Color(255 / 255f, 213 / 255f,0);
                color2 = new Color(202 / 255f, 0.611f,22/255f);
                difficultyText.text = "Medium";
                break;
            case 2:
                color1 = new Color(253 / 255f, 0.462f,0);
                color2 = new Color(200 / 255f, 71 / 255f,12/255f);
                difficultyText.text = "Hard";
                break;
            case 3:
                color1 = new Color(219 / 255f, 77 / 255f,41/255f);
                color2 = new Color(178 / 255f, 57 / 255f,48/255f);
                difficultyText.text = "Extreme";
                break;
        }

        Debug.Log("SET COLORS");
        difficultyTag.m_color1 = color1;
        difficultyTag.m_color2 = color2;
    }

    /// <summary>
    /// Returns null when the song has no entry in songCodeNameToAssetBundle. A null bundle means
    /// the sprite is read from the song's zip path instead. If neither source yields it, the
    /// default is loaded from Resources with the same suffix; for song "abc" and "_coach_1", the
    /// asset is "abc_coach_1" and the fallback is "Maps/default/default_coach_1".
    /// </summary>
    private Sprite CheckResource(string songName, string resource){
        Sprite returnSprite = null;
        AssetBundle assetBundle;
        if(StateDataController.songCodeNameToAssetBundle.ContainsKey(songName)){
            if (StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out assetBundle))
            {
                returnSprite = assetBundle == null? StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songName], songName + resource) : assetBundle.LoadAsset<Sprite>(songName + resource);
                if(returnSprite == null){
                    returnSprite = Resources.Load<Sprite>("Maps/default/default" + resource);
                }
            }
        }

        return returnSprite;
    }
}
