/*
 * Drives the end-of-song results screen. OnEnable resets every widget to hidden or empty and takes
 * the first entry of the game controller's sorted score ids as the winner. It then applies that
 * profile's colours and prepares the song info, avatar, gold-move icons and star tier.
 * DoAnimations must come after it, because its coroutine reads the winner card and starsCount that
 * OnEnable leaves behind. The coroutine fills the judgement bars, spawns stars along a spline,
 * shows the other players and saves every player's result through SaveSongStars and SaveData,
 * which share songNameSave and currentProfileSaveId. It ends with either a continue button or, in
 * non-stop shuffle, a countdown into the next song.
 */
using System.Collections;
using System.Collections.Generic;
using Coffee.UIEffects;
using DarkRift;
using DG.Tweening;
using EditorAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.UI;

/// <summary>
/// Implements IDataPersistance so that SaveData can write song results into the GameData of the
/// profile being saved.
/// </summary>
public class SongRecapController : MonoBehaviour, IDataPersistance
{
    /// <summary>
    /// Star holders currently placed on the spline, in spawn order; their count drives the cap in
    /// SpawnStar and the spacing in UpdateStarPositions.
    /// </summary>
    [SerializeField] List<GameObject> starList = new();
    /// <summary>
    /// Holders created when regular stars are swapped for superstar, megastar or ultrastar prefabs;
    /// they are kept so the next OnEnable can destroy them.
    /// </summary>
    [SerializeField] List<GameObject> specialStars = new List<GameObject>();

    /// <summary>
    /// Handle to the running recap coroutine, set by DoAnimations.
    /// </summary>
    IEnumerator animationRecap;

    [Header("Prefabs")]
    [SerializeField] GameObject finishMovePrefab;
    [SerializeField] GameObject goldMovePrefab;
    [SerializeField] GameObject goldMoveFailedPrefab;

    [Header("Objects")]
    [SerializeField] RectTransform glow_megastar;
    [SerializeField] GameObject highscoreTextObject;
    [SerializeField] GameObject yeahLabelObject;
    [SerializeField] GameObject goldMovesHolder;
    [SerializeField] GameObject notificationCheerPrefab;
    [SerializeField] GameObject notificationPanel;
    [SerializeField] AudioSource audioStarsSource;

    [Header("Bar Objects")]
    [SerializeField] GameObject bar_x;
    [SerializeField] GameObject bar_ok;
    [SerializeField] GameObject bar_good;
    [SerializeField] GameObject bar_super;
    [SerializeField] GameObject bar_perfect;
    [SerializeField] GameObject bar_great;
    [Header("Bars Fill")]
    [SerializeField] Image bar_x_fill;
    [SerializeField] Image bar_ok_fill;
    [SerializeField] Image bar_good_fill;
    [SerializeField] Image bar_super_fill;
    [SerializeField] Image bar_perfect_fill;
    [SerializeField] Image bar_great_fill;
    [Header("Step Counters")]
    [SerializeField] Transform step_counter_x;
    [SerializeField] Transform step_counter_ok;
    [SerializeField] Transform step_counter_good;
    [SerializeField] Transform step_counter_super;
    [SerializeField] Transform step_counter_perfect;
    [SerializeField] Transform step_counter_great;
    [Header("Texts")]
    [SerializeField] TextMeshProUGUI counter_x;
    [SerializeField] TextMeshProUGUI counter_ok;
    [SerializeField] TextMeshProUGUI counter_good;
    [SerializeField] TextMeshProUGUI counter_super;
    [SerializeField] TextMeshProUGUI counter_perfect;
    [SerializeField] TextMeshProUGUI counter_great;
    [SerializeField] TextMeshProUGUI score_text;
    [SerializeField] TextMeshProUGUI moves_text;
    [SerializeField] TextMeshProUGUI songname_text;
    [SerializeField] TextMeshProUGUI artistname_text;
    [SerializeField] TextMeshProUGUI playername_text;
    [SerializeField] TextMeshProUGUI playeralias_text;
    [Header("Stars and labels")]
    [SerializeField] GameObject label_superstar;
    [SerializeField] GameObject label_megastar;
    [SerializeField] GameObject label_ultrastar;
    [Header("Images")]
    [SerializeField] Image song_background;
    [SerializeField] Sprite starSprite;
    [SerializeField] Sprite superstarSprite;
    [SerializeField] Sprite megastarSprite;
    [SerializeField] Sprite ultrastarSprite;
    [SerializeField] GameObject[] playersRecap;

    [Header("Colors")]
    [SerializeField] ColorData currentColorData;
    [SerializeField] ParticleSystem particlesBackground;
    [SerializeField] ParticleSystem particlesLight;
    [SerializeField] Image imageColorBack;
    [SerializeField] Image imageLeftHalftone;
    [SerializeField] Image imageRightHalftone;
    [SerializeField] UIGradient gradientBack;
    [SerializeField] UIGradient gradientStripe;

    [SerializeField] GameObject button_continue;
    [SerializeField] GameObject button_next;
    [SerializeField] TextMeshProUGUI textStartTimer;

    [SerializeField] GameController gameController;
    [SerializeField] AudioSource audioSourceEffects;
    [SerializeField] AudioClip soundHover;
    [SerializeField] AudioClip soundCelebration;
    [SerializeField] AudioClip[] soundScore;
    /// <summary>
    /// Index into soundScore for the next bar sound. It is reset to zero in OnEnable and advanced
    /// once per shown bar, so soundScore needs a clip for each of up to six bars.
    /// </summary>
    int scoreSoundStep = 0;

    /// <summary>
    /// Card of the player at sortedScoresIds[0]; the score part of the animation sequence runs only
    /// when this is set.
    /// </summary>
    GameObject playerWinnerCardObject;

    [Header("Avatars")]
    [SerializeField] private Transform avatarHolder;

