// Stand-in for NGUI 2.x UIFilledSprite (modified by the studio where noted): a sprite drawn partly filled; its fillAmount is UISprite's.
public class UIFilledSprite : UISprite
{
}
