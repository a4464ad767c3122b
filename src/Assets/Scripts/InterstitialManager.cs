/*
 * Decides when to show interstitial ads, both on menu switches and on the return from gameplay.
 * SwitchedBetweenTwoMenu counts every switch and checks each InterstitialCondition set in the
 * inspector, matching menus by panel name. A matched condition shows its ad once the single shared
 * counter reaches its threshold. BackFromInGame ignores the conditions and instead waits for a gap
 * of real time. Instance is whichever object ran Awake last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


	/// <summary>
	/// One inspector rule: a null sourceMenu or destinationMenu acts as a wildcard, and
	/// countMenuBetweenAds is the number of switches needed on the shared counter.
	/// </summary>
	[Serializable]
	public class InterstitialCondition
	{	
		public string interstitialName = string.Empty;
		public UIPanel sourceMenu = null;
		public UIPanel destinationMenu = null;
		public int countMenuBetweenAds = 0;

		/// <summary>
		/// When true, showing this rule's ad sets the shared counter back to 0; otherwise the
		/// counter keeps growing and the rule fires on every later match.
		/// </summary>
		public bool seeingTheMenuResetTheCounter = false;
	}

public class InterstitialManager : MonoBehaviour 
{
	/*****************************/
	/******    FIELDS     ********/
	/*****************************/

	[SerializeField]
	private List<InterstitialCondition> _interstitialAdsConditions = new List<InterstitialCondition>();

	[SerializeField]
	private const float DelayBetweenAds = 300;

	private int menuCount = 0;
	/// <summary>
	/// Time.realtimeSinceStartup of the last ad shown by BackFromInGame; because it starts at 0, no
	/// ad is shown in the first 300 seconds of the run.
	/// </summary>
	private float timerCount = 0;

	/*****************************/
	/******    SINGLETON    ******/
	/*****************************/

	private static InterstitialManager _instance = null;
	public static InterstitialManager Instance {
		get {
			return _instance;
		}
	}

	/*****************************/
	/*******   METHOD    *********/
	/*****************************/

	void Awake () {
		// Handle the singleton
		if (_instance != null) {
			Debug.LogError("There is multiple instance of the Interstitial Manager!!!!");
		}
		_instance = this;
	}

	private void ShowInterstitial(InterstitialCondition condition)
	{
		// Example: with a threshold of 3 and the reset flag on, the third switch shows the ad and
		// restarts the count; a threshold of 0 fires on every match.
		if ( this.menuCount >= condition.countMenuBetweenAds ) {
			Debug.Log("[Ads] Show interstitial named "+ condition.interstitialName);
			Valbezo.Ads.Instance.ShowInterstitial (condition.interstitialName);
			if(condition.seeingTheMenuResetTheCounter)
				this.menuCount = 0;
		}
	}

	public void BackFromInGame()
	{
		Debug.Log ("[Ads] Show interstitial from back ingame : " + (Time.realtimeSinceStartup - this.timerCount));
		if ((Time.realtimeSinceStartup - this.timerCount) > InterstitialManager.DelayBetweenAds) 
		{
			this.timerCount = Time.realtimeSinceStartup;
			Valbezo.Ads.Instance.ShowInterstitial (string.Empty);
		}
	}

	public void SwitchedBetweenTwoMenu(UIPanel source, UIPanel destination)
	{
		// Incremented before the checks, so the current switch counts toward the threshold.
		this.menuCount++;

		// Every condition is tested, so one switch can show several ads, and a reset made by an
		// earlier rule lowers the count seen by later ones.
		foreach (InterstitialCondition condition in _interstitialAdsConditions)
		{
			// Panels are compared by GameObject name, not by reference, and a rule with both menus
			// set needs both panels to be non-null.
			if( condition.sourceMenu && condition.destinationMenu && source && destination
			   && condition.sourceMenu.name.Equals(source.name )&& condition.destinationMenu.name.Equals(destination.name))
			{
				this.ShowInterstitial(condition);
			}
			else if ( condition.sourceMenu == null && condition.destinationMenu && destination
			   && condition.destinationMenu.name.Equals(destination.name))
			{
				this.ShowInterstitial(condition);
			}
			else if ( condition.destinationMenu == null && condition.sourceMenu && source
			   && condition.sourceMenu.name.Equals(source.name))
			{
				this.ShowInterstitial(condition);
			}
			else if ( condition.sourceMenu == null && condition.destinationMenu == null )
			{
				this.ShowInterstitial(condition);
			}
		}
	}
}