    [Header("Stars")]
    [SerializeField] private AudioClip specialStarSound;
    [SerializeField] private StarStyle currentStarStyle;
    /// <summary>
    /// Upper limit of regular stars on the spline and the divisor for their spacing along it.
    /// </summary>
    [SerializeField] private int maxStarSize;
    [SerializeField] private GameObject starPrefab;
    [SerializeField] private SplineContainer splineContainer; // Asigna la curva desde el inspector

    [SerializeField] private Transform starSpawnPoint;

    [SerializeField] GameObject menuController;

    /// <summary>
    /// True when the game controller reports at least one sorted score id; it chooses between the
    /// winner-card path and the selected-profile path in OnEnable.
    /// </summary>
    bool connectedPlayers;
    /// <summary>
    /// Star tier from 0 to 8, taken from the winner's score in OnEnable and consumed by
    /// DoAnimationSequence: 1 to 5 are regular stars, and 6, 7 and 8 are superstar, megastar and
    /// ultrastar.
    /// </summary>
    int starsCount;

    /// <summary>
    /// Song key used by SaveData. It is non-null only while SaveSongStars is looping, which keeps
    /// SaveData from writing song results during other saves.
    /// </summary>
    string songNameSave;
    /// <summary>
    /// Position in sortedScoresIds of the player whose profile is being saved, so SaveData can find
    /// the matching card.
    /// </summary>
    int currentProfileSaveId;

