/*
 * Scores moves from mouse movement. Update samples the length of the mouse delta about every 1/6 s
 * into a running sum and count, and ResetMovement clears both. CompareMovementData turns the
 * average into an accuracy against the given target, then into a score for the
 * PlayerCardController on the same object. lastMovementInput carries the previous measurement
 * between calls.
 */
using UnityEngine;

public class MouseMovementDetector : MonoBehaviour
{
    //Values made available via Unity
    public float[] stick;
    public float accel;

    public int jc_ind;

    private float period;
    private float totalInput;
    private int inputCount;

    private float lastMovementInput;

    private string playerId = "";
    void OnEnable()
    {
        accel = 0;
        lastMovementInput = 0f;
    }

    public void SetPlayerId(string player)
    {
        playerId = player;
    }

    public void ResetMovement()
    {
        inputCount = 0;
        totalInput = 0f;
        Debug.Log("Reset input counter");
    }
    public void CompareMovementData(float movementValue, string movementType)
    {
        float reference = movementValue;
        Debug.Log("Received movement: " + movementValue);
        // The measurement is the distance of the average delta from 1; for example, a sum of 6
        // over 4 samples gives |1.5 − 1| = 0.5.
        float objetivoReal = Mathf.Abs(totalInput / inputCount - 1f);

        float finalScore = 0f;
        // Targets below 1 use 1 minus half the gap, so target 0.5 against measured 0.5 gives 1.
        // Larger targets use the larger value divided by the smaller, which is at least 1.
        if (movementValue < 1f)
        {
            finalScore = 1 - Mathf.Abs((reference - objetivoReal)/2);
        }
        else
        {
            finalScore = reference > objetivoReal ?  (1f / objetivoReal) * reference: (1f/reference) * objetivoReal;
        }



        // A measurement within 0.008 of the previous call's is scored 0.
        if (Mathf.Abs(lastMovementInput - objetivoReal) < 0.008f)
        {
            finalScore = 0f;
        }
        Debug.Log("Difference with last movement: " + Mathf.Abs(lastMovementInput - objetivoReal));
        lastMovementInput = objetivoReal;
        Debug.Log("Objective: " + reference + " Sensor: " + objetivoReal + " Accuracy of moves: " + finalScore);

      




        int score = 0;
        if(movementType == "gold")
        {
            if(finalScore >= 0.5f)
            {
                score = 5;
            }
            else if (finalScore < 0.5f)
            {
                score = 6;
            }
        }
        else
        {
            if (finalScore >= 0.7f)
            {
                score = 4;
            }
            else if (finalScore >= 0.5f && finalScore < 0.7f)
            {
                score = 3;
            }
            else if (finalScore >= 0.3f && finalScore < 0.5f)
            {
                score = 2;
            }
            else if (finalScore >= 0.1f && finalScore < 0.3f)
            {
                score = 1;
            }
            else if (finalScore < 0.1f)
            {
                score = 0;
            }
        }
       


        
        gameObject.GetComponent<PlayerCardController>().ScorePoints(score, playerId);
    }


    // Update is called once per frame
    void Update()
    {
        // period collects frame time and triggers a sample once it passes about 1/6 s, then
        // restarts from 0.
        if (period > 0.16666f)
        {
            Debug.Log("Mouse input:" + (Input.mousePositionDelta.normalized).magnitude);
            accel = Input.mousePositionDelta.magnitude;
            totalInput += accel;
            inputCount++;

            period = 0f;             
        }
        period += Time.deltaTime;
    }

   
}
