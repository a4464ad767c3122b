/*
 * Debug console handlers for the ad, offer and analytics services. Each public method takes the
 * argument array that the console passes by name through SendMessage, reads the first element as a
 * sub-command string and calls the matching singleton service, logging what it does. In most
 * handlers an unmatched sub-command does nothing. The offerwall path chains two callbacks: showing
 * the offerwall hands over CallbackToCheckCoins, which then asks for coins with
 * offerwallCompletionHandler as the result handler.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugConsoleBusiness : MonoBehaviour {

	private System.Action<int, string> completionActionTest;

///////////////////////////////
// Chartboost
///////////////////////////////
	public void		Chartboost( object []args )
	{
		// The first argument is the value picked from the console's first argument menu. ToString
		// lets any boxed JSON value be compared as a string.
		string sCommand = args[0].ToString();

		if(sCommand == "Init")
		{
			Debug.Log("Chartboost.Initialize");
			Valbezo.Chartboost.Instance.Initialize();
		}
		else if(sCommand == "Cache")
		{
			Debug.Log("Chartboost.CacheInterstitial");
			// Caching and showing pass an empty location string.
			Valbezo.Chartboost.Instance.CacheInterstitial(string.Empty);
		}
		else if(sCommand == "Show")
		{
			Debug.Log("Chartboost.ShowInterstitial");
			Valbezo.Chartboost.Instance.ShowInterstitial(string.Empty);
		}
	}
	
///////////////////////////////
// Chillingo
///////////////////////////////
	public void		Chillingo( object []args )
	{
		string sCommand = args[0].ToString();

		if(sCommand == "Init")
		{
			Debug.Log("Chillingo.Initialize");
			Valbezo.ChillingoOfferSDK.Instance.Initialize();
		}
		else if(sCommand == "Hide")
		{
			Debug.Log("Chillingo.HideBubbles");
			Valbezo.ChillingoOfferSDK.Instance.HideBubbles();
		}
		else if(sCommand == "Show")
		{
			Debug.Log("Chillingo.ShowBubbles");
			Valbezo.ChillingoOfferSDK.Instance.ShowBubbles();
		}
	}
	
///////////////////////////////
// GetMoreGames
///////////////////////////////
	public void		GetMoreGames( object []args )
	{
		// Takes no arguments; only the boolean result of the display call is logged.
		bool bReturnVal = Valbezo.GetMoreGames.instance.DisplayGMG();
		Debug.Log("GetMoreGames.displayGMG returned: " + bReturnVal);
	}
	
///////////////////////////////
// Flurry Test
///////////////////////////////
	public void		Flurry( object []args )
	{
		string sCommand = args[0].ToString();

		// The dictionary is created before the branch, so the fallback event is logged with an
		// empty parameter set rather than null.
		Dictionary<string, string> paramsDictionary = new Dictionary<string, string>();

		if(sCommand == "LogFakeEventParams")
		{
			// Fixed test values, one numeric-looking and one text, show whether parameters reach
			// the logged event.
			paramsDictionary.Add("fakeparam1", "42");
			paramsDictionary.Add("fakeparam2", "hello");
			
			Valbezo.Analytics.instance.LogEvent("fakeEvent", paramsDictionary);
		}
		else
		{
			// Any sub-command other than LogFakeEventParams lands here.
			Valbezo.Analytics.instance.LogEvent("fakeEventEmpty", paramsDictionary);
		}
	}
	
///////////////////////////////
// FlurryAds
///////////////////////////////
	public void		FlurryAds( object []args )
	{
	}
	private void OnCoinsGetByOfferWall(int n, string str)
	{
		Debug.Log("[FlurryAds] OnCoinsGetByOfferWall" + n + " " + str);
	}
	
///////////////////////////////
// Pocket Change
///////////////////////////////
	public void		PocketChange( object []args )
	{
		string sCommand = args[0].ToString();

		if(sCommand == "Init")
		{
			Debug.Log("PocketChange.Initialize");
			Valbezo.PocketChange.instance.Initialize();
		}
		else if(sCommand == "OpenShop")
		{
			Debug.Log("PocketChange.OpenShop");
			Valbezo.PocketChange.instance.OpenShop();
		}
		else if(sCommand == "HasReward")
		{
			bool bHasReward = Valbezo.PocketChange.instance.HasReward();
			Debug.Log("PocketChange.HasReward: " + bHasReward);
		}
		else if(sCommand == "DisplayReward")
		{
			Debug.Log("PocketChange.DisplayReward");
			Valbezo.PocketChange.instance.DisplayReward();
		}
		else if(sCommand == "RewardTokens")
		{
			Debug.Log("PocketChange.RewardTokens");
			Valbezo.PocketChange.instance.RewardTokens();
		}
	}
	
///////////////////////////////
// AdBanners
///////////////////////////////
	public void		AdsBanners( object []args )
	{
		string sCommand = args[0].ToString();

		if(sCommand == "Show")
		{
			Debug.Log("Valbezo.Ads.ShowBanner.");
			// Banner and interstitial calls pass the same placement name, "Menu".
			Valbezo.Ads.Instance.ShowBanner("Menu");
		}
		else if(sCommand == "Hide")
		{
			Debug.Log("Valbezo.Ads.HideBanner.");
			Valbezo.Ads.Instance.HideBanner();
		}
	}
	
///////////////////////////////
// AdInterstitials
///////////////////////////////
	public void		AdsInterstitials( object []args )
	{
		string sCommand = args[0].ToString();

		if(sCommand == "Cache")
		{
			Debug.Log("Valbezo.Ads.CacheInterstitial.");
			Valbezo.Ads.Instance.CacheInterstitial("Menu");
		}
		else if(sCommand == "Show")
		{
			Debug.Log("Valbezo.Ads.ShowInterstitial.");
			Valbezo.Ads.Instance.ShowInterstitial("Menu");
		}
		else if(sCommand == "ShowSplash")
		{
			Debug.Log("Valbezo.Ads.ShowSplashInterstitial.");
			// The splash interstitial takes no placement name.
			Valbezo.Ads.Instance.ShowSplashInterstitial();
		}
	}
	
///////////////////////////////
// AdsOfferwall
///////////////////////////////
	void offerwallCompletionHandler(int iAmount, string sError, Valbezo.IAdsOfferProvider provider, string sContext)
	{
		// Result handler for the coin check. An amount above zero and a non-empty error are tested
		// separately, so one call can log both.
		Debug.Log ("offerwallCompletionHandler");
		if(iAmount > 0)
		{
			Debug.Log ("AdsOfferwall: received " + iAmount);
		}
		if(sError.Length > 0)
		{
			Debug.Log ("AdsOFferwall: error= " + sError);
		}
	}
	
	void CallbackToCheckCoins ()
	{
		// Runs when the offerwall calls back, then asks the ads service for earned coins and
		// routes the result to offerwallCompletionHandler.
		Valbezo.Ads.Instance.CheckCoinsOnAds(this.offerwallCompletionHandler);
	}
	
	public void		AdsOfferwall( object []args )
	{
		string sCommand = args[0].ToString();

		if(sCommand == "Show")
		{
			Debug.Log("Valbezo.Ads.ShowOfferwall");
			// The method group is passed as the callback, so the coin check only starts once the
			// offerwall hands control back.
			Valbezo.Ads.Instance.ShowOfferwall(this.CallbackToCheckCoins);
		}
		else if(sCommand == "Check")
		{
		}
	}
}
