/*
 * Only holds two Animator references, for the gamertag and the bar.
 */
using UnityEngine;

public class ScorebarAnimation : MonoBehaviour
{
    public Animator gamertagAnimator;
    public Animator barAnimator;
}
