// Stand-in of NGUI 2's UISlicedSprite: a nine-sliced UISprite.
public class UISlicedSprite : UISprite
{
}
