/*
 * An empty payload that writes and reads nothing, used for requests and for tags without a model
 * of their own.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class NullData : IDarkRiftSerializable
    {
        public void Serialize(SerializeEvent e)
        {
        }

        public void Deserialize(DeserializeEvent e)
        {
        }
    }
}
