/*
 * A click on this Button calls MenuEvents.current.DoNewCard to request a new player card.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPlayerNewCard : MonoBehaviour
{
    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(CreateCard);
    }

    void CreateCard () {
        MenuEvents.current.DoNewCard();
    }
}
