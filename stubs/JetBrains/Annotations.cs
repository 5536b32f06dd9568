// Stand-in for JetBrains.Annotations: the scripts only `using` it.
namespace JetBrains.Annotations
{
    /// <summary>Placeholder: the scripts only `using` this namespace.</summary>
    public static class AnnotationsPlaceholder { }
}
