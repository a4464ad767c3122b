using UnityEngine;

namespace Valbezo
{
	// Plain stand-in for the publisher's "get more games" catalogue: it is not on this player, so nothing is
	// displayed. Every call is logged.
	public class GetMoreGames
	{
		private static GetMoreGames _instance = null;

		public static GetMoreGames instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GetMoreGames();
				}
				return _instance;
			}
		}

		// True when the catalogue was displayed: never here.
		public bool DisplayGMG()
		{
			Debug.Log("[GetMoreGames] DisplayGMG: no catalogue on this player, not displayed");
			return false;
		}
	}
}
