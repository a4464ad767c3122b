using System;
using System.Collections;
using UnityEngine;

namespace Valbezo
{
	// Spending coins, and buying with real money through the app store. Coins are the game's own: spending
	// them works for real. The app store is not on this player: its plain stand-in answers every purchase as
	// cancelled (unpaid) a second later, through the path the store's answer takes (UnitySendMessage to the
	// persistent "ShopManager" object, ShopManager.OnPurchaseCompleted); it has no prices. Only a test's own call
	// may set another answer (StoreAnswer); an answer for a purchase that is not waiting is ignored.
	public class PrivateShopInternalFacade
	{
		public enum EPurchaseResult
		{
			SUCCESS,
			ALREADY_BOUGHT,
			CANCEL,
			INVALID_ITEM,
			FAILED
		}
		
		public static PrivateShopInternalFacade Instance
		{
			get
			{
				if( _instance == null )
					_instance = new PrivateShopInternalFacade();
				return _instance;
			}
		}
		
		public event Action<string, EPurchaseResult>	PurchaseCompleted;
		
		// The store answers purchases.
		public bool		Enabled
		{
			get { return true; }
		}
		
		// A purchase is waiting for the store's answer.
		public bool		Buying
		{
			get { return _buying; }
		}
		
		public bool		SpendMoney( int price )
		{
			ShopItem money = Shop.Instance.GetShopItem( Shop.Instance.MoneyName );
			
			if( price < 0 || money.OwnedCount < price )
				return false;
			
			money.SetOwnedCount( money.OwnedCount - price );
			return true;
		}
		
		public bool		BuyItem( string inAppName )
		{
			if( _buying )
				return false;
			
			_buying = true;
			_pendingInApp = inAppName;
			Debug.Log( "[Shop] Store stand-in: no app store on this player, it answers " + StoreAnswer + " for " + inAppName );
			
			GameObject shopManager = GameObject.Find( "ShopManager" );
			if( shopManager != null )
				Valbezo.Game.CoroutineDownloader.Instance.StartCoroutine( AnswerLater( shopManager, inAppName + "/" + (int)StoreAnswer ) );
			else
				Debug.LogError( "[Shop] No ShopManager object to receive the store's answer for " + inAppName );
			
			return true;
		}
		
		// The store answers a second later, as its far end does once its own dialog is closed.
		IEnumerator		AnswerLater( GameObject shopManager, string answer )
		{
			yield return new WaitForSeconds( 1f );
			shopManager.SendMessage( "OnPurchaseCompleted", answer );
		}
		
		public string	GetItemPriceAsString( string inAppName )
		{
			return string.Empty;
		}
		
		// The store's answer, forwarded by ShopManager.
		public void		OnPurchaseCompleted( string inAppName, int result )
		{
			if( !_buying || inAppName != _pendingInApp )
			{
				Debug.LogWarning( "[Shop] No purchase of " + inAppName + " is waiting: the answer is ignored" );
				return;
			}
			
			_buying = false;
			_pendingInApp = null;
			
			EPurchaseResult ePurchaseResult = Enum.IsDefined( typeof( EPurchaseResult ), result ) ? (EPurchaseResult)result : EPurchaseResult.FAILED;
			Debug.Log( "[Shop] Purchase of " + inAppName + ": " + ePurchaseResult );
			
			if( PurchaseCompleted != null )
				PurchaseCompleted( inAppName, ePurchaseResult );
		}
		
		// What the store stand-in answers; a test may set it, nothing else does.
		internal EPurchaseResult			StoreAnswer = EPurchaseResult.CANCEL;
		
		static PrivateShopInternalFacade	_instance;
		bool								_buying;
		string								_pendingInApp;
	}
}
