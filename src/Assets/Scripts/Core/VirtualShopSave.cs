using System.Collections.Generic;
using Valbezo.Game;

namespace Valbezo
{
	// Save values as they would be after a purchase, without touching the save: the shop checks what a pack
	// would give against the dependencies of its items.
	public class VirtualShopSave
	{
		public bool		GetEntry( EEnvDict dict, string key, out int value )
		{
			return _entries.TryGetValue( new KeyValuePair<EEnvDict, string>( dict, key ), out value );
		}
		
		public void		SetEntry( EEnvDict dict, string key, int value )
		{
			_entries[new KeyValuePair<EEnvDict, string>( dict, key )] = value;
		}
		
		Dictionary<KeyValuePair<EEnvDict, string>, int>	_entries = new Dictionary<KeyValuePair<EEnvDict, string>, int>();
	}
}
