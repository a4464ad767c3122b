using System;
using UnityEngine;

namespace Valbezo
{
	// Plain stand-in for the ad networks (banners, interstitials, offer bubbles, offerwall): there is no ad
	// network on this player. Nothing is shown or cached; every call is logged. Once DisableAds is called (the
	// player owns "NoAdvertisementItem") ads are off, and show calls say so. No coins are ever granted by an ad:
	// the offerwall and coin-check callbacks are never called.
	public class Ads
	{
		private static Ads _instance = null;
		private static bool _adsDisabled = false;

		public static Ads Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Ads();
				}
				return _instance;
			}
		}

		public static void DisableAds()
		{
			_adsDisabled = true;
			Debug.Log("[Ads] Ads disabled");
		}

		public void ShowBanner(string placement)
		{
			LogShow("ShowBanner(" + placement + ")");
		}

		public void HideBanner()
		{
			Debug.Log("[Ads] HideBanner: no banner is shown");
		}

		// No banner is ever shown, so it takes no room on the screen.
		public float GetBannerAdsHeightInRatio()
		{
			Debug.Log("[Ads] GetBannerAdsHeightInRatio: no banner, 0");
			return 0.0f;
		}

		public void CacheInterstitial(string placement)
		{
			LogShow("CacheInterstitial(" + placement + ")");
		}

		public void ShowInterstitial(string placement)
		{
			LogShow("ShowInterstitial(" + placement + ")");
		}

		public void ShowSplashInterstitial()
		{
			LogShow("ShowSplashInterstitial");
		}

		public void ShowBubbles()
		{
			LogShow("ShowBubbles");
		}

		public void HideBubbles()
		{
			Debug.Log("[Ads] HideBubbles: no bubbles are shown");
		}

		// The offerwall is not shown, so it is never closed: onClosed is not called.
		public void ShowOfferwall(Action onClosed)
		{
			LogShow("ShowOfferwall");
		}

		// No ad network has coins for the player: the callback is never called.
		public void CheckCoinsOnAds(Action<int, string, IAdsOfferProvider, string> coinsReceived)
		{
			Debug.Log("[Ads] CheckCoinsOnAds: no ad network, no coins");
		}

		private void LogShow(string call)
		{
			if (_adsDisabled)
			{
				Debug.Log("[Ads] " + call + ": ads are disabled");
			}
			else
			{
				Debug.Log("[Ads] " + call + ": no ad network, nothing shown");
			}
		}
	}
}
