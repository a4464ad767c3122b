/*
 * Shows the price, promotion badge and owned count of one shop entry, found by name, on the
 * widgets under this object, and handles the buy button. Start finds child widgets by their exact
 * GameObject names. Setting ShopEntryName looks up the entry, moves the OwnedCountHasChanged
 * subscription to it and calls Refresh. Refresh decides visibility and text from the entry's typed
 * views. A buy click either explains why buying is impossible, through a popup or a log, or buys.
 * In-app purchases listen once for their completion result.
 */
using System;
using UnityEngine;
using System.Linq;
using Valbezo;

public class SerializedPriceEntry : MonoBehaviour {

	#region Serialized Data
	[SerializeField]
	private string _shopEntryName = string.Empty;
	#endregion // Serialized Data

	#region Private Attributes
	private UILabel _normalPrice;
	private UILabel _promotedOldPrice;
	private UILabel _promotedNewPrice;
	private UILabel _promoLabel;
	private UILabel _ownedCountLabel;
	private UIButton _buyButton;
	private UISprite _dollarsSprite;
	private GameObject _normalPriceContainer;
	private GameObject _promotedPriceContainer;
	private GameObject _promotedBadge;
	private GameObject _partiallyOwnedBadge;
	private ShopEntry _entry;
	/// <summary>
	/// Localisation keys set on the promo badge for two-for-one and replacing-price promotions.
	/// </summary>
	private static readonly string _2For1KeyLoc = "Menu_Sale2For1";
	private static readonly string _promoKeyLoc = "Menu_SalePriceReduced";
	#endregion // Private Attributes

	#region Private Properties
	/// <summary>
	/// These typed views return null both when there is no entry and when the entry is not of that
	/// kind.
	/// </summary>
	protected ShopItem EntryAsItem {
		get {
			return _entry != null ? _entry.EntryAsItem : null;
		}
	}

	protected ShopPack EntryAsPack {
		get {
			return _entry != null ? _entry.EntryAsPack : null;
		}
	}

	protected ShopInApp EntryAsInApp {
		get {
			return _entry != null ? _entry.EntryAsInApp : null;
		}
	}

	protected IShopEntryBuyableWithVirtualMoney EntryAsBuyableWithVirtualMoney {
		get {
			return _entry != null ? _entry.EntryAsBuyableWithVirtualMoney : null;
		}
	}

	protected IShopEntryMadeOfShopItems EntryAsShopItemsContainer {
		get {
			return _entry != null ? _entry.EntryAsShopItemsContainer : null;
		}
	}
	#endregion // Private Properties

	#region Public Properties
	public string ShopEntryName {
		get {
			return _shopEntryName;
		}
		set {
			// The old entry is unsubscribed before the new one is taken, so only the current entry
			// triggers Refresh. Re-setting the same name does not double the subscription.
			if (_entry != null) {
				_entry.OwnedCountHasChanged -= OwnedCountHasChanged;
			}
			_shopEntryName = value;

			_entry = Shop.Instance.GetShopEntry(_shopEntryName);

			if (_entry != null) {
				_entry.OwnedCountHasChanged += OwnedCountHasChanged;
			} else {
				Debug.LogError("[SerializedPriceEntry] \"" + _shopEntryName + "\" is not an entry of the shop!");
			}

			// Runs even when the lookup failed; Refresh then hides the buy button and price
			// widgets.
			Refresh();
		}
	}

	public ShopEntry ShopEntry {
		get {
			return _entry;
		}
		set {
			// A null entry goes through the same lookup with an empty name.
			ShopEntryName = value != null ? value.Name : string.Empty;
		}
	}
	#endregion // Public Properties

