using Valbezo.Game;

namespace Valbezo
{
	// A shop entry can be bought only once a value of the player's progress (e.g. "playerLevelIndex")
	// compares as asked to a number.
	public class GameplayDependency : Dependency
	{
		public enum EOperation
		{
			E_OPERATION_INT_GREATER,
			E_OPERATION_INT_GREATER_OR_EQUAL
		}
		
		public readonly EOperation	Operation;
		public readonly int			IntCompareValue;
		public readonly string		SaveKey;
		
		public GameplayDependency( string saveKey, EOperation operation, int intCompareValue )
		{
			SaveKey = saveKey;
			Operation = operation;
			IntCompareValue = intCompareValue;
		}
		
		public override bool	CheckIntegrity()
		{
			return !string.IsNullOrEmpty( SaveKey );
		}
		
		public override bool	IsDependencySatisfied()
		{
			int value;
			if( !UserSettings.Instance.GetStoredValue( EEnvDict.ENV_GLOBAL, SaveKey, out value ) )
				value = 0;
			
			return Operation == EOperation.E_OPERATION_INT_GREATER ? value > IntCompareValue : value >= IntCompareValue;
		}
		
		// The player's progress does not change with a purchase.
		public override bool	IsDependencyVirtuallySatisfied( VirtualShopSave virtualSave )
		{
			return IsDependencySatisfied();
		}
	}
}
