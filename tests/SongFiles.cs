// Test data made by the tests: song archives in the formats the game reads (songdata, lyrics, motion data, images).
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Tests
{
    public static class SongFiles
    {
        public static byte[] Png(int width, int height) => new Texture2D(width, height).EncodeToPNG();

        public static string SongData(string code, int players = 1, int bpm = 120, string tags = "\"pop\"", bool vip = false, int difficulty = 1) =>
            "{\"songdata\":[{\"" + (vip ? "vipCodeName" : "songCodeName") + "\":\"" + code + "\",\"songName\":\"" + code + " song\",\"artist\":\"The Artist\",\"bpm\":" + bpm +
            ",\"difficulty\":" + difficulty + ",\"lyricsType\":0,\"menuColor\":\"FF0000\",\"menuSecondaryColor\":\"00FF00\",\"lyricsColor\":\"FFFF00\",\"players\":" + players +
            ",\"coaches\":[\"Coach\"],\"coachesLevel\":[1],\"version\":1,\"tags\":[" + tags + "]}]}";

        /// <summary>Motion data: one move a second from 1 s, the given types in turn.</summary>
        public static string MotionData(params string[] moveTypes)
        {
            var beats = new List<string>();
            var moves = new List<string>();
            for (int i = 0; i < moveTypes.Length; i++)
            {
                beats.Add("{\"beatTime\":" + (1 + i) + ",\"duration\":1,\"movementType\":\"" + moveTypes[i] + "\"}");
                moves.Add("{\"motionAverage\":2.5,\"movementTime\":" + (1 + i) + ",\"punchTime\":" + (1.5 + i).ToString(System.Globalization.CultureInfo.InvariantCulture) + "}");
            }
            return "{\"beatTimes\":[" + string.Join(",", beats) + "],\"movementsData\":[" + string.Join(",", moves) + "]}";
        }

        /// <summary>A song .zip: every entry under a folder, as players pack them.</summary>
        public static string Zip(string folder, string code, Dictionary<string, byte[]> entries, string entryFolder = null)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, code + ".zip");
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach (var entry in entries)
            {
                using var stream = zip.CreateEntry((entryFolder ?? code + "/") + entry.Key).Open();
                stream.Write(entry.Value);
            }
            return path;
        }

        /// <summary>A song .bundle: the stand-in AssetBundle reads it as a zip of named assets.</summary>
        public static string Bundle(string folder, string code, Dictionary<string, byte[]> entries)
        {
            string path = Zip(folder, code, entries, "");
            File.Move(path, Path.ChangeExtension(path, ".bundle"), true);
            return Path.ChangeExtension(path, ".bundle");
        }

        /// <summary>A silent WAV (1 kHz, 8-bit mono).</summary>
        public static byte[] Wav(int seconds = 10)
        {
            var data = new MemoryStream();
            using (var w = new BinaryWriter(data))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + seconds * 1000); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(1000); w.Write(1000); w.Write((short)1); w.Write((short)8);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(seconds * 1000); w.Write(Enumerable.Repeat((byte)128, seconds * 1000).ToArray());
            }
            return data.ToArray();
        }

        public static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);
    }
}
