/*
 * Carries a score report: a 32-bit int score, then the player id, with ReadInt32 matching the int
 * written.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class ScoreDataSend : IDarkRiftSerializable
    {
        public int score;
        public string playerId;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(score);
            e.Writer.Write(playerId);
        }

        public void Deserialize(DeserializeEvent e)
        {
            score = e.Reader.ReadInt32();
            playerId = e.Reader.ReadString();
        }
    }
}
