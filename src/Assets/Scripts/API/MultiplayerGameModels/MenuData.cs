/*
 * Carries a menu message: a code name, then info, sent as two strings in that order both ways.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class MenuData : IDarkRiftSerializable
    {
        public string codeName;
        public string info;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(codeName);
            e.Writer.Write(info);
        }

        public void Deserialize(DeserializeEvent e)
        {
            codeName = e.Reader.ReadString();
            info = e.Reader.ReadString();
        }
    }
}
