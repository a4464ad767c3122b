using UnityEngine;

// Plain stand-in for the rewarded-video reward: there is no video ad network on this player (see Valbezo.Ads,
// which never calls back with coins). Were it called, it would only log: no coins ever come from it.
public static class WatchVideo
{
	public static void CallbackToSaveCoins(int amount, string error, Valbezo.IAdsOfferProvider provider, string context)
	{
		Debug.Log("[WatchVideo] CallbackToSaveCoins(" + amount + ", " + error + ", " + context + "): no video ads here, no coins given");
	}
}
