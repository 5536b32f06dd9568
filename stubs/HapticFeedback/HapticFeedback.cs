// Stand-in for CandyCoded.HapticFeedback: the scripts only `using` it (haptics do nothing here).
namespace CandyCoded.HapticFeedback
{
    public static class HapticFeedback { }
}
