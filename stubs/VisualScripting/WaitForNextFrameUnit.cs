// Stand-in for Unity Visual Scripting (Unity.VisualScripting): the scripts yield a WaitForNextFrameUnit from a
// coroutine, which (as any object Unity doesn't know) waits one frame.
namespace Unity.VisualScripting
{
    public class WaitForNextFrameUnit { }
}
