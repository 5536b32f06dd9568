/*
 * Scores a player's dance moves from one Joycon's accelerometer against target values.
 * CompareMovementData queues each requested move. NextMovement dequeues one and starts
 * ReadJoyconMovement, which resets the accumulators, keeps a sampling window open for the move's
 * duration and then calls EvaluateMovement. EvaluateMovement posts a score to the
 * PlayerCardController on the same object and calls NextMovement again, so queued moves are
 * measured one after another. Update reads the sensor every frame but adds to the accumulators
 * only while registerMeasures is set, at most once per registerTime seconds; isWaiting marks that
 * this chain is running.
 */
using CandyCoded.HapticFeedback;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using TMPro;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Switch;
using static MusicLibraryHandler;

public class JoyconMovementDetector : MonoBehaviour
{

    /// <summary>
    /// Seconds between samples; with 0.1 a one-second move yields about ten samples.
    /// </summary>
    public float registerTime = 0.1f;
    private List<Joycon> joycons;
    //Values made available via Unity
    public float[] stick;

    public int jc_ind;

    /// <summary>
    /// Maps the target motion to the allowed gap between target and measured average;
    /// EvaluateMovement scales it by 1.3, 1.5 and 2 for its bands.
    /// </summary>
    [SerializeField]
    private AnimationCurve scoreTolerance;

    private string playerId = "";

    public void SetJoyconNumber(int id)
    {
        jc_ind = id;
    }


    [SerializeField]
    private bool registerMeasures;

    /// <summary>
    /// Per-move accumulators reset by ReadJoyconMovement and filled by Update: the peak reading,
    /// its time since movementStartTime, the running sum and the sample count used for the average.
    /// </summary>
    private float biggestInput;
    private float biggestInputTime;
    private float totalInput;
    private int inputReceivedCount;
    
    private float movementStartTime;

    private float nextActionTime;
    /// <summary>
    /// Moves wait here in request order while an earlier move's window is still open.
    /// </summary>
    private Queue<MotionData> motionData = new Queue<MotionData>();

    void OnEnable()
    {
        isWaiting = false;
        joycons = JoyconManager.Instance.j;
        if (joycons.Count < jc_ind + 1)
        {
            Destroy(gameObject);
            enabled = false;
        }
        lastMovementInput = 0f;
        
    }

    public void SetPlayerId(string player)
    {
        playerId = player;
    }

    public double moveTime;

    private int inputCount;

    private bool isWaiting;

    [SerializeField]
    private TextMeshProUGUI difText;

    private float lastMovementInput;
    public float difference;
    public float acceleration;

    private int stillMotionCounter;

    private float lastMeasure;

    public void CompareMovementData(float movementMotion, double punchTime, string movementType, double duration)
    {
        MotionData motionLoad = new MotionData
        {
            motion = movementMotion,
            punchTime = punchTime,
            playerId = this.playerId,
            type = movementType,
            duration = duration
        };
        motionData.Enqueue(motionLoad);
        // Starts the chain only when idle; otherwise the move waits until the current evaluation
        // calls NextMovement.
        if (!isWaiting)
        {
            NextMovement();
            isWaiting = true;
        } 
    }
    public void NextMovement()
    {
        if (motionData.Count == 0)
        {
            Debug.Log("There's no MOVEMENTS on the queue");
            // Clearing the flag lets the next CompareMovementData restart the chain.
            isWaiting = false;    
            return; //If there's no more items on the queue skip this.
        }
        MotionData currentData = motionData.Dequeue();
        StartCoroutine(ReadJoyconMovement(currentData));
    }

    private IEnumerator ReadJoyconMovement(MotionData songLoad)
    {
        Debug.Log("Reading movements");
        inputReceivedCount = 0;
        totalInput = 0f;
        biggestInput = 0f;
        biggestInputTime = 0f;
        registerMeasures = true;

        // nextActionTime then advances in fixed steps of registerTime, not from the frame time, so
        // after a slow frame later frames take catch-up samples until it passes Time.time again.
        nextActionTime = Time.time;
        movementStartTime = Time.time;

        stillMotionCounter = 0;
        lastMeasure = 0f;


        // WaitForSeconds uses scaled game time; Update does all sampling while this coroutine
        // waits.
        yield return new WaitForSeconds((float)songLoad.duration);
   
        registerMeasures = false;
        EvaluateMovement(songLoad.motion, songLoad.punchTime, songLoad.type);
    }

