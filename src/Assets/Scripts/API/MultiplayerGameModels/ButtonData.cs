/*
 * Carries a phone's button press: an action name, then the id of its menu, written and read as two
 * strings in that order.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class ButtonData : IDarkRiftSerializable
    {
        public string actionName;
        public string actionMenuId;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(actionName);
            e.Writer.Write(actionMenuId);
        }

        public void Deserialize(DeserializeEvent e)
        {
            actionName = e.Reader.ReadString();
            actionMenuId = e.Reader.ReadString();
        }
    }
}
