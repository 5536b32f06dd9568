/*
 * Rebuilds player lookups from one saved profile. LoadData gives it the next sequential id, maps
 * that id to the name in StateDataController.playerIDtoName, and stores a PlayerCard keyed by the
 * name. SaveData writes nothing.
 */
using MongoDB.Driver.Linq;
using UnityEngine;

public class PlayerCardsHandler : MonoBehaviour
{
    void Start()
    {
       
    }

    public void LoadData(GameData data)
    {
        //Creates the reference data to the player
        int count = StateDataController.playerIDtoName.Count;
        StateDataController.playerIDtoName.Add(count, data.playerName);

        PlayerCard reference = new PlayerCard();
        reference.id = count;
        reference.username = data.playerName;
        reference.avatarName = data.avatarName;
        reference.colorName = data.color;
        reference.playerAlias = data.alias;

        StateDataController.playerCards.Add(data.playerName, reference);
        count++;
    }

    public void SaveData(ref GameData data)
    {
    }
}
