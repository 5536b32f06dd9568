/*
 * Has no fields, so the message tag alone marks a song start.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class SongStartDataSend : IDarkRiftSerializable
    {
        public void Serialize(SerializeEvent e)
        {
        }

        public void Deserialize(DeserializeEvent e)
        {
        }
    }
}
