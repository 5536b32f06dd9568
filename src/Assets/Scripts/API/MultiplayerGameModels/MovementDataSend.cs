/*
 * Holds a movement sample for one player: three float axes, the player id, a movement type string
 * and a double duration.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class MovementDataSend : IDarkRiftSerializable
    {
        public float movementX;
        public float movementY;
        public float movementZ;
        public string playerId;
        public string movementType;
        public double movementDuration;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(movementX);
            e.Writer.Write(movementY);
            e.Writer.Write(movementZ);
            e.Writer.Write(playerId);
            e.Writer.Write(movementType);
            e.Writer.Write(movementDuration);
        }

        /// <summary>
        /// Reads the same order and widths that Serialize writes: three floats, two strings, one
        /// double. Reading any field out of step shifts every later one.
        /// </summary>
        public void Deserialize(DeserializeEvent e)
        {
            movementX = e.Reader.ReadSingle();
            movementY = e.Reader.ReadSingle();
            movementZ = e.Reader.ReadSingle();
            playerId = e.Reader.ReadString();
            movementType = e.Reader.ReadString();
            movementDuration = e.Reader.ReadDouble();
        }
    }
}
