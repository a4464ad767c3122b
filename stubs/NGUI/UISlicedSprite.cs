// Stand-in for NGUI 2.x UISlicedSprite (modified by the studio where noted): a sprite drawn in nine slices; here only its type matters.
public class UISlicedSprite : UISprite
{
}