    /// <summary>
    /// Runs each time the results screen is shown and must finish before DoAnimations, since it
    /// resets everything the sequence animates in and sets up the winner and the star tier.
    /// </summary>
    private void OnEnable()
    {
        StateDataController.activity = "Finishing a song";
        StateDataController.activityDetails = "Song played: ";
        StateDataController.isPlayingSong = false;

        //INSTANTIATE RESULTS
        MenuEvents.current.DoShowCursor(true);
        scoreSoundStep = 0;

        //DESTROY OLD ICONS
        foreach (Transform child in goldMovesHolder.transform)
        {
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }

        //DESTROY OLD AVATARS
        int avatarCount = avatarHolder.transform.childCount;
        for (int i = 0; i < avatarCount; i++)
        {
            Destroy(avatarHolder.transform.GetChild(i).gameObject);
        }

        //SET ANIMATION FOR MEGASTAR
        glow_megastar.DOKill();
        DOTween.To(() => glow_megastar.transform.rotation.eulerAngles, x => glow_megastar.transform.rotation = Quaternion.Euler(x), new Vector3(0, 0, 360), 20f).SetEase(Ease.Linear).SetLoops(-1).SetTarget(glow_megastar);

        //SET INITIAL VALUES
        score_text.transform.localScale = new Vector2(0, 0);
        highscoreTextObject.transform.localScale = new Vector2(0, 0);

        label_superstar.transform.localScale = new Vector2(0, 0);
        label_megastar.transform.localScale = new Vector2(0, 0);
        label_ultrastar.transform.localScale = new Vector2(0, 0);
        yeahLabelObject.gameObject.SetActive(false);
        goldMovesHolder.gameObject.SetActive(false);
        moves_text.gameObject.SetActive(false);

        button_continue.gameObject.SetActive(false);
        button_next.gameObject.SetActive(false);

        // All bars are reactivated because the sequence hides the ones whose count was zero.
        bar_x.SetActive(true);
        bar_ok.SetActive(true);
        bar_good.SetActive(true);
        bar_super.SetActive(true);
        bar_perfect.SetActive(true);
        bar_great.SetActive(true);

        //CHECK IF CONNECTED PLAYERS
        if (gameController.sortedScoresIds.Length != 0)
        {
            connectedPlayers = true;
        }
        else
        {
            connectedPlayers = false;
        }

        //CHECK WHICH IS THE WINNER PLAYER
        if (connectedPlayers)
        {
            // The first sorted id is taken as the winner and its card is found through
            // playerCardIdById. If that id has no card, the winner card and colours are left
            // unchanged.
            if (gameController.playerCardIdById.TryGetValue(gameController.sortedScoresIds[0], out int index))
            {
                playerWinnerCardObject = gameController.playerCards[index];
                SetColor(gameController.sortedScoresIds[0]);
            }
        }
        else
        {
            //GET ID OF SELECTED PROFILE
            SetColor(StateDataController.selectedProfileId);
        }

        //INIT BAR VALUES
        bar_x_fill.fillAmount = 0;
        bar_ok_fill.fillAmount = 0;
        bar_good_fill.fillAmount = 0;
        bar_super_fill.fillAmount = 0;
        bar_perfect_fill.fillAmount = 0;
        bar_great_fill.fillAmount = 0;

        //INIT STARS
        foreach (GameObject star in starList)
        {
            Destroy(star);
        }
        starList.Clear();
        foreach (GameObject star in specialStars)
        {
            Destroy(star);
        }
        specialStars.Clear();

        step_counter_x.localScale = new Vector2(0, 0);
        step_counter_ok.localScale = new Vector2(0, 0);
        step_counter_good.localScale = new Vector2(0, 0);
        step_counter_super.localScale = new Vector2(0, 0);
        step_counter_perfect.localScale = new Vector2(0, 0);
        step_counter_great.localScale = new Vector2(0, 0);

        label_superstar.SetActive(false);
        label_megastar.SetActive(false);
        label_ultrastar.SetActive(false);
        highscoreTextObject.SetActive(false);

        //INIT PLAYERS RECAP OTHER CARDS
        foreach (GameObject player in playersRecap)
        {
            // Null entries are skipped. Index 0 is not filled by the sequence, whose loop over
            // other players starts at index 1.
            if (player != null)
            {
                player.SetActive(false);
                player.transform.localScale = new Vector2(0, 0);
            }
        }

        //GET SONG INFORMATION
        StateDataController.songs.TryGetValue(gameController.GetSongName(), out Song song);
        if (song != null)
        {
            songname_text.text = song.name;
            artistname_text.text = song.artist;
            // The background is keyed by the song's code name, not its display name.
            SetBackgroundPortal(song.codeName);
        }

        //GET PERFORMANCE
        if (connectedPlayers)
        {
            playername_text.text = playerWinnerCardObject.GetComponent<PlayerCardController>().GetPlayerName();

            // The alias id names a MenuUnlockable asset under GameData/Aliases; its title is
            // shown, or an empty string if no asset loads.
            MenuUnlockable playerUnlockable = (Resources.Load<MenuUnlockable>("GameData/Aliases" + "/" + playerWinnerCardObject.GetComponent<PlayerCardController>().GetPlayerAlias()));
            string playerAliasString = playerUnlockable != null ? playerUnlockable.title : "";
            playeralias_text.text = playerAliasString;

            // The avatar comes from the winner's profile data, which must exist in
            // profilesGameData for this id. A missing avatar prefab falls back to a fixed default
            // prefab.
            StateDataController.profilesGameData.TryGetValue(playerWinnerCardObject.GetComponent<PlayerCardController>().GetPlayerId(), out GameData gameData);
            string avatarName = gameData.avatarName;
            GameObject avatarCreated = Resources.Load<GameObject>("Sprites/Avatars/Prefabs" + "/" + avatarName);
            if (avatarCreated != null)
            {
                Instantiate(avatarCreated, avatarHolder);
            }
            else
            {
                Instantiate(Resources.Load<GameObject>("Sprites/Avatars/Prefabs" + "/" + "manedwulf"), avatarHolder);
            }

            // One icon is added per gold move, in order: the success prefab for true and the
            // failed prefab for false. For example, {true, false, true} gives gold, failed, gold.
            bool[] goldMoves = playerWinnerCardObject.GetComponent<PlayerCardController>().GetGoldMoves();
            int finishMove = playerWinnerCardObject.GetComponent<PlayerCardController>().GetFinishMove();
            for (int i = 0; i < goldMoves.Length; i++)
            {
                if (goldMoves[i] == true)
                {
                    //INSTANTIATE GOLDEN STEP
                    Instantiate(goldMovePrefab, goldMovesHolder.transform);
                }
                else
                {
                    //INSTANTIATE FAILED GOLDEN STEP
                    Instantiate(goldMoveFailedPrefab, goldMovesHolder.transform);
                }
            }

            //INSTANTIATE GOLDEN STEP
            if (finishMove == 1)
            {
                Instantiate(finishMovePrefab, goldMovesHolder.transform);
            }

            int score = playerWinnerCardObject.GetComponent<PlayerCardController>().GetScore("score");

            // Same ladder as GetStarsCount: below 10000, each 2000 points adds a star, so 7500
            // falls in 6000–7999 and gives 3. From 10000 up, the PlayerCardController thresholds
            // pick 5, 6, 7 or 8.
            if (score < 2000)
            {
                starsCount = 0;
            }
            else if (score >= 2000 && score < 4000)
            {
                starsCount = 1;
            }
            else if (score >= 4000 && score < 6000)
            {
                starsCount = 2;
            }
            else if (score >= 6000 && score < 8000)
            {
                starsCount = 3;
            }
            else if (score >= 8000 && score < 10000)
            {
                starsCount = 4;
            }
            else if (score >= 10000 && score < PlayerCardController._superstarScore)
            {
                starsCount = 5;
            }
            else if (score >= PlayerCardController._superstarScore && score < PlayerCardController._megastarScore)
            {
                starsCount = 6;
            }
            else if (score >= PlayerCardController._megastarScore && score < PlayerCardController._ultrastarScore)
            {
                starsCount = 7;
            }
            else if (score >= PlayerCardController._ultrastarScore)
            {
                starsCount = 8;
            }
        }
        else
        {
            // Without player cards, the name and avatar come from the current game data with the
            // same avatar fallback; gold moves and the star tier are not set on this path.
            playername_text.text = StateDataController.currentGameData.playerName;
            string avatarName = StateDataController.currentGameData.avatarName;
            GameObject avatarCreated = Resources.Load<GameObject>("Sprites/Avatars/Prefabs" + "/" + avatarName);

            if (avatarCreated != null)
            {
                Instantiate(avatarCreated, avatarHolder);
            }
            else
            {
                Instantiate(Resources.Load<GameObject>("Sprites/Avatars/Prefabs" + "/" + "manedwulf"), avatarHolder);
            }
        }
    }

    /// <summary>
    /// Entry point for the recap animation; the coroutine is kept in animationRecap.
    /// </summary>
    public void DoAnimations()
    {
        animationRecap = DoAnimationSequence();
        StartCoroutine(animationRecap);
    }

