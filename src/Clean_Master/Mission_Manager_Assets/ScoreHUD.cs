/*
 * Bundles score, timer, money and multiplier sprites and labels so Unity can serialize them inside
 * another component.
 */
using UnityEngine;

[System.Serializable]
public class ScoreHUD
{
	public UISprite cup;
	public UISprite noCup;
	public UILabel scorePoint;
	public UILabel missionTimer;
	public UILabel dollarAmount;
	
	/// <summary>
	/// Separate sprites for multipliers two through five, plus a combo sprite.
	/// </summary>
	public UISprite multiplier2;
	public UISprite multiplier3;
	public UISprite multiplier4;
	public UISprite multiplier5;
	public UISprite multiplierCombo;
	
	public UILabel newHighScore;
}
