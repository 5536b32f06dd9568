/*
 * Data holder for a season's code name, name, description and type.
 */
using UnityEngine;
public class CurrentSeasonData
{
    public string codeName { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public string type { get; set; }
}
