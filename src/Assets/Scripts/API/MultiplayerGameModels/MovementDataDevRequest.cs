/*
 * Carries two doubles, a movement time and then a duration, serialized in that order, and both are
 * read back with ReadDouble in the same order.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class MovementDataDevRequest : IDarkRiftSerializable
    {
        public double movementTime;
        public double movementDuration;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(movementTime);
            e.Writer.Write(movementDuration);
        }

        public void Deserialize(DeserializeEvent e)
        {
            movementTime = e.Reader.ReadDouble();
            movementDuration = e.Reader.ReadDouble();
        }
    }
}
