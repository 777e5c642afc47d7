// The project's own MusicType, rebuilt from its callers: which background track MusicPlayer plays.
public enum MusicType
{
    None,
    Background,
    Battle
}
