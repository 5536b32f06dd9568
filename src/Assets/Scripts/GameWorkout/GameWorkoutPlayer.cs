/*
 * Drives one player's panel in a workout: it shows the name and gradient color from saved profile
 * data, a fill bar that follows incoming motion values, and a running calorie total. SetPlayerData
 * binds the panel to a player id, and ReceiveMotion then ignores motion events carrying any other
 * id. The motion subscription lasts from Start to OnDestroy. The choreography-start subscription
 * lives only while the object is enabled. Panels sit at zero scale when enabled and pop in,
 * staggered, when choreography starts.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class GameWorkoutPlayer : MonoBehaviour
{
    [SerializeField]
    private string playerId;
    [SerializeField]
    private TMP_Text textPlayerName;
    [SerializeField]
    private TMP_Text textCalories;
    [SerializeField]
    private Image imageColor;

    [SerializeField]
    private float showTimeDelay;

    [SerializeField]
    private double lastTime;

    private float caloriesCounter = 0;

    // Start is called before the first frame update
    private void Start()
    {
        GameEvents.current.onMotionSend += ReceiveMotion;
        lastTime = 0;
        caloriesCounter = 0;
    }

    private void OnDestroy()
    {
        GameEvents.current.onMotionSend -= ReceiveMotion;
    }

    private void OnEnable()
    {
        // Subscribe to events
        GameEvents.current.onChoreoStart += StartAnimation;

        // Set scale to 0
        transform.DOScale(0, 0);
    }

    private void OnDisable()
    {
        GameEvents.current.onChoreoStart -= StartAnimation;
    }

    private void StartAnimation()
    {
        // Show each player panel one by one
        var sequence = DOTween.Sequence();

        // The delay grows with position among siblings, so panels appear in order: with
        // showTimeDelay 0.1, the fourth sibling (index 3) waits 0.3 s, then scales up over 0.25 s.
        sequence.AppendInterval(transform.GetSiblingIndex() * showTimeDelay);
        sequence.Append(transform.DOScale(1, 0.25f).SetEase(Ease.OutBack));
    }

    public void SetPlayerData(string id)
    {
        playerId = id;

        // Set player data
        GameData data;
        DataPersistanceManager.instance.GetAllProfilesGameData().TryGetValue(playerId, out data);

        textPlayerName.text = data.playerName;

        string colorName = data.color;
        // If no gradient sprite of that color name exists under Resources, the golden gradient is
        // used instead.
        Sprite colorSprite = Resources.Load<Sprite>("Sprites/Gradients/" + colorName);
        if (colorSprite != null)
            imageColor.sprite = colorSprite;
        else
            imageColor.sprite = Resources.Load<Sprite>("Sprites/Gradients/golden");
    }

    public float GetCalories()
    {
        return caloriesCounter;
    }

    private void ReceiveMotion(float motion, string id)
    {
        if (id == playerId)
        {
            // Animate
            float normalizedMotion = motion.Remap(0f, 30f, 0f, 1f);
            imageColor.DOFillAmount(normalizedMotion, 0.1f);

            // Update calories
            if (lastTime != 0)
            {
                double diff = Time.time - lastTime;
                // Calories grow with elapsed seconds times motion strength: 2 s at a normalized
                // motion of 0.5 adds 2 × 0.16666 × 0.5 ≈ 0.167.
                caloriesCounter += (float)(diff * 0.16666f * normalizedMotion);
                Debug.Log("DIFFERENCE=" + diff);
                textCalories.text = caloriesCounter.ToString("F1") + " kCal";
            }

            lastTime = Time.time;
        }
    }
}
