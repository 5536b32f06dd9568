/*
 * Keeps one persistent instance that opens a MongoDB client from the GAME_MONGODB_URI environment
 * variable or a local default and exposes its Users collection; any later duplicate destroys its
 * own GameObject.
 */
using UnityEngine;
using MongoDB.Bson;
using MongoDB.Driver;

public class DatabaseMongoDB : MonoBehaviour
{
    public static DatabaseMongoDB current;
    public IMongoDatabase database;
    public IMongoCollection<BsonDocument> usersCollection;

    void Awake()
    {
        if(current == null)
        {
            current = this;
            DontDestroyOnLoad(this);
            database = new MongoClient(System.Environment.GetEnvironmentVariable("GAME_MONGODB_URI") ?? "mongodb://127.0.0.1:27017").GetDatabase("jdexe");
            usersCollection = database.GetCollection<BsonDocument>("Users");
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
