/*
 * Scores dance moves from motion values that a phone sends through GameDevicesEvents, keeping only
 * readings for this player's id. CompareMovementData resets the accumulators and hands a
 * MovementMotionData snapshot to the PlayerCardController on the same object as bufferMovement.
 * From then on, SetMotionData adds every matching reading to the sum, peak and still-count.
 * EvaluateMovement turns the average of those readings into a DifferenceLevel, then into the
 * integer passed to ScorePoints, with the move's type choosing the mapping.
 */
using UnityEngine;
using UnityEngine.Android;
/// <summary>
/// Snapshot of one requested move, stored on PlayerCardController as bufferMovement; type selects
/// the scoring mapping in EvaluateMovement.
/// </summary>
public class MovementMotionData
{
    public double movementTime;
    public float motion;
    public double punchTime;
    public double duration;
    public string type;

    public string playerId;

}
public class MobileMovementDetector : MonoBehaviour
{
    public float registerTime = 0.1f;
    private string playerId = "";

    
    private float period;

    private float biggestInput;
    private float biggestInputTime;
    private float totalInput;
    public int inputReceivedCount;
    private float movementStartTime;

    public double moveTime;

    

    private int inputCount;

    private bool isWaiting;

    

    [SerializeField]
    private AnimationCurve multiplyScale;

    public float difference;
    public float acceleration;

    private int stillMotionCounter;

    private float lastMeasure;

    [SerializeField]

    private AnimationCurve scoreTolerance;

    /// <summary>
    /// Ordered from closest to farthest. X comes only from EvaluateShake, for averages under 10.
    /// </summary>
    public enum DifferenceLevel
    {
        Perfect,
        Super,
        Good, 
        Ok,
        X
    }
    void OnEnable()
    {
        isWaiting = false;
    }

    private void SetMotionData(float motion, string playId)
    {
        // Readings for other players arrive on the same event and are ignored. There is no window
        // flag, so matching readings keep adding until the next CompareMovementData resets them.
        if(playId == playerId)
        {
            // Each accepted reading is also rebroadcast through GameEvents.
            GameEvents.current.DoMotionSend(motion, playerId);
            totalInput += motion;
            if (motion > biggestInput)
            {
                biggestInput = motion;
                biggestInputTime = Time.time - movementStartTime;
            }

            if (Mathf.Abs(lastMeasure - motion) < 0.01f)
            {
                stillMotionCounter++;
            }
            lastMeasure = motion;
            inputReceivedCount++;
        }
        
    }

    private void Start()
    {
        GameDevicesEvents.current.onReceiveMovementData += SetMotionData;
    }

    private void OnDestroy()
    {
        GameDevicesEvents.current.onReceiveMovementData -= SetMotionData;
    }

    public void SetPlayerId(string player)
    {
        playerId = player;
    }

    public void CompareMovementData(double moveTime, float movementMotion, double punchTime, string movementType, double duration)
    {
        TrackMovements();
        MovementMotionData moveData = new MovementMotionData{
            movementTime = moveTime,
            motion = movementMotion,
            punchTime = punchTime,
            playerId = this.playerId,
            type = movementType,
            duration = duration
        };

        gameObject.GetComponent<PlayerCardController>().bufferMovement = moveData;
    }

    //Track the movements on the phone gyroscope
    private void TrackMovements()
    {
        // Runs at the start of each CompareMovementData, so an evaluation averages only readings
        // received since that move was requested.
        inputReceivedCount = 0;
        totalInput = 0f;
        biggestInput = 0f;
        biggestInputTime = 0f;
     
        movementStartTime = Time.time;

        stillMotionCounter = 0;
        lastMeasure = 0f;
    }

    /// <summary>
    /// The tolerance grows with the reference: baseTolerance + |reference| × scaleFactor. With the
    /// defaults and reference 4 the tolerance is 3, so differences up to 3 are Perfect, up to 4.5
    /// Super, up to 6 Good, and anything larger Ok; X is never returned here.
    /// </summary>
    public DifferenceLevel EvaluateDifference(float reference, float value, float baseTolerance = 1f, float scaleFactor = 0.5f)
    {
        float difference = Mathf.Abs(reference - value);
        float tolerance = baseTolerance + (Mathf.Abs(reference) * scaleFactor);

        if (difference <= tolerance)
            return DifferenceLevel.Perfect;
        if (difference <= tolerance * 1.5)
            return DifferenceLevel.Super;
        if (difference <= tolerance * 2f)
            return DifferenceLevel.Good;
        return DifferenceLevel.Ok;
    }

    /// <summary>
    /// A fixed threshold of 10 on the averaged reading, independent of the target.
    /// </summary>
    public DifferenceLevel EvaluateShake(float value)
    {
        if (value >= 10)
            return DifferenceLevel.Perfect;
        return DifferenceLevel.X;
    }
  

    
    public void EvaluateMovement(float motion, double punchTime, string type)
    {
        Debug.Log("<color=yellow>EVALUATING MOVEMENT DATA: " + motion);
        
        float timeOfReference = Mathf.Abs((float)punchTime - biggestInputTime);
      

        float averageInput = 0;

        // With no readings the average stays 0 rather than dividing by zero.
        if(inputReceivedCount > 0)
        {
            averageInput = totalInput / inputReceivedCount;
        }

      

        DifferenceLevel finalScore = DifferenceLevel.X;
        if(type == "shake")
        {
            finalScore = EvaluateShake(averageInput);
        }
        else
        {
            finalScore = EvaluateDifference(motion, averageInput);
            Debug.Log("Objective: " + motion + " Sensor: " + averageInput + " Score: " + finalScore);
        }
        
        
        // The level-to-points mapping depends on the type. Gold gives 5 for Perfect or Super and 6
        // otherwise; finish gives 14, 3, 2, 1 or 0. Shake gives 8 when the average reached 10 and
        // 9 when it did not. Freestyle always gives 7, whatever was measured; every other type
        // gives 4 down to 0.
        int score = 0;
        switch (type)
        {
            case "gold":
                score = finalScore switch
                {
                    DifferenceLevel.Perfect => 5,
                    DifferenceLevel.Super => 5,
                    _ => 6
                };
                break;
            case "finish":
                // Resets the player card's finishMoveReached before scoring a finish move.
                gameObject.GetComponent<PlayerCardController>().finishMoveReached = 0;
                score = finalScore switch
                {
                    DifferenceLevel.Perfect => 14,
                    DifferenceLevel.Super => 3,
                    DifferenceLevel.Good => 2,
                    DifferenceLevel.Ok => 1,
                    DifferenceLevel.X => 0,
                    _ => 0
                };
                break;
            case "shake":
                {
                    score = finalScore switch
                    {
                        DifferenceLevel.Perfect => 8,
                        DifferenceLevel.X => 9,
                        _ => 0
                    };
                }

                break;
            case "freestyle":
                {
                    score = 7;
                }
                break;
            default:
                {
                    score = finalScore switch
                    {
                        DifferenceLevel.Perfect => 4,
                        DifferenceLevel.Super => 3,
                        DifferenceLevel.Good => 2,
                        DifferenceLevel.Ok => 1,
                        DifferenceLevel.X => 0,
                        _ => 0
                    };

                    // For example, three near-identical readings with an average of 1.05 score 0,
                    // whatever level was reached.
                    if (stillMotionCounter >= 3 && Mathf.Abs(averageInput - 1f) < 0.1f)
                    {
                        score = 0;
                    }
                }
                
                break;
        }

        gameObject.GetComponent<PlayerCardController>().ScorePoints(score, playerId);
        
      
    }

  
}