    /// <summary>
    /// Plays the recap step by step with WaitForSeconds pauses. Saving, mojo and score submission
    /// happen only inside the winner branch, while the celebration sound, buttons, cache cleanup
    /// and idle animation run either way.
    /// </summary>
    IEnumerator DoAnimationSequence()
    {
        int totalStarsAwarded = 0;
        //SET PLAYER VALUES
        if (playerWinnerCardObject != null)
        {
            int score = playerWinnerCardObject.GetComponent<PlayerCardController>().GetScore("score");
            int countX = playerWinnerCardObject.GetComponent<PlayerCardController>().GetScore("x");
            int countOk = playerWinnerCardObject.GetComponent<PlayerCardController>().GetScore("ok");
            int countGood = playerWinnerCardObject.GetComponent<PlayerCardController>().GetScore("good");
            int countSuper = playerWinnerCardObject.GetComponent<PlayerCardController>().GetScore("super");
            int countPerfect = playerWinnerCardObject.GetComponent<PlayerCardController>().GetScore("perfect");
            int countGreat = playerWinnerCardObject.GetComponent<PlayerCardController>().GetScore("great");
            int moveCount = playerWinnerCardObject.GetComponent<PlayerCardController>().GetScore("moves");

            // Pixels per move: the parent width of the bar row divided by the total moves, so a
            // bar covering every move spans the whole row. For example, a width of 600 and 40
            // moves give 15, and 12 perfects make a 180-pixel bar.
            float scale = (bar_x.transform.parent.GetComponent<RectTransform>().sizeDelta.x) / moveCount;

            //ANIMATION RUNNING
            GameEvents.current.DoAvatarAnimation("look-score");

            //SET PARAMETERS
            score_text.text = score.ToString();
            counter_x.text = countX.ToString();
            counter_ok.text = countOk.ToString();
            counter_good.text = countGood.ToString();
            counter_super.text = countSuper.ToString();
            counter_perfect.text = countPerfect.ToString();
            counter_great.text = countGreat.ToString();

            // Reads, for example, "/40 moves".
            moves_text.text = "/" + moveCount + " moves";

            bar_x.GetComponent<LayoutElement>().preferredWidth = scale * countX;
            bar_ok.GetComponent<LayoutElement>().preferredWidth = scale * countOk;
            bar_good.GetComponent<LayoutElement>().preferredWidth = scale * countGood;
            bar_super.GetComponent<LayoutElement>().preferredWidth = scale * countSuper;
            bar_perfect.GetComponent<LayoutElement>().preferredWidth = scale * countPerfect;
            bar_great.GetComponent<LayoutElement>().preferredWidth = scale * countGreat;

            //START ANIMATIONS
            score_text.transform.DOScale(1, 0.7f).SetEase(Ease.OutBack);
            yeahLabelObject.gameObject.SetActive(true);
            goldMovesHolder.gameObject.SetActive(true);
            moves_text.gameObject.SetActive(true);

            //CHECK IF LAYOUT IS NEEDED
            if (countX <= 0)
            {
                bar_x.SetActive(false);
            }
            if (countOk <= 0)
            {
                bar_ok.SetActive(false);
            }
            if (countGood <= 0)
            {
                bar_good.SetActive(false);
            }
            if (countSuper <= 0)
            {
                bar_super.SetActive(false);
            }
            if (countPerfect <= 0)
            {
                bar_perfect.SetActive(false);
            }
            if (countGreat <= 0)
            {
                bar_great.SetActive(false);
            }

            // Each shown bar fills over 0.5 s while its counter pops in and the next score sound
            // plays, then waits 0.65 s. Bars therefore appear one at a time in the order x, ok,
            // good, super, perfect, great.
            if (countX > 0)
            {
                bar_x_fill.DOFillAmount(1, 0.5f);
                MakeScoreSound(scoreSoundStep);
                scoreSoundStep++;
                step_counter_x.DOScale(1, 0.5f).SetEase(Ease.OutBack);
                yield return new WaitForSeconds(0.65f);
            }

            if (countOk > 0)
            {
                bar_ok_fill.DOFillAmount(1, 0.5f);
                MakeScoreSound(scoreSoundStep);
                scoreSoundStep++;
                step_counter_ok.DOScale(1, 0.5f).SetEase(Ease.OutBack);
                yield return new WaitForSeconds(0.65f);
            }

            if (countGood > 0)
            {
                bar_good_fill.DOFillAmount(1, 0.5f);
                MakeScoreSound(scoreSoundStep);
                scoreSoundStep++;
                step_counter_good.DOScale(1, 0.5f).SetEase(Ease.OutBack);
                yield return new WaitForSeconds(0.65f);
            }

            if (countSuper > 0)
            {
                bar_super_fill.DOFillAmount(1, 0.5f);
                MakeScoreSound(scoreSoundStep);
                scoreSoundStep++;
                step_counter_super.DOScale(1, 0.5f).SetEase(Ease.OutBack);
                yield return new WaitForSeconds(0.65f);
            }

            if (countPerfect > 0)
            {
                bar_perfect_fill.DOFillAmount(1, 0.5f);
                MakeScoreSound(scoreSoundStep);
                scoreSoundStep++;
                step_counter_perfect.DOScale(1, 0.5f).SetEase(Ease.OutBack);
                yield return new WaitForSeconds(0.65f);
            }

            if (countGreat > 0)
            {
                bar_great_fill.DOFillAmount(1, 0.5f);
                MakeScoreSound(scoreSoundStep);
                scoreSoundStep++;
                step_counter_great.DOScale(1, 0.5f).SetEase(Ease.OutBack);
                yield return new WaitForSeconds(0.65f);
            }

            //GET STAR STYLE FROM PROFILE, CATCH RECAPDEMO
            string currentStarStyleName = StateDataController.currentGameData.starStyle;
            StarStyle starStyleLoad = Resources.Load<StarStyle>("Customization/StarStyles/" + currentStarStyleName);

            if (starStyleLoad != null)
            {
                currentStarStyle = starStyleLoad;
            }
            else
            {
                currentStarStyle = Resources.Load<StarStyle>("Customization/StarStyles/" + "jdnext");
            }

            //INSTANTIATE STAR PREFABS
            for (int i = 0; i < starsCount; i++)
            {
                int starNumber = i + 1;
                if (starNumber <= 5)
                {
                    switch (starNumber)
                    {
                        //1 star
                        case 1:
                            audioStarsSource.PlayOneShot(currentStarStyle.star1);
                            break;

                        //2 stars
                        case 2:
                            audioStarsSource.PlayOneShot(currentStarStyle.star2);
                            break;

                        //3 stars
                        case 3:
                            audioStarsSource.PlayOneShot(currentStarStyle.star3);
                            break;

                        //4 stars
                        case 4:
                            audioStarsSource.PlayOneShot(currentStarStyle.star4);
                            break;

                        //5 stars
                        case 5:
                            audioStarsSource.PlayOneShot(currentStarStyle.star5);
                            break;
                    }
                    SpawnStar();
                    yield return new WaitForSeconds(0.3f);
                }
            }
            //INSTANTIATE SPECIAL STAR
            if (starsCount > 5)
            {
                // Tiers above five pause once more and play the special sound. Every regular star
                // holder is then replaced by a new holder with the same parent, position and
                // rotation that carries the special prefab. The old holder is destroyed and the
                // new one tracked in specialStars.
                yield return new WaitForSeconds(0.3f);
                audioStarsSource.PlayOneShot(specialStarSound);
                switch (starsCount)
                {
                    //superstar
                    case 6:
                        label_superstar.SetActive(true);
                        GameEvents.current.DoAvatarAnimation("celebrate");

                        foreach (var item in starList)
                        {
                            GameObject folder = new GameObject("SUPERSTAR");
                            folder.transform.parent = item.transform.parent;

                            folder.transform.position = item.transform.position;
                            folder.transform.rotation = item.transform.rotation;

                            Instantiate(currentStarStyle.superstar, folder.transform);
                            Destroy(item);
                            specialStars.Add(folder);
                        }
                        break;

                    //super megastar
                    case 7:
                        label_megastar.SetActive(true);
                        GameEvents.current.DoAvatarAnimation("celebrate");

                        foreach (var item in starList)
                        {
                            GameObject folder = new GameObject("MEGASTAR");
                            folder.transform.parent = item.transform.parent;

                            folder.transform.position = item.transform.position;
                            folder.transform.rotation = item.transform.rotation;

                            Instantiate(currentStarStyle.megastar, folder.transform);
                            Destroy(item);
                            specialStars.Add(folder);
                        }
                        break;

                    //ultrastar
                    case 8:
                        label_ultrastar.SetActive(true);
                        GameEvents.current.DoAvatarAnimation("celebrate");

                        foreach (var item in starList)
                        {
                            GameObject folder = new GameObject("ULTRASTAR");
                            folder.transform.parent = item.transform.parent;

                            folder.transform.position = item.transform.position;
                            folder.transform.rotation = item.transform.rotation;

                            Instantiate(currentStarStyle.ultrastar, folder.transform);
                            Destroy(item);
                            specialStars.Add(folder);
                        }
                        break;
                }
                // All three labels scale up, but only the one activated in the switch is visible.
                label_superstar.transform.DOScale(1, 0.7f).SetEase(Ease.OutBack);
                label_megastar.transform.DOScale(1, 0.7f).SetEase(Ease.OutBack);
                label_ultrastar.transform.DOScale(1, 0.7f).SetEase(Ease.OutBack);
            }

            yield return new WaitForSeconds(0.65f);
            //SHOW IF HIGHSCORE
            int currentHighScore = 0;
            // The top player's stored best is read before SaveSongStars runs two seconds later.
            // Read after the save, it would already hold this score once SaveData stored a new
            // best, and the comparison would fail.
            StateDataController.GetProfileGameData(gameController.sortedScoresIds[0]).justdance_songScores.TryGetValue(gameController.GetSongName(), out currentHighScore);
            if (score > currentHighScore)
            {
                highscoreTextObject.SetActive(true);
                highscoreTextObject.transform.DOScale(1, 0.7f).SetEase(Ease.OutBack);
            }

            //SHOW OTHER PLAYERS
            Sequence sequence = DOTween.Sequence();
            // The winner's tier counts toward the mojo total along with every other player's
            // stars.
            totalStarsAwarded += starsCount;
            // Other players start at rank index 1 and go into playersRecap at the same index,
            // shown as place i + 1. Appending to one sequence makes their cards pop in one after
            // another. playersRecap needs at least as many entries as there are sorted ids.
            for (int i = 1; i < gameController.sortedScoresIds.Length; i++)
            {
                if (gameController.playerCardIdById.TryGetValue(gameController.sortedScoresIds[i], out int index))
                {
                    GameObject playerCard = gameController.playerCards[index];
                    playersRecap[i].GetComponent<PlayerCardRecapController>().SetPlayerCard(playerCard, i + 1, gameController.GetSongName());
                    playersRecap[i].SetActive(true);
                    sequence.Append(playersRecap[i].transform.DOScale(1, 0.7f).SetEase(Ease.OutBack));
                    int stars = GetStarsCount(playerCard.GetComponent<PlayerCardController>().GetScore("score"));
                    totalStarsAwarded += stars;
                }
            }

            //WAIT TO UPDATE DATA
            yield return new WaitForSeconds(2f);
            // Saves every ranked player's profile, then restores the local profile.
            SaveSongStars();

            // Mojo gained is the sum of all players' star tiers; for example, a winner with 7 and
            // others with 3 and 5 give 15.
            MenuEvents.current.DoAddMojo(totalStarsAwarded);

            //SUBMIT WEEKLY SCORE
            if (DBManager.shareScores)
            {
                // Submission runs as its own coroutine, so the recap goes on without waiting. Only
                // a success shows the cheer notification; an error is only logged.
                StartCoroutine(GameDataManager.instance.SubmitScoreCoroutine(
                    gameController.GetSongName(),
                    score,
                    onSuccess: (result) => 
                    {
                        ShowNotificationCheer();
                    },
                    onError: (error) => 
                    {
                        Debug.LogWarning($"[SongRecap] Score submission failed: {error}");
                    }
                ));
            }

        }

        //CELEBRATION SOUND
        audioSourceEffects.clip = soundCelebration;
        audioSourceEffects.Play();

        //SHOW BUTTONS
        if (StateDataController.selectedActivity == EnumIds.Activity.NonStopShuffle)
        {
            // The finished song is recorded as played. While the played count differs from the
            // total song count, a five-second countdown leads to the next song; once they match,
            // the list ends with the continue button.
            StateDataController.nonStopShufflePlayed.Add(gameController.GetSongName());
            if (StateDataController.nonStopShufflePlayed.Count != StateDataController.songs.Count)
            {
                button_continue.gameObject.SetActive(false);
                button_next.gameObject.SetActive(true);
                StartCoroutine(RunTimer());
            }
            else
            {
                textStartTimer.text = "Song List Finished!";
                button_continue.gameObject.SetActive(true);
                button_next.gameObject.SetActive(false);
            }
        }
        else
        {
            // Outside shuffle, the timer text is cleared and only continue is shown.
            textStartTimer.text = "";
            button_continue.gameObject.SetActive(true);
        }

        //DELETE CACHE FILES
        GlobalFunctions.DeleteCacheFiles();

        //ANIMATION IDLE
        GameEvents.current.DoAvatarAnimation("idle");
    }

