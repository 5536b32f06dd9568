/*
 * Carries a coach pick: the coach id, then the player id, as two strings that Deserialize reads in
 * the order Serialize writes them.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class CoachSelectDataSend : IDarkRiftSerializable
    {
        public string coachId;
        public string playerId;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(coachId);
            e.Writer.Write(playerId);
        }

        public void Deserialize(DeserializeEvent e)
        {
            coachId = e.Reader.ReadString();
            playerId = e.Reader.ReadString();
        }
    }
}
