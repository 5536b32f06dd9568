/*
 * Swaps one UI image between a success sprite and a failure sprite, chosen by the flag passed to
 * SetGoldMove.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoldMoveComponent : MonoBehaviour
{
    [SerializeField]
    private Image imageGoldMove;
    [SerializeField]
    private Sprite spriteGoldMove;
    [SerializeField]
    private Sprite spriteFailedGoldMove;

    public void SetGoldMove(bool gotMove)
    {
        if (gotMove)
            imageGoldMove.sprite = spriteGoldMove;
        else
            imageGoldMove.sprite = spriteFailedGoldMove;
    }
}
