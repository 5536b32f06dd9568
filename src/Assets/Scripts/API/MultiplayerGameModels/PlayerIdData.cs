/*
 * Carries only a player id, written and read as a single string.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class PlayerIdData : IDarkRiftSerializable
    {
        public string playerId;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(playerId);
        }

        public void Deserialize(DeserializeEvent e)
        {
            playerId = e.Reader.ReadString();
        }
    }
}
