/*
 * On Start, requests the season list from GameDataManager and stores the first season with status
 * "active" in StateDataController.seasonData. If no season is active, it stores a record of empty
 * strings instead. Results come through the success or error callback; the error path only logs
 * and leaves seasonData unchanged.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class SeasonDataReader : MonoBehaviour
{
    private void Start()
    {
        GetSeasonlistData();
    }

    public void GetSeasonlistData()
    {
        GameDataManager.instance.GetSeasons(
            seasons =>
            {
                // If several seasons are active, the first one in the list is used.
                SeasonEntry activeSeason = seasons.FirstOrDefault(s => s.status == "active");
                if (activeSeason != null)
                {
                    StateDataController.seasonData = new CurrentSeasonData()
                    {
                        codeName = activeSeason.codename,
                        name = activeSeason.name,
                        description = activeSeason.description,
                        type = activeSeason.type
                    };
                }
                else
                {
                    // Empty strings overwrite any season stored by an earlier call.
                    StateDataController.seasonData = new CurrentSeasonData()
                    {
                        codeName = "",
                        name = "",
                        description = "",
                        type = ""
                    };
                }                
                    
            },

            error =>
            {
                Debug.Log(error);
                Debug.Log("No active Season Found");
            }
        );
    }
}
