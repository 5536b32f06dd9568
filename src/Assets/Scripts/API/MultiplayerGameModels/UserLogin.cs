/*
 * Sends a login request holding one user id string; Phone fills it with the playerId of the card
 * it picked.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class UserLogin : IDarkRiftSerializable
    {
        public string userId;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(userId);
        }

        public void Deserialize(DeserializeEvent e)
        {
            userId = e.Reader.ReadString();
        }
    }
}
