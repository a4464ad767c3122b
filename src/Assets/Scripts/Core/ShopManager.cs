/*
 * Unity component that survives scene loads and turns a "name/result" purchase message into a call
 * on PrivateShopInternalFacade.
 */
using UnityEngine;
using Valbezo.Game;
using Valbezo;


public class ShopManager : MonoBehaviour {
	
	void Awake()
	{
        this.gameObject.name = this.GetType().ToString();
		DontDestroyOnLoad( this );
	}
	
	void		OnPurchaseCompleted( string sParameters )
	{
		int		iResult = -1;
		// Example: "coins/0" splits into two parts and forwards ("coins", 0); any other part
		// count, or a non-numeric result, is logged as an error.
		string[]	args = sParameters.Split( '/' );
		bool		bOk = 2 == args.Length;
		
		if( bOk )
			bOk &= int.TryParse( args[1], out iResult );
		
		if( bOk )
			Valbezo.PrivateShopInternalFacade.Instance.OnPurchaseCompleted( args[0], iResult );
		else
			Debug.LogError( "Invalid call ShopManager.OnPurchaseCompleted. sParameters=" + sParameters );
	}
}
