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
        /// <summary>
        /// The content is the default texture; only the size matters, so tests can check the width.
        /// </summary>
        public static byte[] Png(int width, int height) => new Texture2D(width, height).EncodeToPNG();

        /// <summary>
        /// The vip flag swaps the key from songCodeName to vipCodeName. Tags are pasted in as a raw
        /// JSON fragment, so each tag carries its own quotes, e.g. "\"pop\",\"dance\"".
        /// </summary>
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
                // For three types the beats fall at 1, 2 and 3 s.
                beats.Add("{\"beatTime\":" + (1 + i) + ",\"duration\":1,\"movementType\":\"" + moveTypes[i] + "\"}");
                // Invariant culture keeps the decimal point a '.', so 1.5 stays valid JSON under
                // any locale.
                moves.Add("{\"motionAverage\":2.5,\"movementTime\":" + (1 + i) + ",\"punchTime\":" + (1.5 + i).ToString(System.Globalization.CultureInfo.InvariantCulture) + "}");
            }
            return "{\"beatTimes\":[" + string.Join(",", beats) + "],\"movementsData\":[" + string.Join(",", moves) + "]}";
        }

        /// <summary>A song .zip: every entry under a folder, as players pack them.</summary>
        public static string Zip(string folder, string code, Dictionary<string, byte[]> entries, string entryFolder = null)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, code + ".zip");
            // The archive is only complete once disposed at the end of the method, so the returned
            // path is readable only after the call.
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach (var entry in entries)
            {
                // A null entryFolder puts every entry under "code/"; "" puts them at the root. In
                // Create mode only one entry stream may be open, so each is disposed before the
                // next.
                using var stream = zip.CreateEntry((entryFolder ?? code + "/") + entry.Key).Open();
                stream.Write(entry.Value);
            }
            return path;
        }

        /// <summary>A song .bundle: the stand-in AssetBundle reads it as a zip of named assets.</summary>
        public static string Bundle(string folder, string code, Dictionary<string, byte[]> entries)
        {
            // Bundle assets sit at the archive root, unlike a zip song's.
            string path = Zip(folder, code, entries, "");
            // Overwrite lets a test install the same song code twice.
            File.Move(path, Path.ChangeExtension(path, ".bundle"), true);
            return Path.ChangeExtension(path, ".bundle");
        }

        /// <summary>A silent WAV (1 kHz, 8-bit mono).</summary>
        public static byte[] Wav(int seconds = 10)
        {
            var data = new MemoryStream();
            using (var w = new BinaryWriter(data))
            {
                // The RIFF size counts everything after its own field: 36 header bytes plus the
                // data, e.g. 10 s gives 10036.
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + seconds * 1000); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // fmt chunk: 16 bytes, PCM, one channel, 1000 samples/s, 1000 bytes/s, 1-byte
                // blocks, 8 bits.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(1000); w.Write(1000); w.Write((short)1); w.Write((short)8);
                // 8-bit PCM is unsigned, so 128 is the silent midpoint.
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(seconds * 1000); w.Write(Enumerable.Repeat((byte)128, seconds * 1000).ToArray());
            }
            return data.ToArray();
        }

        /// <summary>A video file as far as players read it: an MP4 with ftyp and moov/mvhd (timescale 1000, the duration).</summary>
        public static byte[] Mp4(double seconds)
        {
            // A version-0 mvhd body is 100 bytes: timescale at 12, duration at 16 and rate at 20.
            var mvhd = new byte[100];
            BE(mvhd, 12, 1000);
            // Duration in thousandths, truncated: 2.5 s gives 2500.
            BE(mvhd, 16, (int)(seconds * 1000));
            // 0x10000 is a rate of 1.0 in 16.16 fixed point.
            BE(mvhd, 20, 0x10000);
            // The ftyp body is a major brand, a 4-byte minor version and one compatible brand.
            return Box("ftyp", Encoding.ASCII.GetBytes("isom\0\0\x02\0isom")).Concat(Box("moov", Box("mvhd", mvhd))).ToArray();
        }

        static byte[] Box(string type, byte[] body)
        {
            // An MP4 box is a 4-byte size that counts its 8-byte header, then a 4-character type,
            // then the body.
            var box = new byte[8 + body.Length];
            BE(box, 0, box.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(box, 4);
            body.CopyTo(box, 8);
            return box;
        }

        /// <summary>
        /// Writes v big-endian, most significant byte first, as MP4 requires.
        /// </summary>
        static void BE(byte[] b, int at, int v) { for (int i = 0; i < 4; i++) b[at + i] = (byte)(v >> (24 - 8 * i)); }

        /// <summary>
        /// GetBytes adds no byte-order mark.
        /// </summary>
        public static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);
    }
}
