// Which background track MusicPlayer plays.
public enum MusicType
{
    None,
    Background,
    Battle
}
