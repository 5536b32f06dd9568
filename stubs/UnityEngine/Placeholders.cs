// Stand-in for engine namespaces that the scripts only `using` (nothing in them is called): UnityEngine.Windows,
// UnityEngine.Android, UnityEngine.Animations, UnityEngine.SocialPlatforms.Impl and Unity.Profiling.
namespace UnityEngine.Windows
{
    public static class WindowsPlaceholder { }
}

namespace UnityEngine.Android
{
    public static class AndroidPlaceholder { }
}

namespace UnityEngine.Animations
{
    public static class AnimationsPlaceholder { }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public static class SocialPlatformsPlaceholder { }
}

namespace Unity.Profiling
{
    public static class ProfilingPlaceholder { }
}
