/*
 * Turns a glow sprite on when the bunker is at or below 20% health or the wave's enemy ratio is at
 * or above 75%. It turns the glow off only once the bunker is back to at least 40% and the ratio
 * is at most 25%. The gap between these thresholds keeps the glow from toggling around a single
 * value. A missing bunker or wave manager counts as fine when switching off and never triggers
 * switching on.
 */
using UnityEngine;

public class AirSupportButtonGlow : MonoBehaviour {

	private bool _glowing;
	private UISprite _glowingSprite;

	void Start () {
	
		_glowingSprite = GetComponent<UISprite>();
	
	}
	
	void Update () {
	
		if ( _glowing )
		{
			if ( ( Bunker.Instance == null || Bunker.Instance.hitPointProperties.HitPointRatio >= 0.4f ) && 
			( WaveManager.Instance == null || WaveManager.Instance.RatioOfEnemies <= 0.25f) )
			{
				_glowing = false;
				
				if (_glowingSprite != null){
					_glowingSprite.enabled = _glowing;
				}
			}
		}
		else
		{
			if ( ( Bunker.Instance != null && Bunker.Instance.hitPointProperties.HitPointRatio <= 0.2f ) || 
			     ( WaveManager.Instance != null && WaveManager.Instance.RatioOfEnemies >= 0.75f ) )
			{
				_glowing = true;
				
				if (_glowingSprite != null){
					_glowingSprite.enabled = _glowing;
				}
			}
		}
		
		// Makes the sprite match _glowing every frame, even on frames where no threshold was
		// crossed.
		if (_glowingSprite != null){
			if ( (_glowingSprite.enabled == true && _glowing == false) || (_glowingSprite.enabled == false && _glowing == true))
			{
				_glowingSprite.enabled = _glowing;
			}
		}
	
	}
	
	void OnEnable () {
		
		// Reapplies the glow state on re-enable; before Start has run the sprite is still null,
		// and nothing happens.
		if (_glowingSprite != null){
			_glowingSprite.enabled = _glowing;
		}
	
	}
}
