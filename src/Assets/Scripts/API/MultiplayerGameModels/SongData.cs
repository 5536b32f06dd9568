/*
 * Describes one song entry: code name, title and artist as strings, then difficulty and coach
 * count.
 */
using DarkRift;

namespace MultiplayerGameModels
{
    public class SongData : IDarkRiftSerializable
    {
        public string codeName;
        public string name;
        public string artist;
        public int difficulty;
        public int coachesCount;

        public void Serialize(SerializeEvent e)
        {
            e.Writer.Write(codeName);
            e.Writer.Write(name);
            e.Writer.Write(artist);
            e.Writer.Write(difficulty);
            e.Writer.Write(coachesCount);
        }

        /// <summary>
        /// Reads the three strings and then two Int32 values, in the same order Serialize writes
        /// them.
        /// </summary>
        public void Deserialize(DeserializeEvent e)
        {
            codeName = e.Reader.ReadString();
            name = e.Reader.ReadString();
            artist = e.Reader.ReadString();
            difficulty = e.Reader.ReadInt32();
            coachesCount = e.Reader.ReadInt32();
        }
    }
}
