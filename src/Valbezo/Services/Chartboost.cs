using UnityEngine;

namespace Valbezo
{
	// Plain stand-in for the Chartboost ad network: it is not on this player. Nothing is cached or shown; every
	// call is logged.
	public class Chartboost
	{
		private static Chartboost _instance = null;

		public static Chartboost Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Chartboost();
				}
				return _instance;
			}
		}

		public void Initialize()
		{
			Debug.Log("[Chartboost] Initialize: no Chartboost on this player");
		}

		public void CacheInterstitial(string location)
		{
			Debug.Log("[Chartboost] CacheInterstitial(" + location + "): no Chartboost, nothing cached");
		}

		public void ShowInterstitial(string location)
		{
			Debug.Log("[Chartboost] ShowInterstitial(" + location + "): no Chartboost, nothing shown");
		}
	}
}