    /// <summary>
    /// Counts down from 5 to 1 once a second, updating the text and playing the AudioSource on the
    /// timer object at each tick. After five seconds it clears the text and starts the next song.
    /// </summary>
    IEnumerator RunTimer()
    {
        int countdownSeconds = 5;
        for (int i = countdownSeconds; i > 0; i--)
        {
            if (textStartTimer != null)
            {
                textStartTimer.text = "Next Song in " + i + "s";
                textStartTimer.gameObject.GetComponent<AudioSource>().Play();
            }
            yield return new WaitForSeconds(1f);
        }
        textStartTimer.text = "";
        NextSong();
    }

    /// <summary>
    /// Starts another non-stop shuffle round; both the countdown and the next button wired in Start
    /// use it.
    /// </summary>
    void NextSong()
    {
        //START NON-STOP SHUFFLE
        MenuEvents.current.DoStartActivity(EnumIds.Activity.NonStopShuffle);
    }

    /// <summary>
    /// Maps a score to a star tier from 0 to 8 with the same ladder as OnEnable and SaveData. It
    /// relies on the three PlayerCardController thresholds being above 10000 and increasing. For
    /// example, 1999 gives 0 and 2000 gives 1.
    /// </summary>
    int GetStarsCount(int score)
    {
        int starsCount = 0;
        if (score < 2000)
        {
            starsCount = 0;
        }
        else if (score >= 2000 && score < 4000)
        {
            starsCount = 1;
        }
        else if (score >= 4000 && score < 6000)
        {
            starsCount = 2;
        }
        else if (score >= 6000 && score < 8000)
        {
            starsCount = 3;
        }
        else if (score >= 8000 && score < 10000)
        {
            starsCount = 4;
        }
        else if (score >= 10000 && score < PlayerCardController._superstarScore)
        {
            starsCount = 5;
        }
        else if (score >= PlayerCardController._superstarScore && score < PlayerCardController._megastarScore)
        {
            starsCount = 6;
        }
        else if (score >= PlayerCardController._megastarScore && score < PlayerCardController._ultrastarScore)
        {
            starsCount = 7;
        }
        else if (score >= PlayerCardController._ultrastarScore)
        {
            starsCount = 8;
        }

        return starsCount;
    }