    // Update is called once per frame
    void Update()
    {
        // Squared length of the acceleration vector; it is forwarded every frame, even outside a
        // sampling window.
        float accel = joycons[jc_ind].GetAccel().sqrMagnitude;
        GameEvents.current.DoMotionSend(accel, playerId);
        if (registerMeasures && Time.time > nextActionTime )
        {
            nextActionTime += registerTime;
            if (joycons != null && joycons.Count > 0)
            {
                totalInput += accel;
                if (accel > biggestInput)
                {
                    biggestInput = accel;
                    biggestInputTime = Time.time - movementStartTime;
                }

                // Counts samples that differ from the previous one by less than 0.01. lastMeasure
                // starts at 0, so a first reading under 0.01 also counts.
                if (Mathf.Abs(lastMeasure - accel) < 0.01f)
                {
                    stillMotionCounter++;
                }
                lastMeasure = accel;
            }
            inputReceivedCount++;
            
        }

    }

    public float CompareValues(float value1, float value2)
    {
        return Mathf.Abs(value1 - value2);
    }

    private void EvaluateMovement(float motion, double punchTime, string type)
    {
        Debug.Log("<color=yellow>EVALUATING MOVEMENT DATA: " + motion);
        // Gap in seconds between the expected peak and the measured one. For example, punchTime
        // 0.5 with the peak at 0.35 gives 0.15, which alone earns 4 on a normal move (≤0.2) or 5
        // on gold (≤0.3).
        float timeOfReference = Mathf.Abs((float)punchTime - biggestInputTime);

        float averageInput = totalInput / inputReceivedCount;

        float difference = CompareValues(motion, averageInput);

        string motionString = "";
        if (stillMotionCounter >= 3)
        {
           motionString = "Not moving";
        }


        difText.text = "Dif: " + difference + " PunchTime: " + timeOfReference + " " + motionString;

        Debug.Log("Objective: " + motion + " Sensor: " + averageInput + " Difference: " + difference);
        // The tolerance depends only on the target motion, not on the measurement.
        float score = scoreTolerance.Evaluate(motion);
        int finalScore = 0;
        // With tolerance 2, a gold move scores 5 at a difference up to 2.6, or whenever timing is
        // within 0.3 s. Above 3 it scores 6; between 2.6 and 3 with late timing it stays 0.
        if(type == "gold")
        {
            if (difference <= score * 1.3f || timeOfReference <= 0.3f)
            {
                finalScore = 5;
                joycons[jc_ind].SetRumble(160f, 320f, 0.6f, 500);
            }
            else if (difference > score * 1.5f)
            {
                finalScore = 6;
            }
        }
        else
        {
            // With tolerance 2 and timing 0.4 s, a difference of 3.5 is above 3 and at most 4, so
            // it scores 2.
            if (difference <= score || timeOfReference <= 0.2f)
            {
                finalScore = 4;
            }
            else if (difference > score && difference <= score * 1.5)
            {
                finalScore = 3;
            }
            else if (difference > score *1.5f && difference <= score*2f)
            {
                finalScore = 2;
            }
            else if (difference > score * 2f)
            {
                finalScore = 1;
            }

            // Overrides the band with 0 when at least three readings barely changed and the
            // average stayed within 0.1 of 1.
            if (stillMotionCounter >= 3 && Mathf.Abs(averageInput - 1f) < 0.1f)
            {
                finalScore = 0;
            }
        }

        // The score goes to the PlayerCardController on this GameObject, and the next queued move
        // starts right away.
        gameObject.GetComponent<PlayerCardController>().ScorePoints(finalScore, playerId);
        NextMovement();
    }


    /// <summary>
    /// Snapshot of one requested move; playerId is copied from the detector when the move is
    /// queued.
    /// </summary>
    private class MotionData
    {
        public float motion {get; set;}
        public double punchTime { get; set; }
        public double duration { get; set; }
        public string type { get; set; }

        public string playerId { get; set; }
    }



   
}
