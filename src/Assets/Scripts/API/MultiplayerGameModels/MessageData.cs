/*
 * Wraps a single text message, written and read as one DarkRift string.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class MessageData : IDarkRiftSerializable
    {
        public string message;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(message);
        }

        public void Deserialize(DeserializeEvent e)
        {
            message = e.Reader.ReadString();
        }
    }
}