    /// <summary>
    /// Adds a cheer notification under notificationPanel; the score submission success callback
    /// calls it.
    /// </summary>
    public void ShowNotificationCheer()
    {
        GameObject notificationComponent = Instantiate(notificationCheerPrefab, notificationPanel.transform);
        NotificationDownloadComponent notificationInfo = notificationComponent.GetComponent<NotificationDownloadComponent>();
        notificationInfo.SetNotificationText("You are now the Dancer of the Week!");
        notificationInfo.SetNotificationType(NotificationDownloadComponent.NotificationType.Cheer);
    }

    /// <summary>
    /// Setting the clip and calling Play replaces whatever the effects source was playing; step
    /// must be a valid index into soundScore.
    /// </summary>
    void MakeScoreSound(int step)
    {
        audioSourceEffects.clip = soundScore[step];
        audioSourceEffects.Play();
    }

    /// <summary>
    /// Sets the results background from the song's code name. The sprite becomes null if that code
    /// name has no entry in songCodeNameToAssetBundle.
    /// </summary>
    public void SetBackgroundPortal(string songName)
    {
        song_background.sprite = CheckResource(songName, "_background");
        Debug.Log("Image set for: " + songName);
    }

    /// <summary>
    /// Looks up songName + resource, such as a code name plus "_background", in the song's asset
    /// bundle. When the bundle entry is null it loads from the song's zip instead, which needs a
    /// path in songCodeNameToZipPath. A missing sprite falls back to the default map resource, and
    /// an unregistered song returns null.
    /// </summary>
    private Sprite CheckResource(string songName, string resource)
    {
        Sprite sprite = null;
        if (StateDataController.songCodeNameToAssetBundle.ContainsKey(songName)
            && StateDataController.songCodeNameToAssetBundle.TryGetValue(songName, out AssetBundle assetBundle))
        {
            sprite = assetBundle == null
                ? StateDataController.LoadSpriteFromZip(StateDataController.songCodeNameToZipPath[songName], songName + resource)
                : assetBundle.LoadAsset<Sprite>(songName + resource);

            if (sprite == null)
            {
                sprite = Resources.Load<Sprite>("Maps" + "/" + "default" + "/" + "default" + resource);
            }
        }

        return sprite;
    }

    //UPDATE COLORS

