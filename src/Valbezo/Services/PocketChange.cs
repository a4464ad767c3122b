using UnityEngine;

namespace Valbezo
{
	// Plain stand-in for the PocketChange rewards service: it is not on this player. The component stays
	// disabled (the map screen hides its button then); there is never a reward, and no tokens, coins or items
	// ever come from it. Every call is logged.
	public class PocketChange : MonoBehaviour
	{
		private static PocketChange _instance = null;

		// No scene here carries it: the first use puts one on a GameObject kept across levels.
		public static PocketChange instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType(typeof(PocketChange)) as PocketChange;
				}
				if (_instance == null)
				{
					GameObject holder = new GameObject("PocketChange");
					DontDestroyOnLoad(holder);
					_instance = holder.AddComponent<PocketChange>();
				}
				return _instance;
			}
		}

		void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
			}
			// The service is not available: it stays off.
			enabled = false;
		}

		public void Initialize()
		{
			Debug.Log("[PocketChange] Initialize: no PocketChange on this player");
		}

		public bool HasReward()
		{
			return false;
		}

		public void DisplayReward()
		{
			Debug.Log("[PocketChange] DisplayReward: no reward");
		}

		public void RewardTokens()
		{
			Debug.Log("[PocketChange] RewardTokens: no PocketChange on this player, no tokens given");
		}

		public void OpenShop()
		{
			Debug.Log("[PocketChange] OpenShop: no PocketChange on this player, not shown");
		}
	}
}
