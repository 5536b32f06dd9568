/*
 * Drives one player's dancer card. It loads the player's profile look and scoring setup, walks the
 * song's move timeline each frame to hand due moves to the detector for the player's controller,
 * and turns scoring results into points, tallies, stars and labels. SetPlayerInfo sets playerId,
 * coach, move counts and pointsPerMove, so it has to run before scoring. Update advances two
 * cursors, beatIterator over beats and moveTimeIterator over move data. ScorePoints is subscribed
 * only for mobile controllers; it receives results for every player and keeps only those matching
 * playerId. Event subscriptions are paired: Start with OnDestroy, and OnEnable with OnDisable.
 */
using System;
using System.Collections;
using DG.Tweening;
using Movements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCardController : MonoBehaviour
{   
    [Header("Card Info")]
    [SerializeField] private string playerId;
    [SerializeField] private string controllerType = "";
    [SerializeField] private TMP_Text textPlayerName;
    [SerializeField] private Image imageAvatar;
    [SerializeField] private Image imageBackground;
    [SerializeField] private Image imageGlow;
    [SerializeField] private Image imageDevice;
    [SerializeField] private Sprite spritePhone;
    [SerializeField] private Sprite spriteJoycon;
    [SerializeField] private UIGradient gradientLeft;
    [SerializeField] private UIGradient gradientRight;
    [SerializeField] private ColorData currentColorData;
    [SerializeField] private Coffee.UIEffects.UIEffect dotPatternEffect;
    [SerializeField] private GameObject feedbackPivot;
    [SerializeField] private GameObject crownObject;
    [SerializeField] private float score;
    [SerializeField] private float pointsPerMove;
    /// <summary>
    /// Entry i is the score at which CreateNewStar runs with starNumber i: 2000-point steps for the
    /// five regular stars, then the superstar, megastar and ultrastar marks. Entry 0 is zero, so
    /// the first result always advances starNumber from 0 to 1 without drawing a star.
    /// </summary>
    private int[] starScore = {0, 2000, 4000, 6000, 8000, 10000, _superstarScore, _megastarScore, _ultrastarScore};
    public GameObject superstarLabelPrefab;
    public GameObject megastarLabelPrefab;
    public GameObject ultrastarLabelPrefab;
    public GameObject labelPlaceholder;
    public GameObject scorePosition;
    public GameObject[] starPosition;
    
    int starNumber;
    /// <summary>
    /// These counts start at 1 until SetPlayerInfo replaces them with the song's totals.
    /// </summary>
    int goldMoves = 1;
    int finishMoves = 1;
    int shakeMoves = 1;
    int totalMoves = 1;
    [SerializeField] int receivedMovementIterator = -1;
    /// <summary>
    /// Holds one entry per gold-move result in the order received, true for a hit and false for a
    /// miss. It starts empty and grows in ScorePoints.
    /// </summary>
    [SerializeField] bool[] goldMovesReached = new bool[0];
    /// <summary>
    /// Stays -1 until a finish-move result (type 14) arrives, then becomes 1.
    /// </summary>
    [SerializeField] public int finishMoveReached = -1;
    private string playerAlias = "";
    
    [Header("Card Animations")]
    [SerializeField] private Transform avatarTransform;

    [Header("Scoring")]
    public const int _maxScore = 13333;
    public const int _superstarScore = 11000;
    public const int _megastarScore = 12000;
    public const int _ultrastarScore = 13000;
    
    int countYeah = 0;
    int countGreat = 0;
    int countPerfect = 0;
    int countSuper = 0;
    int countGood = 0;
    int countOk = 0;
    int countX = 0;
    public int countMoves;

    [SerializeField] private double elapsedSongTime;
    private MotionDataReader motionDataReader;
    private int beatIterator;
    private bool isInDevMode;
    public int currentScore;
    private bool hasConnectedDevice;
    [SerializeField] private GameObject shakeLabelPrefab;
    [SerializeField] private GameObject freestyleLabelPrefab;
    [SerializeField] private GameObject finishPerfectLabelPrefab;
    [SerializeField] private int moveTimeIterator;
    [SerializeField] private int movementBeatIterator;
    private double latency = 0.3f;
    [SerializeField] private string selectedCoach;
    [SerializeField] private ScoringStyle currentScoringStyle;
    [SerializeField] private StarStyle currentStarStyle;

    public MovementMotionData bufferMovement;
    private AudioSource audioSource;
    private double previousTimeMovement;
    private bool previousTimeSet;
    private double defaultMovementDuration;
    /// <summary>
    /// Set by SetScoreTier so that the dev-mode random roll in Update does not replace the forced
    /// currentScore. ScorePoints clears it.
    /// </summary>
    private bool overwriteScore;
    private double referenceLatencyTime;

    public GameObject GetFeedbackPivot(){
        return feedbackPivot;
    }

    /// <summary>
    /// Maps a tally key to its counter. "score" returns the floored running score; any other key
    /// returns 0, and countYeah has no key.
    /// </summary>
    public int GetScore(string typeScore){
        switch (typeScore)
        {
            case "x":
            return countX;
            case "ok":
            return countOk;
            case "good":
            return countGood;
            case "super":
            return countSuper;
            case "perfect":
            return countPerfect;
            case "great":
            return countGreat;
            case "moves":
            return countMoves;
            case "score":
            return Mathf.FloorToInt(score);
            default:
            return 0;
        }
    }

    public bool[] GetGoldMoves(){
        return goldMovesReached;
    }

    public int GetFinishMove(){
        return finishMoveReached;
    }

    /// <summary>
    /// Adds the points to the float score and broadcasts the floored total with this card's
    /// playerId. The cap to _maxScore is applied separately in ScorePoints.
    /// </summary>
    public void AddScoreToPlayer(float points){
        score+=points;
        GameEvents.current.DoScorePoints(playerId, Mathf.FloorToInt(score));
    }
    void ScoreDev(int points){
        AddScoreToPlayer(points);
     }

    /// <summary>
    /// Hooks the global game events once per card lifetime. ScorePoints listens only when
    /// controllerType is "mobile", and OnDestroy checks the same condition before unhooking it. The
    /// method also caches the MotionDataReader and AudioSource from the same GameObject.
    /// </summary>
    void Start(){
        GameEvents.current.onScorePoints += ScoreDev;
        GameEvents.current.onSetLeaderScore+= ShowCrown;
        GameEvents.current.onSetScoreTier += SetScoreTier; 
        if (controllerType == "mobile") {
            MenuEvents.current.onScorePoints+= ScorePoints;
        }
        motionDataReader = GetComponent<MotionDataReader>();
        audioSource = GetComponent<AudioSource>();
    }
    /// <summary>
    /// Each enable pops the card in from zero scale to full size over 0.7 s with an overshoot ease.
    /// The beat handler is attached only while the card is enabled.
    /// </summary>
    void OnEnable(){
        transform.localScale = new Vector3(0, 0, 0);
        transform.DOScale(1f, .7f).SetEase(Ease.OutBack);
        GameEvents.current.onBeat += onBeat;
    }

    void OnDestroy()
    {
        GameEvents.current.onScorePoints -= ScoreDev;
        GameEvents.current.onSetLeaderScore-= ShowCrown;
        GameEvents.current.onSetScoreTier -= SetScoreTier;
         if (controllerType == "mobile") {
        MenuEvents.current.onScorePoints -= ScorePoints;
        }
    }

    void OnDisable()
    {
        GameEvents.current.onBeat -= onBeat;
    }

    /// <summary>
    /// Loads the player's profile data and cosmetic assets, then derives the scoring setup for the
    /// current song and coach.
    /// </summary>
    public void SetPlayerInfo(string playerId)
    {
        this.playerId = playerId;
        // This is two beats in seconds, used when a move has no duration: at 120 BPM, 60/120*2 = 1
        // s.
        defaultMovementDuration = 60d / StateDataController.currentSongBpm * 2d;
        

        GameData data;
        
        DataPersistanceManager.instance.GetAllProfilesGameData().TryGetValue(playerId, out data);
        textPlayerName.text = data.playerName;
        this.playerAlias = data.alias;
        string avatarName = data.avatarName;
        string color =data.color;
        string background =data.backgroundName;
        string feedbackStyle = data.feedbackStyle;
        string starStyle = data.starStyle;
        

        // Each cosmetic asset is loaded from Resources by the profile's name and falls back to a
        // fixed default asset when the load returns null.
        Sprite avatarSprite = Resources.Load<Sprite>("Sprites/Avatar Profiles/"+avatarName);
        if(avatarSprite != null){
            imageAvatar.sprite = avatarSprite;
        } else {
            imageAvatar.sprite = Resources.Load<Sprite>("Sprites/Avatar Profiles/default");
        }
        Sprite backgroundSprite = Resources.Load<Sprite>("Backgrounds/"+background+"/"+background+"_icon");
        if(backgroundSprite != null) {
            imageBackground.sprite = backgroundSprite;
        } else {
            imageBackground.sprite = Resources.Load<Sprite>("Backgrounds/wulfgdl/wulfgdl_icon");
        }
        ColorData spriteColorData = Resources.Load<ColorData>("Customization/Colors/"+color);
        if(spriteColorData != null){
            currentColorData = spriteColorData;
        } else {
            currentColorData = Resources.Load<ColorData>("Customization/Colors/"+"golden");
        }

        // The dot pattern takes the dark gradient color at 75% opacity.
        dotPatternEffect.transitionColor = new Color(currentColorData.gadientMainDark.r,currentColorData.gadientMainDark.g,currentColorData.gadientMainDark.b,0.75f) ;

        gradientLeft.m_color1 = currentColorData.gadientMainDark;
        gradientLeft.m_color2 = currentColorData.gadientMainBright;
        // Toggling enabled off and on runs the gradient component's disable and enable callbacks
        // after its colors are set.
        gradientLeft.enabled =false;
        gradientLeft.enabled =true;

        gradientRight.m_color1 = currentColorData.gadientMainDark;
        gradientRight.m_color2 = currentColorData.gadientMainBright;
        gradientRight.enabled =false;
        gradientRight.enabled =true;

        Sprite glowSprite = Resources.Load<Sprite>("Sprites/Dancer Cards/Glow Sprites/"+color);
        if(glowSprite != null){
            imageGlow.sprite = glowSprite;
        } else {
             imageGlow.sprite = Resources.Load<Sprite>("Sprites/Dancer Cards/Glow Sprites/golden");
        }

        ScoringStyle feedbackStyleObject =Resources.Load<ScoringStyle>("Customization/ScoringStyles/"+feedbackStyle);
        if(feedbackStyleObject != null) {
            currentScoringStyle = feedbackStyleObject;
        } else  {
            currentScoringStyle = Resources.Load<ScoringStyle>("Customization/ScoringStyles/"+"legacy");
        }
        StarStyle starStyleObject =Resources.Load<StarStyle>("Customization/StarStyles/"+starStyle);
        if(starStyleObject!= null) {
            this.currentStarStyle = starStyleObject;
        } else {
            this.currentStarStyle = Resources.Load<StarStyle>("Customization/StarStyles/"+"jdnext");
        }
        // If there is no entry for this player, selectedCoach keeps its serialized value.
        if(StateDataController.selectedCoachByPlayerId.ContainsKey(playerId)){
            selectedCoach = StateDataController.selectedCoachByPlayerId[playerId].coachId.ToString();
        }

        GetComponent<MotionDataReader>().SetSongToLoad(StateDataController.songNameCode, selectedCoach);  
        
        Song song;
        StateDataController.songs.TryGetValue(StateDataController.songNameCode, out song);

        this.isInDevMode = StateDataController.devMode;
        // If selectedCoach does not parse, selectedCoachId is 0 and the first coach's move count
        // is used.
        Int32.TryParse(selectedCoach, out int selectedCoachId);
        totalMoves = song.movesCount[selectedCoachId];
        // These counts are read after SetSongToLoad, once the reader has been given the song and
        // coach.
        goldMoves = GetComponent<MotionDataReader>().GetTotalGoldMoves();
        finishMoves = GetComponent<MotionDataReader>().GetTotalFinishMoves();
        shakeMoves = GetComponent<MotionDataReader>().GetTotalShakeMoves();
         // Weights each move type (ordinary moves 1, gold and finish 5, shake 2) and splits
         // _maxScore over that weighted count. Example: 100 moves with 4 gold, 1 finish and 2
         // shake give 93 + 20 + 5 + 4 = 122, so pointsPerMove is 13333 / 122 ≈ 109.3.
         pointsPerMove = (float)_maxScore/(totalMoves-goldMoves-finishMoves-shakeMoves+goldMoves*5+finishMoves*5+shakeMoves*2);
    }

    public string GetPlayerName(){
        return textPlayerName.text;
    }
    public string GetPlayerAlias(){
        return this.playerAlias;
    }

    /// <summary>
    /// Plays the visual and sound step for the current starNumber. For 1–5 it slides star slots to
    /// new X anchors, plays that tier's clip and places a new star in slot starNumber-1. For
    /// example, at 3, slots 0 and 1 move to ±35, slot 3 moves to 17, and the star lands in slot 2.
    /// Any value outside 1–8 does nothing.
    /// </summary>
    public void CreateNewStar()
    {
        switch (starNumber)
        {
            case 1:
                starPosition[1].GetComponent<RectTransform>().DOAnchorPosX(17, .5f);
                audioSource.clip=currentStarStyle.star1;
                audioSource.Play();
                break;
            case 2:
                starPosition[0].GetComponent<RectTransform>().DOAnchorPosX(-17, .5f);
                audioSource.clip=currentStarStyle.star2;
                audioSource.Play();
                break;
            case 3:
                starPosition[0].GetComponent<RectTransform>().DOAnchorPosX(-35, .5f);
                starPosition[1].GetComponent<RectTransform>().DOAnchorPosX(35, .5f);
                starPosition[3].GetComponent<RectTransform>().DOAnchorPosX(17, .5f);
                audioSource.clip=currentStarStyle.star3;
                audioSource.Play();
                break;
            case 4:
                starPosition[0].GetComponent<RectTransform>().DOAnchorPosX(-53, .5f);
                starPosition[1].GetComponent<RectTransform>().DOAnchorPosX(53, .5f);
                starPosition[2].GetComponent<RectTransform>().DOAnchorPosX(-17, .5f);
                audioSource.clip=currentStarStyle.star4;
                audioSource.Play();
                break;
                case 5:
                starPosition[0].GetComponent<RectTransform>().DOAnchorPosX(-71, .5f);
                starPosition[1].GetComponent<RectTransform>().DOAnchorPosX(71, .5f);
                starPosition[2].GetComponent<RectTransform>().DOAnchorPosX(-35, .5f);
                starPosition[3].GetComponent<RectTransform>().DOAnchorPosX(35, .5f);
                audioSource.clip=currentStarStyle.star5;
                audioSource.Play();
                break;
            default:
                break;
        }
        switch (starNumber)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
                GameObject star = Instantiate(currentStarStyle.star, starPosition[starNumber-1].transform);
                star.transform.SetParent(starPosition[starNumber-1].transform, false);
                break;
            // Tiers 6–8 read child 0 of all five slots, so each slot must already hold a star.
            // That child is destroyed and replaced with the tier's variant, then the tier label
            // and clip follow.
            case 6:
                for (int i = 0; i<5;i++) {
                    Destroy(starPosition[i].transform.GetChild(0).gameObject);
                    GameObject superstar = Instantiate(currentStarStyle.superstar, starPosition[i].transform);
                    superstar.transform.SetParent(starPosition[i].transform, false);
                }
                GameObject label = Instantiate(superstarLabelPrefab, labelPlaceholder.transform);
                    label.transform.SetParent(labelPlaceholder.transform, false);
                audioSource.clip=currentStarStyle.star6;
                audioSource.Play();
                break;
                case 7:
                for (int i = 0; i<5;i++) {
                    Destroy(starPosition[i].transform.GetChild(0).gameObject);
                    GameObject megastar = Instantiate(currentStarStyle.megastar, starPosition[i].transform);
                    megastar.transform.SetParent(starPosition[i].transform, false);
                }
                GameObject labelMega = Instantiate(megastarLabelPrefab, labelPlaceholder.transform);
                    labelMega.transform.SetParent(labelPlaceholder.transform, false);
                audioSource.clip=currentStarStyle.star7;
                audioSource.Play();
                break;
                case 8:
                for (int i = 0; i<5;i++) {
                    Destroy(starPosition[i].transform.GetChild(0).gameObject);
                    GameObject ultrastar = Instantiate(currentStarStyle.ultrastar, starPosition[i].transform);
                    ultrastar.transform.SetParent(starPosition[i].transform, false);
                }
                GameObject labelUltra = Instantiate(ultrastarLabelPrefab, labelPlaceholder.transform);
                    labelUltra.transform.SetParent(labelPlaceholder.transform, false);
                audioSource.clip=currentStarStyle.star8;
                audioSource.Play();
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Each frame syncs song time, evaluates any buffered movement whose window has ended, then
    /// handles at most one due beat.
    /// </summary>
    void Update()
    {   
        this.elapsedSongTime = StateDataController.elapsedSongTime;
        if(StateDataController.connectedPlayers.Contains(playerId)){
            hasConnectedDevice = true;
        } else {
            hasConnectedDevice=false;
        }

        // The buffered move is evaluated once its time plus duration has passed, with 1 ms of
        // slack. It is then cleared so it is evaluated only once.
        if(bufferMovement != null && elapsedSongTime >= bufferMovement.movementTime + bufferMovement.duration-0.001f){
            GetComponent<MobileMovementDetector>().EvaluateMovement(bufferMovement.motion, bufferMovement.punchTime, bufferMovement.type);
            bufferMovement = null;
        }
        
        // Stops once every beat has been processed.
        if(motionDataReader.jdMotionData.beatTimes.Length <= beatIterator){
            return;
        }
        Movement nextMove = motionDataReader.GetMovementByIteration(beatIterator);

        // Nothing happens until the song reaches the next beat's time.
        if(elapsedSongTime >= nextMove.beatTime){
            // Dev mode scores without a device: gold beats get currentScore 5 and others get a
            // random tier. The beat is then skipped without sending move data.
            if(isInDevMode) {
                if(nextMove.movementType == "gold"){
                    this.currentScore = 5;
                    } else {
                        int variableScore;
                        if(textPlayerName.text == "Maned Zennero"){
                            variableScore = UnityEngine.Random.Range(9, 25);
                        } else {
                            // Random.Range with ints excludes the max, so the roll is 0–24. It
                            // maps to tiers with odds of 1/25 for 0, 1/25 for 1, 2/25 for 2, 5/25
                            // for 3 and 16/25 for 4. The 9–24 range used for one player name
                            // always yields 4.
                            variableScore = UnityEngine.Random.Range(0, 25);
                            }
                        // A tier forced by SetScoreTier stays in place until ScorePoints clears
                        // overwriteScore.
                        if(!overwriteScore){
                            switch(variableScore) {
                                case 0:
                                    this.currentScore = 0;
                                    break;
                                case 1:
                                    this.currentScore = 1;
                                    break;
                                case 2:
                                case 3:
                                    this.currentScore = 2;
                                    break;                               
                                case 4:
                                case 5:
                                case 6:
                                case 7:
                                case 8:
                                    this.currentScore = 3;
                                    break;
                                case 9:
                                case 10:
                                case 11:
                                case 12:
                                case 13:
                                case 14:
                                case 15:
                                case 16:
                                case 17:
                                case 18:
                                case 19:
                                case 20:
                                case 21:
                                case 22:
                                case 23:
                                case 24:
                                    this.currentScore = 4;
                                    break;  
                                default:
                                    break;                                  
                            }  
                        }                        
                }
                beatIterator+=1;
                return;
            }
             // Move data has its own cursor, moveTimeIterator, separate from beatIterator. Both
             // advance together only when a move is sent.
             double movementTimeToSend = motionDataReader.GetMoveDataByIteration(moveTimeIterator).movementTime;
            if(elapsedSongTime>=movementTimeToSend){
                
                float movementAverageToSend = motionDataReader.GetMoveDataByIteration(moveTimeIterator).motionAverage;
                double punchTimeToSend = motionDataReader.GetMoveDataByIteration(moveTimeIterator).punchTime;
                double moveDuration = nextMove.duration;
                // A zero duration falls back to the two-beat default from SetPlayerInfo.
                if(moveDuration==0){
                    moveDuration = defaultMovementDuration;
                }
                // The punch time is sent as an offset from the movement's start. An unrecognized
                // controllerType sends nothing, but the cursors still advance.
                switch(controllerType){
                     case "mobile":
                        GetComponent<MobileMovementDetector>().CompareMovementData(movementTimeToSend, movementAverageToSend, punchTimeToSend-movementTimeToSend,nextMove.movementType, moveDuration);
                    break;
                    case "joycon":
                            GetComponent<JoyconMovementDetector>().CompareMovementData(movementAverageToSend, punchTimeToSend-movementTimeToSend,nextMove.movementType, moveDuration);    
                    break;
                    case "pc":
                        GetComponent<MouseMovementDetector>().CompareMovementData(movementAverageToSend, nextMove.movementType);
                    break;
                }
                // Shake and freestyle moves also get an on-card label bound to this player.
                switch(nextMove.movementType){
                    case "shake":
                    GameObject shakeLabel = Instantiate(shakeLabelPrefab, scorePosition.transform);
                    shakeLabel.GetComponent<ShakeMoveController>().SetPlayerId(playerId);
                    break;
                    case "freestyle":
                        GameObject maneLabel = Instantiate(freestyleLabelPrefab, scorePosition.transform);
                        maneLabel.GetComponent<FreestyleMoveController>().SetPlayerId(playerId);
                    break;
                }
                moveTimeIterator+=1;
                beatIterator+=1;
                // Clearing previousTimeSet re-arms the half-beat check below.
                previousTimeSet =false;
                }
            
            if(!previousTimeSet){
                // This point is half a beat before movementTimeToSend: at 120 BPM, 60/120/2 = 0.25
                // s earlier. Once the song passes it, a pc controller's mouse detector is reset,
                // and the flag stops this repeating until previousTimeSet is cleared again.
                previousTimeMovement = movementTimeToSend- 60d/StateDataController.currentSongBpm/2;
                if(elapsedSongTime>previousTimeMovement){
                    if(controllerType == "pc"){
                        GetComponent<MouseMovementDetector>().ResetMovement();
                    }
                    previousTimeSet = true;
                }
            }
        }
    }

    /// <summary>
    /// Waits referenceTime seconds of scaled game time, then stores Time.timeAsDouble in
    /// referenceLatencyTime.
    /// </summary>
    IEnumerator SetLatencyReference(double referenceTime){
        yield return new WaitForSeconds((float)referenceTime);
        referenceLatencyTime = Time.timeAsDouble;
    }

    /// <summary>
    /// Handles a scoring result broadcast for any player and ignores those for other ids. Types 1–4
    /// add a quarter, half, three quarters or all of pointsPerMove; 8 adds double, and 5 and 14 add
    /// five times. Types 0, 6, 7 and 9 add nothing, and every handled type except 7 counts one
    /// move.
    /// </summary>
    public void ScorePoints(int scoreType, string player){

        if(player!=playerId){
            return;
        }
                switch(scoreType)
                {
                    case 0: case 9:
                        this.countX+=1;
                        countMoves+=1;
                    break;
                    case 1:
                    this.AddScoreToPlayer(pointsPerMove/4);
                        this.countOk+=1;
                        countMoves+=1;
                    break;
                    case 2:
                    AddScoreToPlayer(pointsPerMove/2);
                        this.countGood+=1;
                        countMoves+=1;
                    break;
                    case 3:
                    AddScoreToPlayer(pointsPerMove/4*3);
                        this.countSuper+=1;
                        countMoves+=1;
                    break;
                    case 4:
                    AddScoreToPlayer(pointsPerMove);
                        this.countPerfect+=1;
                        countMoves+=1;
                    break;
                    case 8:
                    AddScoreToPlayer(pointsPerMove*2);
                        this.countGreat+=1;
                        countMoves+=1;
                    break;
                    case 14:
                    AddScoreToPlayer(pointsPerMove*5);
                        this.finishMoveReached=1;
                        countMoves+=1;
                        break;
                    case 5:
                        AddScoreToPlayer(pointsPerMove*5);
                        // Each gold result appends one slot. countYeah equals the old length, so
                        // it indexes the new last slot.
                        Array.Resize(ref goldMovesReached, goldMovesReached.Length + 1);
                        goldMovesReached[countYeah] = true;
                        this.countYeah+=1;
                        countMoves+=1;
                        break;
                    case 6:
                        Array.Resize(ref goldMovesReached, goldMovesReached.Length + 1);
                        goldMovesReached[countYeah] = false;
                        this.countYeah+=1;
                        countMoves+=1;
                    break;
                }
                // At most one tier is reached per result, even if the score jumps past several
                // thresholds. starNumber stops at 9, one past the last entry.
                if(starNumber<9){
                    if(score >= starScore[starNumber]) {
                        CreateNewStar();
                        // DoGetStar fires on every advance, including the first one at tier 0,
                        // which draws nothing.
                        MenuEvents.current.DoGetStar(playerId);
                        starNumber+=1;
                    }
                }
               
                // Clears any tier forced by SetScoreTier, so the override lasts only until the
                // next result for this player.
                overwriteScore=false;
                if(this.score > _maxScore){
                    this.score = _maxScore;
                }
                // Label prefabs come from the player's scoring style, and no label is shown here
                // when no style is loaded. Types 7, 8 and 9 are passed on through DoScoreSend
                // instead of showing a label here.
                if(currentScoringStyle != null) {
                    switch(scoreType)
                    {
                    case 0:
                        Instantiate(currentScoringStyle.x, scorePosition.transform);
                    break;
                    case 1:
                        Instantiate(currentScoringStyle.ok, scorePosition.transform);
                    break;
                    case 2:
                        Instantiate(currentScoringStyle.good, scorePosition.transform);
                    break;
                    case 3:
                        Instantiate(currentScoringStyle.super, scorePosition.transform);
                    break;
                    case 4:
                        Instantiate(currentScoringStyle.perfect, scorePosition.transform);
                    break;
                    case 5:
                        Instantiate(currentScoringStyle.yeah, scorePosition.transform);
                    break;
                    case 6:
                    Instantiate(currentScoringStyle.goldenX, scorePosition.transform);
                    break;
                    case 14:
                        Instantiate(finishPerfectLabelPrefab, scorePosition.transform);
                        break;
                    case 7: case 8: case 9:
                        GameEvents.current.DoScoreSend(scoreType, playerId);
                        break;
                    }
                }
    }

    public string GetPlayerId(){
        return playerId;
    }

    /// <summary>
    /// Every card receives the leader id, so only the matching card shows its crown and the rest
    /// hide theirs.
    /// </summary>
    void ShowCrown(string id){
        if(id == this.playerId){
            crownObject.SetActive(true);
        } else {
            crownObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only two specific player names react: one takes tierId as currentScore and the other is
    /// forced to 0. Both set overwriteScore so the dev-mode roll in Update does not replace the
    /// value.
    /// </summary>
    void SetScoreTier(int tierId){
        if(textPlayerName.text == "Wulfie" ){
            this.currentScore = tierId;
            overwriteScore = true;
        } else if(textPlayerName.text == "Maned Zennero") {
            this.currentScore = 0;
            overwriteScore = true;
        }
    }

    /// <summary>
    /// Beats 0 and 2 flash the background to full opacity and fade it to 0.75 over 0.5 s. Beat 3
    /// bumps the avatar to 1.03 scale and eases it back, and beat 1 or any other id does nothing.
    /// The isActiveAndEnabled check skips the tweens on an inactive card.
    /// </summary>
    public void onBeat(int beatId){
         if(isActiveAndEnabled){
            switch(beatId){
                case 0:
                case 2:
            imageBackground.DOFade(1,0);
            imageBackground.DOFade(0.75f, .5f);

            break;
            case 1:

            break;
            case 3:

            avatarTransform.DOScale(1.03f,0);
            avatarTransform.DOScale(1f, .5f);
            break;
            }
        }
    }

}
