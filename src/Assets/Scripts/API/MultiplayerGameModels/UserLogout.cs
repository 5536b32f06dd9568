/*
 * Carries a logout id over DarkRift; Deserialize reads back the single string that Serialize
 * writes.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class UserLogout : IDarkRiftSerializable
    {
        public string id;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(id);
        }

        public void Deserialize(DeserializeEvent e)
        {
            id = e.Reader.ReadString();
        }
    }
}
