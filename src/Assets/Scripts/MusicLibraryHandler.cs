/// <summary>
/// Declares a static class with no members.
/// </summary>
public static class MusicLibraryHandler
{
}
