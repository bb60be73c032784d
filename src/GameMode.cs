/// <summary>
/// The play mode a level scene's player is built with.
/// </summary>
public enum GameMode
{
    levels,
    endless
}
