/*
 * Calibration view for the first Joycon in the shared list. Each frame it shows the squared
 * acceleration as text and as a fill bar at 0.05 per unit, so a reading of 20 fills it. It plays
 * the attached AudioSource when the reading exceeds 16. The object destroys itself on enable when
 * no controller is listed.
 */
using CandyCoded.HapticFeedback;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.GridLayoutGroup;

public class JoyconMovementTest : MonoBehaviour
{
    public float accel;

    [SerializeField]
    private Image fillImage;

    [SerializeField]
    private TextMeshProUGUI textSensorAmount;

    private AudioSource audio;

    private bool hasSounded;
    

    private List<Joycon> joycons;

    private void OnEnable()
    {
        accel = 0;
        joycons = JoyconManager.Instance.j;
        if (joycons.Count < 1)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        audio = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if (joycons != null && joycons.Count > 0)
        {
            Joycon joycon = joycons[0];
            accel = joycon.GetAccel().sqrMagnitude;
            textSensorAmount.text = (accel).ToString();
            fillImage.fillAmount = 0.05f * accel;
            // Re-arms only after the reading drops below 2, so one swing plays the sound once.
            if (!hasSounded && accel > 16f)
            {
                audio.Play();
                hasSounded = true;
            }
            if (hasSounded && accel < 2f)
            {
                hasSounded = false;
            }
        }
    }

    
}
