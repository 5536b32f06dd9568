/*
 * User account record with a MongoDB ObjectId as Id, several account strings and a dancerofweek
 * flag.
 */
using UnityEngine;

using Newtonsoft.Json;
using MongoDB.Bson;


public class UserData
{
    public ObjectId Id { get; set; }

    public string username { get; set; }
    public string password { get; set; }
    public string type { get; set; }
    public string status { get; set; }
    public string pictureurl { get; set; }
    public bool dancerofweek { get; set; }
}
