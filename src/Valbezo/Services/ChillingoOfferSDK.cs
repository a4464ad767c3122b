using UnityEngine;

namespace Valbezo
{
	// Plain stand-in for Chillingo's offer SDK (the offer bubbles): it is not on this player. Nothing is shown;
	// every call is logged.
	public class ChillingoOfferSDK
	{
		private static ChillingoOfferSDK _instance = null;

		public static ChillingoOfferSDK Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ChillingoOfferSDK();
				}
				return _instance;
			}
		}

		public void Initialize()
		{
			Debug.Log("[Chillingo] Initialize: no Chillingo offers on this player");
		}

		public void ShowBubbles()
		{
			Debug.Log("[Chillingo] ShowBubbles: no Chillingo offers, nothing shown");
		}

		public void HideBubbles()
		{
			Debug.Log("[Chillingo] HideBubbles: no bubbles are shown");
		}
	}
}
