// Stand-in for NGUI 2.x UITiledSprite (modified by the studio where noted): a sprite drawn tiled; here only its type matters.
public class UITiledSprite : UISlicedSprite
{
}
