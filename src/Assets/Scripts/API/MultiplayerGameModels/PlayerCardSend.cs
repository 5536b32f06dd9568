/*
 * Holds one player card offered to a phone: id, username, avatar and color, as four strings.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class PlayerCardSend : IDarkRiftSerializable
    {
        /// <summary>
        /// A phone logs in by sending this id back in a UserLogin.
        /// </summary>
        public string playerId;
        public string username;
        public string avatar;
        public string color;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(playerId);
            e.Writer.Write(username);
            e.Writer.Write(avatar);
            e.Writer.Write(color);
        }

        public void Deserialize(DeserializeEvent e)
        {
            playerId = e.Reader.ReadString();
            username = e.Reader.ReadString();
            avatar = e.Reader.ReadString();
            color = e.Reader.ReadString();
        }
    }
}
