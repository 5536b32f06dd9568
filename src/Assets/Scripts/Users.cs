/*
 * Holds each user's name, points, selected avatar and unlocked-avatar count in parallel arrays
 * indexed by user id, with that user's unlocked avatar ids stored in one row of avatarCollections.
 * AddUser and AddAvatarToList grow this state. SaveUsers passes the whole component to
 * SaveController, and LoadUsers copies a saved UsersData snapshot back in. AddPointsToUser is the
 * only setter that saves; the others change memory until SaveUsers is called.
 */
using System;
using UnityEngine;

public class Users : MonoBehaviour
{
    public int usersCount = 0;
    public string[] names;
    public int[] points;
    public int[] selectedAvatarIds;
    public int[] unlockedAvatars;
    /// <summary>
    /// One row per user with 128 columns; only the first unlockedAvatars[user] entries of a row
    /// hold avatar ids.
    /// </summary>
    public int[,] avatarCollections = new int[UsersData.maxUsers,128];
    public Sprite[] avatars;
    public bool[] isAvatarPremium;
    public int avatarNoPremiumCount = 0;

    /// <summary>
    /// Adds one to avatarNoPremiumCount for each entry of isAvatarPremium that is false.
    /// </summary>
    private void Start()
    {
        for(int avatar = 0; avatar < isAvatarPremium.Length; avatar++)
        {
            if(!isAvatarPremium[avatar])
            {
                avatarNoPremiumCount++;
            }
        }
    }

    public int GetUsersCount()
    {
        return usersCount;
    }

    public void IncreaseUsersCount()
    {
        usersCount++;
    }

    public string[] GetUsersByName()
    {
        return names;
    }

    public string GetUserName(int userId)
    {
        return names[userId];
    }
    
    public void SetUserName(int userId, string name)
    {
        names[userId] = name;
    }

    public int GetUserPoints(int userId)
    {
        return points[userId];
    }

    public void AddPointsToUser(int userId, int pointsToAdd)
    {
        points[userId] += pointsToAdd;
        SaveUsers();
    }

    public int GetUserAvatar(int userId)
    {
        return selectedAvatarIds[userId];
    }

    public void SetUserAvatar(int userId, int avatarId)
    {
        selectedAvatarIds[userId] = avatarId;
    }

    public int GetUserAvatarCount(int userId)
    {
        return unlockedAvatars[userId];
    }

    public void IncreaseAvatarCount(int userId) 
    {
        unlockedAvatars[userId] = unlockedAvatars[userId] + 1;
    }

    /// <summary>
    /// Logs the ids instead of returning them: a user with ids 0, 1, 2 gets "Avatars of", the name,
    /// then " 0 1 2".
    /// </summary>
    public void GetUserAvatarCollection(int userId)
    {
        string avatarslog = "Avatars of " + names[userId] + ": ";
        for (int i = 0; i < unlockedAvatars[userId]; i++)
        {
           avatarslog = avatarslog + " " + avatarCollections[userId, i].ToString();
        }
        Debug.Log(avatarslog);
    }

    public int[,] GetUserAvatarFullCollection()
    {
        return avatarCollections;
    }

    public void AddAvatarToList(int userId, int avatarId) 
    {
        // The unlocked count is the next free column, so writing there and then incrementing
        // appends; the count must be below 128 for the write to fit.
        avatarCollections[userId, unlockedAvatars[userId]] = avatarId;
        unlockedAvatars[userId] = unlockedAvatars[userId] + 1;
        Debug.Log("Avatar " + avatarId.ToString() + " added to " +  names[userId]);
    }

    public void SaveUsers()
    {
        SaveController.SaveUsers(this);
        Debug.Log ("Data Saved");
    }

    public void LoadUsers()
    {
        UsersData data = SaveController.LoadUsers();
        if (data == null) return;

        usersCount = data.usersCount;

        // Only the first unlockedAvatars[i] columns of each row are copied; later columns keep
        // whatever they held before.
        for(int i = 0; i < usersCount; i++)
        {
            // Arrays end up sized to the saved usersCount.
            Array.Resize(ref names, usersCount);
            Array.Resize(ref points, usersCount);
            Array.Resize(ref selectedAvatarIds, usersCount);
            Array.Resize(ref unlockedAvatars, usersCount);
            names[i] = data.userName[i];
            points[i] = data.userPoints[i];
            selectedAvatarIds[i] = data.selectedAvatarId[i];
            unlockedAvatars[i] = data.unlockedAvatars[i];
            for(int j = 0; j < data.unlockedAvatars[i]; j++)
            {
               avatarCollections[i,j] = data.avatarCollections[i,j]; 
            }
        }

        Debug.Log ("Data Loaded");
    }

    public void PrintAvatarList()
    {
        for (int user = 0; user < names.Length; user++)
        {
            Debug.Log($"User: {names[user]}");
            for (int avatar = 0; avatar < unlockedAvatars[user]; avatar++)
            {
                Debug.Log($"Avatar: {avatarCollections[user,avatar]}");
            }
            Debug.Log("");
        }
    }

    /// <summary>
    /// A new user gets the name "new", 100 points, avatar 0 selected, and avatars 0 to 9 unlocked
    /// in the first ten columns of their row.
    /// </summary>
    public void AddUser()
    {
        // After the increment, the new slot is usersCount - 1. That is each grown array's last
        // index only if its length equaled the old usersCount.
        usersCount++;
        Array.Resize(ref names, names.Length + 1);
        names[usersCount - 1] = "new";
        Array.Resize(ref points, points.Length + 1);
        points[usersCount - 1] = 100;
        Array.Resize(ref selectedAvatarIds, selectedAvatarIds.Length + 1);
        selectedAvatarIds[usersCount - 1] = 0;
        Array.Resize(ref unlockedAvatars, unlockedAvatars.Length + 1);
        unlockedAvatars[usersCount - 1] = 10;
        for (int i = 0; i < 10; i++)
        {
            avatarCollections[(usersCount - 1), i] = i;
        }
    }
}