    void ChangeMenuColor()
    {
        // The particle main module is a struct, but its setters write through to the particle
        // system, so assigning on the copy takes effect. The contrast colour paints the background
        // particles and back image; the general colour paints the light particles and both
        // halftones.
        var mainParticle = particlesBackground.main;
        mainParticle.startColor = currentColorData.contrast;

        var mainParticle2 = particlesLight.main;
        mainParticle2.startColor = currentColorData.general;

        imageColorBack.color = currentColorData.contrast;

        imageLeftHalftone.color = currentColorData.general;
        imageRightHalftone.color = currentColorData.general;

        // The stripe takes the main gradient pair and the back takes the secondary pair.
        gradientStripe.m_color1 = currentColorData.gadientMainBright;
        gradientStripe.m_color2 = currentColorData.gadientMainDark;

        gradientBack.m_color1 = currentColorData.gadientSecondaryBright;
        gradientBack.m_color2 = currentColorData.gadientSecondaryDark;
    }

    /// <summary>
    /// Loads the ColorData asset named by the profile's colour, falling back to a fixed default
    /// asset, then repaints the screen. The id must have an entry in profilesGameData.
    /// </summary>
    void SetColor(string playerId)
    {
        StateDataController.profilesGameData.TryGetValue(playerId, out GameData profileData);
        string currentColor = profileData.color;

        ColorData colorLoad = Resources.Load<ColorData>("Customization/Colors/" + currentColor);
        if (colorLoad != null)
        {
            currentColorData = colorLoad;
        }
        else
        {
            currentColorData = Resources.Load<ColorData>("Customization/Colors/" + "golden");
        }

        ChangeMenuColor();
    }

    // ManageStarPlacement

    [Button] public void SpawnStar()
    {
        Debug.Log("SPAWNING STAR");
        // The Button attribute also lets this run from the inspector. At maxStarSize the call does
        // nothing. Each star gets an empty holder with a RectTransform under starSpawnPoint, so
        // UpdateStarPositions can tween the holder while the prefab inside keeps a fixed 1.33
        // scale.
        if (starList.Count < maxStarSize)
        {
            GameObject folder = new GameObject("STAR");
            folder.transform.parent = starSpawnPoint;

            folder.transform.position = starSpawnPoint.transform.position;
            folder.AddComponent<RectTransform>();
            var star = Instantiate(currentStarStyle.star, folder.transform);
            star.transform.localScale = new Vector3(1.33f,1.33f,1.33f);
            starList.Add(folder);
            UpdateStarPositions();
        }
    }

    /// <summary>
    /// Centres the stars around the middle of the spline (t = 0.5), spaced 1 / maxStarSize apart,
    /// and tweens each holder there over 0.25 s, so existing stars slide aside when a new one
    /// arrives. For example, maxStarSize 5 with three stars gives spacing 0.2 and t = 0.3, 0.5,
    /// 0.7; five stars span 0.1 to 0.9.
    /// </summary>
    private void UpdateStarPositions()
    {
        if (starList.Count == 0) return;

        float spacing = 1f / maxStarSize;
        float startPos = 0.5f - (starList.Count - 1) * spacing / 2;

        Spline spline = splineContainer.Spline;

        for (int i = 0; i < starList.Count; i++)
        {
            float t = startPos + i * spacing;
            // The evaluated position is in the spline's local space and is used directly as the
            // anchored position, of which DOAnchorPos keeps only x and y. The tangent and up
            // vector give each star the curve's orientation at t.
            Vector3 position = spline.EvaluatePosition(t);
            Vector3 forward = spline.EvaluateTangent(t);
            Vector3 up = spline.EvaluateUpVector(t);

            // Calcula la rotación con LookRotation
            Quaternion rotation = Quaternion.LookRotation(up, -Vector3.Cross(up, forward).normalized);

            starList[i].GetComponent<RectTransform>().DOAnchorPos(position, 0.25f);
            starList[i].transform.DOLocalRotateQuaternion(rotation, 0.25f);
        }
    }


