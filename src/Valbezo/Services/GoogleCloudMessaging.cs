using UnityEngine;

namespace Valbezo
{
	// Plain stand-in for Google Cloud Messaging (push notifications): it is not on this player. Registering or
	// unregistering is only logged; no notification ever arrives.
	public class GoogleCloudMessaging
	{
		private static GoogleCloudMessaging _instance = null;

		public static GoogleCloudMessaging Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GoogleCloudMessaging();
				}
				return _instance;
			}
		}

		public void Register(bool register)
		{
			Debug.Log("[GoogleCloudMessaging] Register(" + register + "): no push notifications on this player, nothing sent");
		}
	}
}