	#region MonoBehaviour
	void Start () {
		// Widgets are matched by exact name. A renamed child leaves its field null, and every
		// later use of that field is skipped.
		foreach (UILabel label in GetComponentsInChildren<UILabel>()) {
			if (label.name.Equals("Label_NormalPrice")) {
				_normalPrice = label;
			} else if (label.name.Equals("Label_Promo_OldPrice")) {
				_promotedOldPrice = label;
			} else if (label.name.Equals("Label_Promo_NewPrice")) {
				_promotedNewPrice = label;
			} else if (label.name.Equals("Label_Promo_Badge")) {
				_promoLabel = label;
			} else if (label.name.Equals("Label_Availability")) {
				_ownedCountLabel = label;
			}
		}

		_buyButton = GetComponentsInChildren<UIButton> ().FirstOrDefault (button => button.name.Equals ("Button_Buy"));
		_dollarsSprite = GetComponentsInChildren<UISprite> ().FirstOrDefault (sprite => sprite.name.Equals ("Sprite_Dollar"));

		Transform partiallyOwnedTransform = transform.Find ("PartiallyOwnedBadge");
		_partiallyOwnedBadge = partiallyOwnedTransform != null ? partiallyOwnedTransform.gameObject : null;
		
		// The containers are the parents of the labels, so each label's parent holds the whole
		// group to show or hide.
		_normalPriceContainer = _normalPrice != null ? _normalPrice.transform.parent.gameObject : null;
		_promotedPriceContainer = _promotedOldPrice != null ? _promotedOldPrice.transform.parent.gameObject : null;
		_promotedBadge = _promoLabel != null ? _promoLabel.transform.parent.gameObject : null;

		// Assigning the name again after the lookup makes Refresh run with the widgets found. With
		// an empty name, the widgets stay as authored.
		if (_shopEntryName != null && _shopEntryName != string.Empty) {
			ShopEntryName = _shopEntryName; // well, not really useful...
		}
	}

	void OnDestroy () {
		// Unsubscribing keeps the entry from calling Refresh on a destroyed object.
		if (_entry != null) {
			_entry.OwnedCountHasChanged -= OwnedCountHasChanged;
		}
	}
	#endregion // MonoBehaviour

