// Stands in for NGUI's AnimationOrTween.Direction: the way a tween is playing.
namespace AnimationOrTween
{
    public enum Direction
    {
        Reverse = -1,
        Forward = 1,
    }
}
