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
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
