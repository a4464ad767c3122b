using UnityEngine;

namespace Valbezo
{
	// Plain stand-in for the cloud save service: there is no cloud here. Nothing is sent or fetched, and the
	// local save is left untouched. Every call is logged.
	public class DistantSaveCloud
	{
		private static DistantSaveCloud _instance = null;

		public static DistantSaveCloud Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new DistantSaveCloud();
				}
				return _instance;
			}
		}

		public void Initialize()
		{
			Debug.Log("[DistantSaveCloud] Initialize: no cloud save on this player");
		}

		public void CheckAccess()
		{
			Debug.Log("[DistantSaveCloud] CheckAccess: no cloud save on this player, no access");
		}

		public void SendDistantSave()
		{
			Debug.Log("[DistantSaveCloud] SendDistantSave: no cloud save, nothing sent");
		}

		public void GetDistantSave()
		{
			Debug.Log("[DistantSaveCloud] GetDistantSave: no cloud save, the local save is untouched");
		}
	}
}