	#region Private Methods
	private void Refresh() {
		// With no entry, the partially-owned badge, dollar sprite and owned-count label are left
		// as they were.
		if (_entry == null) {
			Debug.LogError("[SerializedPriceEntry] shop entry is null!!!");
			if (_buyButton != null) NGUITools.SetActive(_buyButton.gameObject, false);
			if (_promotedBadge != null) NGUITools.SetActive(_promotedBadge, false);
			if (_normalPriceContainer != null) NGUITools.SetActive(_normalPriceContainer, false);
			if (_promotedPriceContainer != null) NGUITools.SetActive(_promotedPriceContainer, false);
			return;
		}

		ShopItem itemFromEntry = EntryAsItem;
		bool isAnItem = itemFromEntry != null;

		IShopEntryBuyableWithVirtualMoney entryBuyableWithVirtualMoney = EntryAsBuyableWithVirtualMoney;
		bool isBuyableWithVirtualMoney = entryBuyableWithVirtualMoney != null;

		IShopEntryMadeOfShopItems shopItemsContainerFromEntry = EntryAsShopItemsContainer;
		bool isAnItemsContainer = shopItemsContainerFromEntry != null;

		// A bundle bought with virtual money that contains owned items lowering its cost shows in
		// the promoted layout. Its old price is the price without that reduction.
		bool isAPartiallyOwnedItemsBundle = isAnItemsContainer && isBuyableWithVirtualMoney && shopItemsContainerFromEntry.ContainsOwnedItemsReducingCost();
		bool dependenciesAreSatisfied = _entry.DependenciesAreSatisfied;
		// An entry is buyable unless it is non-consumable and already owned, or its dependencies
		// are unmet. Each badge and the dollar sprite below are hidden whenever it is not buyable.
		bool entryIsBuyable = !_entry.NonConsumableAndOwned && dependenciesAreSatisfied;
		if (!dependenciesAreSatisfied && !_entry.NonConsumableAndOwned) {
			Debug.LogError("[SerializedPriceEntry] Dependencies are not satisfied!!!");
		}

		if (_buyButton != null) NGUITools.SetActive (_buyButton.gameObject, entryIsBuyable);
		if (_promotedBadge != null) NGUITools.SetActive (_promotedBadge, _entry.HasPromo && entryIsBuyable);
		if (_partiallyOwnedBadge != null) NGUITools.SetActive(_partiallyOwnedBadge, isAPartiallyOwnedItemsBundle && entryIsBuyable);
		if (_dollarsSprite != null) NGUITools.SetActive (_dollarsSprite.gameObject, entryIsBuyable && isBuyableWithVirtualMoney);

		bool hasPricePromo = isBuyableWithVirtualMoney && entryBuyableWithVirtualMoney.HasPricePromo();

		// With both containers present, a buyable entry shows exactly one: the promoted one for a
		// price promotion or a partially owned bundle, and the normal one otherwise.
		if (_normalPriceContainer != null && _promotedPriceContainer != null) {
			NGUITools.SetActive (_normalPriceContainer, !isAPartiallyOwnedItemsBundle && !hasPricePromo && entryIsBuyable);
			NGUITools.SetActive (_promotedPriceContainer, (isAPartiallyOwnedItemsBundle || hasPricePromo) && entryIsBuyable);
		} else if (_normalPriceContainer != null) {
			if (hasPricePromo) {
				Debug.LogError("[SerializedPriceEntry] Has Price Promo but only normal price container is available!");
			}
			NGUITools.SetActive (_normalPriceContainer, entryIsBuyable);
		}

		if (_normalPrice != null) {
			_normalPrice.KeyLoc = string.Empty;
			// Virtual-money entries show BasePrice; other entries show the in-app DisplayedPrice
			// text.
			_normalPrice.text = isBuyableWithVirtualMoney ? entryBuyableWithVirtualMoney.BasePrice.ToString() : EntryAsInApp.DisplayedPrice;
		}

		if (_promotedOldPrice != null && isBuyableWithVirtualMoney) {
			_promotedOldPrice.KeyLoc = string.Empty;
			// The promoted layout shows old and new prices only for virtual-money entries. The new
			// price is always Price().
			_promotedOldPrice.text = isAPartiallyOwnedItemsBundle ? EntryAsPack.PriceWithoutAlreadyOwnedReduction.ToString() : entryBuyableWithVirtualMoney.BasePrice.ToString();
		}
		
		if (_promotedNewPrice != null && isBuyableWithVirtualMoney) {
			_promotedNewPrice.KeyLoc = string.Empty;
			_promotedNewPrice.text = entryBuyableWithVirtualMoney.Price().ToString();
		}

		// The owned count appears only for consumable items, as the localised prefix followed by
		// the count. It is hidden in every other case.
		if (_ownedCountLabel != null && isAnItem  && itemFromEntry.Consumable) {
			NGUITools.SetActive (_ownedCountLabel.gameObject, true);
			_ownedCountLabel.KeyLoc = string.Empty;
			_ownedCountLabel.text = LocManager.GetLocalisation("Menu_OwnedCount") + itemFromEntry.OwnedCount;
		} else if (_ownedCountLabel != null) {
			NGUITools.SetActive (_ownedCountLabel.gameObject, false);
		}
		
		// Quantity promotions are checked before price promotions. A percentage promotion of 24.6
		// displays "-25%". Unknown promotion types show placeholder text and log an error.
		if (_promoLabel != null && _entry.HasPromo) {
			if (_entry.HasQuantityPromo) {
				if (_entry.QuantityPromo.GetType() == typeof(TwoForOneQuantityPromo)) {
					_promoLabel.KeyLoc = _2For1KeyLoc;
				} else {
					Debug.LogError("[SerializedPriceEntry] Unknown quantity promo type! " + _entry.QuantityPromo.GetType());
					_promoLabel.KeyLoc = string.Empty;
					_promoLabel.text = "Unknown qtty Promo!";
				}
			} else if (entryBuyableWithVirtualMoney.Promo != null) {
				if (entryBuyableWithVirtualMoney.Promo.GetType() == typeof(ReplacingPricePromo)) {
					_promoLabel.KeyLoc = _promoKeyLoc;
				} else if (entryBuyableWithVirtualMoney.Promo.GetType() == typeof(PercentagePricePromo)) {
					_promoLabel.KeyLoc = string.Empty;
					_promoLabel.text = "-" + Mathf.RoundToInt(((PercentagePricePromo)entryBuyableWithVirtualMoney.Promo).ReductionPercentage) + "%";
				} else {
					Debug.LogError("[SerializedPriceEntry] Unknown promo type! " + entryBuyableWithVirtualMoney.Promo.GetType());
					_promoLabel.KeyLoc = string.Empty;
					_promoLabel.text = "Unknown price Promo!";
				}
			} else {
				Debug.LogError("[SerializedPriceEntry] Unknown promo type! ");
				_promoLabel.KeyLoc = string.Empty;
				_promoLabel.text = "Unknown Promo!";
			}
		}
	}

