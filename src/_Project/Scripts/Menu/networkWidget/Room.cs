/*
 * Data types for rooms and their users; each User refers back to its Room and holds its DarkRift
 * client.
 */
using DarkRift.Server;
using MongoDB.Bson;
using System.Collections.Generic;

public class Room
{
    public int id { get; set; }

    public string name { get; set; }

    public int numberOfPlayers;

    public List<User> users = new List<User>();
}

public class User
{
    public string userId { get; set; }

    public Room room { get; set; }

    public IClient client { get; set; }
}
