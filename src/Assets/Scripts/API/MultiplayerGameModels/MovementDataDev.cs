/*
 * Holds a movement sample: three floats, x, y and z, then a double time.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class MovementDataDev : IDarkRiftSerializable
    {
        public float x;
        public float y;
        public float z;
        public double time;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(x);
            e.Writer.Write(y);
            e.Writer.Write(z);
            e.Writer.Write(time);
        }

        /// <summary>
        /// The reader must take three ReadSingle calls and then one ReadDouble to stay aligned with
        /// these widths.
        /// </summary>
        public void Deserialize(DeserializeEvent e)
        {
            x = e.Reader.ReadSingle();
            y = e.Reader.ReadSingle();
            z = e.Reader.ReadSingle();
            time = e.Reader.ReadDouble();
        }
    }
}
