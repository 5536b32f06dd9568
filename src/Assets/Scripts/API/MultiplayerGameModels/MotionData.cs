/*
 * Carries a motion reading: a single-precision float, then the player id string, with ReadSingle
 * matching the float written.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class MotionData : IDarkRiftSerializable
    {
        public float motion;
        public string playerId;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(motion);
            e.Writer.Write(playerId);
        }

        public void Deserialize(DeserializeEvent e)
        {
            motion = e.Reader.ReadSingle();
            playerId = e.Reader.ReadString();
        }
    }
}