    /// <summary>
    /// Fills the GameData of the profile being saved. It acts only while SaveSongStars has set
    /// songNameSave and currentProfileSaveId; otherwise it returns without touching data.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        //SET SCORE
        int stars = 0;
        if (songNameSave == null)
        {
            return;
        }
        // If the card lookup fails, only playedSongs is incremented.
        if (gameController.playerCardIdById.TryGetValue(gameController.sortedScoresIds[currentProfileSaveId], out int index))
        {
            GameObject playerCardObject = gameController.playerCards[index];
            int score = playerCardObject.GetComponent<PlayerCardController>().GetScore("score");

            int currentHighScore = 0;
            // Stored best for this song, or 0 when there is none.
            if (data.justdance_songScores.ContainsKey(songNameSave))
            {
                currentHighScore = data.justdance_songScores[songNameSave];
            }
            Debug.Log("SAVED SCORE: " + currentHighScore);

            // Star tier from the same ladder as GetStarsCount.
            if (score < 2000)
            {
                stars = 0;
            }
            else if (score >= 2000 && score < 4000)
            {
                stars = 1;
            }
            else if (score >= 4000 && score < 6000)
            {
                stars = 2;
            }
            else if (score >= 6000 && score < 8000)
            {
                stars = 3;
            }
            else if (score >= 8000 && score < 10000)
            {
                stars = 4;
            }
            else if (score >= 10000 && score < PlayerCardController._superstarScore)
            {
                stars = 5;
            }
            else if (score >= PlayerCardController._superstarScore && score < PlayerCardController._megastarScore)
            {
                stars = 6;
            }
            else if (score >= PlayerCardController._megastarScore && score < PlayerCardController._ultrastarScore)
            {
                stars = 7;
            }
            else if (score >= PlayerCardController._ultrastarScore)
            {
                stars = 8;
            }
            // Stars earned grow only by the improvement over the stars stored for this song, even
            // when the score is not a new best. With 3 saved, a tier of 5 adds 2 and a tier of 2
            // adds 0.
            data.justdance_songStars.TryGetValue(songNameSave, out int savedStars);
            data.starsEarned += Mathf.Max(0, stars - savedStars);
            // Score, stars, judgement counts, gold moves and finish move are rewritten only on a
            // new best. Removing each key first keeps Add from meeting an existing key.
            if (score > currentHighScore)
            {
                Debug.Log("SAVING NEW SCORE: " + score);

                if (data.justdance_songScores.ContainsKey(songNameSave))
                {
                    data.justdance_songScores.Remove(songNameSave);
                }
                data.justdance_songScores.Add(songNameSave, score);

                if (data.justdance_songStars.ContainsKey(songNameSave))
                {
                    data.justdance_songStars.Remove(songNameSave);
                }
                data.justdance_songStars.Add(songNameSave, stars);


                //SET PERFORMANCE
                string performanceSave = playerCardObject.GetComponent<PlayerCardController>().GetScore("x") + "." + playerCardObject.GetComponent<PlayerCardController>().GetScore("ok") + "." + playerCardObject.GetComponent<PlayerCardController>().GetScore("good") + "." + playerCardObject.GetComponent<PlayerCardController>().GetScore("super") + "." + playerCardObject.GetComponent<PlayerCardController>().GetScore("perfect") + "." + playerCardObject.GetComponent<PlayerCardController>().GetScore("great");

                // Judgement counts are stored dot-joined in the order x, ok, good, super, perfect,
                // great, for example "2.5.10.8.12.3".
                if (data.justdance_songPerformance.ContainsKey(songNameSave))
                {
                    data.justdance_songPerformance.Remove(songNameSave);
                }
                data.justdance_songPerformance.Add(songNameSave, performanceSave);

                //SET GOLD MOVES
                string savegoldData = "";
                // Each gold move becomes "1" or "0" followed by a dot, for example {true, false,
                // true} gives "1.0.1." and then "1.0.1" once the trailing dot is cut; no moves
                // give an empty string.
                bool[] goldMoves = playerCardObject.GetComponent<PlayerCardController>().GetGoldMoves();
                for (int j = 0; j < goldMoves.Length; j++)
                {
                    if (goldMoves[j] == true)
                    {
                        savegoldData = savegoldData + "1" + ".";
                    }
                    else if (goldMoves[j] == false)
                    {
                        savegoldData = savegoldData + "0" + ".";
                    }
                }
                if (savegoldData.Length > 0)
                {
                    savegoldData = savegoldData.Substring(0, savegoldData.Length - 1);
                }

                if (data.justdance_goldPerformance.ContainsKey(songNameSave))
                {
                    data.justdance_goldPerformance.Remove(songNameSave);
                }
                data.justdance_goldPerformance.Add(songNameSave, savegoldData);

                //SET FINISH MOVE
                int finishMove = playerCardObject.GetComponent<PlayerCardController>().GetFinishMove();

                // On a new best the old finish entry is always cleared, and a new one is stored
                // only when the card reports something other than -1.
                if (data.justdance_finishPerformance.ContainsKey(songNameSave))
                {
                    data.justdance_finishPerformance.Remove(songNameSave);
                }
                if (finishMove != -1)
                {
                    data.justdance_finishPerformance.Add(songNameSave, finishMove);
                }
            }
        }
        // Counts one play per saved profile whenever songNameSave is set.
        data.playedSongs++;
    }

    /// <summary>
    /// Buttons are wired once here rather than in OnEnable, so showing the screen again does not
    /// add duplicate listeners.
    /// </summary>
    private void Start()
    {
        button_continue.GetComponent<Button>().onClick.AddListener(Continue);
        button_next.GetComponent<Button>().onClick.AddListener(NextSong);
    }

    /// <summary>
    /// Hands control back to the menu flow and reopens the last menu.
    /// </summary>
    void Continue()
    {
        MenuEvents.current.DoContinue();
        menuController.GetComponent<MenusController>().OpenLastMenu();
    }

    /// <summary>
    /// Switches the selected profile to each ranked player in turn and saves, so SaveData writes
    /// each player's result into that player's own data. songNameSave is cleared afterwards so
    /// later saves skip song results, and the local profile id taken at the start is restored.
    /// </summary>
    public void SaveSongStars()
    {
        string localPlayerId = StateDataController.selectedProfileId;
        songNameSave = gameController.GetSongName();
        Debug.Log("Starting savings");
        for (int i = 0; i < gameController.sortedScoresIds.Length; i++)
        {
            Debug.Log("Saving id:" + i);
            // SaveData reads this index to find the card of the profile being saved.
            currentProfileSaveId = i;

            //CHECK IF HIGH SCORE
            int score = 0;
            if (gameController.playerCardIdById.TryGetValue(gameController.sortedScoresIds[i], out int index))
            {
                score = gameController.playerCards[index].GetComponent<PlayerCardController>().GetScore("score");
            }
            //SET NEW ID
            DataPersistanceManager.instance.ChangeSelectedProfileId(gameController.sortedScoresIds[i]);

            //CHECK IF HIGHSCORE
            int currentHighScore = 0;
            // Read after the profile switch, so the best score compared belongs to this player.
            // The comparison only logs; SaveData makes the actual decision again.
            DataPersistanceManager.instance.GetCurrentGameData().justdance_songScores.TryGetValue(songNameSave, out currentHighScore);
            if (score > currentHighScore)
            {
                Debug.Log("New High Score, saving");
            }
            else
            {
                Debug.Log("No high score");
            }
            DataPersistanceManager.instance.SaveGame();
        }
        songNameSave = null;

        //ENABLE PROFILE AGAIN
        DataPersistanceManager.instance.ChangeSelectedProfileId(localPlayerId);
    }

    /// <summary>
    /// Nothing is loaded; the method exists to satisfy IDataPersistance.
    /// </summary>
    public void LoadData(GameData data)
    {
    }
}
