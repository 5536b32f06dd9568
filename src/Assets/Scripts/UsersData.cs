/*
 * Serializable snapshot of Users with a fixed capacity of maxUsers users and 128 avatar slots
 * each; the constructor fills it from a Users component.
 */
using System;

[Serializable]
public class UsersData
{
    public const int maxUsers = 1024;
    public int usersCount = 0;
    public string[] userName = new string[maxUsers];
    public int[] userPoints = new int[maxUsers];
    public int[] selectedAvatarId = new int[maxUsers];
    public int[] unlockedAvatars = new int[maxUsers];
    public int[,] avatarCollections = new int[maxUsers,128];

    public UsersData (Users users)
    {
        usersCount = users.usersCount;

        // Copies only the first usersCount users and, for each, only their unlocked avatar
        // columns; all other slots keep default values.
        for(int i = 0; i < usersCount; i++)
        {
            userName[i] = users.names[i];
            userPoints[i] = users.points[i];
            selectedAvatarId[i] = users.selectedAvatarIds[i];
            unlockedAvatars[i] = users.unlockedAvatars[i];
            for(int j = 0; j < users.unlockedAvatars[i]; j++)
            {
                avatarCollections[i,j] = users.avatarCollections[i,j];
            }
        }
    }
}
