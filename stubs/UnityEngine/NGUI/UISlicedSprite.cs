// Stands in for NGUI's UISlicedSprite: a nine-sliced UISprite (nothing of its own is used).
public class UISlicedSprite : UISprite
{
}
