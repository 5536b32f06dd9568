// Stand-in for Unity's video module: a clip knows its file; the VideoPlayer is added with the media stand-ins.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public string originalPath { get; }
        public double length { get; set; }
        public VideoClip(string path) { originalPath = path; name = System.IO.Path.GetFileNameWithoutExtension(path); }
    }
}