	/// <summary>
	/// Both arguments are ignored; any change to the owned count re-renders everything.
	/// </summary>
	private void OwnedCountHasChanged(ShopEntry item, int newValue) {
		Refresh ();
	}
	#endregion // Private Methods

	#region UI Message
	private void OnBuyButtonClick() {
		// Reasons are checked in order. Unmet dependencies and ownership only log. Missing coins
		// open the coins popup. A disabled or busy in-app shop gets its own popup.
		if (!_entry.CanBeBought) {
			if (!_entry.DependenciesAreSatisfied) {
				Debug.LogError("[SerializedPriceEntry] Should not be here, all dependencies should be satisfied.");
			} else if (_entry.NonConsumableAndOwned) {
				Debug.LogError("[SerializedPriceEntry] Should not be here, should not be owned.");
			} else if (_entry.EntryAsBuyableWithVirtualMoney != null && !_entry.EntryAsBuyableWithVirtualMoney.PlayerHasEnoughMoney()) {
				CoinsPopupManager.DisplayCoinsPopup();
			} else if (_entry.EntryAsBuyableWithVirtualMoney != null) {
				Debug.LogError("[SerializedPriceEntry] Should not be here : Player has enough money and dependencies are satisfied but cannot be bought?" + (EntryAsItem != null ? " Is the item buyable? : " + EntryAsItem.Buyable : " Is it a pack? : " + (EntryAsPack != null)));
			} else if (_entry.EntryAsInApp != null && !Valbezo.PrivateShopInternalFacade.Instance.Enabled) {
				CoinsPopupManager.DisplayShopNoShopPopup();
				Debug.LogError("[SerializedPriceEntry] Shop not implemented...");
			} else if (_entry.EntryAsInApp != null && Valbezo.PrivateShopInternalFacade.Instance.Buying) {
				CoinsPopupManager.DisplayShopBusyPopup();
				Debug.LogError("[SerializedPriceEntry] Shop is busy...");
			} else {
				Debug.LogError("[SerializedPriceEntry] No more ideas here...");
			}
		} else {
			if (_entry.EntryAsInApp != null) {
				// The subscription is made before Buy, so a completion raised during Buy is still
				// received. It is removed again if Buy fails.
				_entry.EntryAsInApp.PurchaseCompleteEvent += InAppPurchaseCompleteEvent;
			}

			if (!_entry.Buy ()) {
				if (_entry.EntryAsInApp != null) {
					_entry.EntryAsInApp.PurchaseCompleteEvent -= InAppPurchaseCompleteEvent;
				}
				Debug.LogError ("[SerializedPriceEntry] Should not be here : The shop indicates the entry can be bought but buying it returns false...");
			} else {
				// The subclass hook runs only when Buy returned true.
				ExtraBuyButtonClick();
			}
		}
	}

	private void InAppPurchaseCompleteEvent(ShopInApp inapp, Valbezo.PrivateShopInternalFacade.EPurchaseResult ePurchaseResult) {
		// One-shot handler: it removes itself before showing the result popup, so one purchase
		// gives one popup.
		inapp.PurchaseCompleteEvent -= InAppPurchaseCompleteEvent;
		CoinsPopupManager.DisplayShopResultPopup(ePurchaseResult);
	}

	/// <summary>
	/// Empty by default; subclasses override it to react to a successful Buy call.
	/// </summary>
	protected virtual void ExtraBuyButtonClick () {

	}

	#endregion // UI Message
}
