// The scenes of the build, in build-index order.
public enum GameScenes
{
    Boot,
    GameMenu
}
