/*
 * Saves the Users component to one binary file and reads it back. Saving builds a UsersData
 * snapshot from Users and serializes it with BinaryFormatter. Loading deserializes the same file
 * through a binder that accepts only the snapshot type and its array field types. Both methods use
 * one path under Application.persistentDataPath, so each save replaces what the last save wrote.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public static class SaveController
{
    public static void SaveUsers(Users users) 
    {
        BinaryFormatter formatter = new BinaryFormatter();
        // FileMode.Create truncates an existing file, so the new snapshot fully replaces the old
        // one.
        string path = Application.persistentDataPath + "/users.data";
        using FileStream stream = new FileStream(path, FileMode.Create);

        UsersData data = new UsersData(users);

        formatter.Serialize(stream, data);
        stream.Close();
    }
    public static UsersData LoadUsers()
    {
        string path = Application.persistentDataPath + "/users.data";
        if (File.Exists(path))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new UsersDataBinder();
            using FileStream stream = new FileStream(path, FileMode.Open);

            UsersData data = formatter.Deserialize(stream) as UsersData;
            stream.Close();
            return data;
        }
        else
        {
            Debug.LogError("Save file not found in " + path);
            return null;
        }
    }

    /// <summary>
    /// Any type name other than these four makes BindToType throw, which aborts Deserialize.
    /// </summary>
    private sealed class UsersDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(UsersData).FullName) return typeof(UsersData);
            if (typeName == typeof(string[]).FullName) return typeof(string[]);
            if (typeName == typeof(int[]).FullName) return typeof(int[]);
            if (typeName == typeof(int[,]).FullName) return typeof(int[,]);
            throw new SerializationException("Unexpected type in save file: " + typeName);
        }
    }
}
