/*
 * Shows or hides a menu tab's "new" and "promo" icons based on the listed shop items. A visit
 * flag, stored per menu and per level index, suppresses "new". Ownership changes on non-consumable
 * items trigger Refresh. VisitMenu records the visit so later refreshes keep "new" hidden for that
 * level.
 */
using System.Collections.Generic;
using Valbezo;
using Valbezo.Game;
using UnityEngine;

public class TabButtonNewItemsOrPromo : MonoBehaviour 
{
	[SerializeField] private UISprite _displayedSpriteNewItem;
	[SerializeField] private UISprite _displayedSpritePromo;

	[SerializeField] private List<string> _shopItems = new List<string>(); // when any of these items' state changes (buyable/buyed/etc..),
																			// then we update the diplay of new/promo icon of this menu
	[SerializeField] private string _menu = "Armory"; // name of menu for dictionary value

	// Called when the tab of this menu is selected
	public void VisitMenu()
	{
		// The key joins the menu name and the current level index, for example
		// HasVisitedArmoryAtLevelIndex3. A visit therefore only counts for the level where it
		// happened, and reaching another level lets "new" appear again.
		UserSettings.Instance.SetStoredValue(EEnvDict.E_PLAYERENV, "HasVisited" + _menu + "AtLevelIndex" + ScoreManager.LevelIndex, true);
	}

	void OnEnable()
	{
		foreach (string item in _shopItems)
		{
			ShopItem shopItem = Shop.Instance.GetShopItem(item);

			if (shopItem != null && !shopItem.Consumable)
			{
				// Consumable items are skipped here and in OnDisable alike, so every subscription
				// has a matching removal. Removing a freshly built delegate works because delegate
				// equality compares target and method.
				shopItem.OwnedCountHasChanged += new System.Action<ShopItem, int>(OwnedCountHasChanged);
			}
		}
	}

	void OnDisable()
	{
		foreach (string item in _shopItems)
		{
			ShopItem shopItem = Shop.Instance.GetShopItem(item);

			if (shopItem != null && !shopItem.Consumable)
			{
				shopItem.OwnedCountHasChanged -= new System.Action<ShopItem, int>(OwnedCountHasChanged);
			}
		}
	}

	private void OwnedCountHasChanged(ShopItem sender, int newCount)
	{
		Refresh();
	}

	public void Refresh()
	{
		int currentlivelIndex = ScoreManager.LevelIndex;
		bool showNew = false;
		bool showPromo = false;

		bool hasVisited;
		if (UserSettings.Instance.GetStoredValue(EEnvDict.E_PLAYERENV, "HasVisited" + _menu + "AtLevelIndex" + ScoreManager.LevelIndex, out hasVisited) && hasVisited)
		{
			if (_displayedSpriteNewItem != null)
			{
				_displayedSpriteNewItem.gameObject.SetActive(false);
			}
		}

		foreach (string item in _shopItems)
		{
			ShopItem shopItem = Shop.Instance.GetShopItem(item);
			if (shopItem != null)
			{
				// is the item buyable ?
				if (shopItem.Consumable || !shopItem.IsOwned)
				{
					if (!showNew && !hasVisited)
					{
						// find out if it is lock until the next level
						GameplayDependency playerLevelDependency = (GameplayDependency)shopItem.Dependencies.Find(d => 
																												(d.GetType() == typeof(GameplayDependency)) && 
																												((GameplayDependency)d).SaveKey == "playerLevelIndex");
						if (playerLevelDependency != null)
						{
							// to avoid issues with next level unlock being between 2 screen it will warn about non conformity
							int deblockValue = playerLevelDependency.IntCompareValue;
							if (playerLevelDependency.Operation != GameplayDependency.EOperation.E_OPERATION_INT_GREATER && playerLevelDependency.Operation != GameplayDependency.EOperation.E_OPERATION_INT_GREATER_OR_EQUAL)
							{
								Debug.LogError("[TabButtonNewItemsOrPromo] unexpected dependency operation, assuming E_OPERATION_INT_GREATER_OR_EQUAL.");
							}
							// GREATER unlocks one level after the compare value. For example, a
							// compare value of 4 with GREATER gives 5, so "new" shows only while
							// the level index is exactly 5. Any other operation is treated as
							// greater-or-equal.
							deblockValue += (playerLevelDependency.Operation == GameplayDependency.EOperation.E_OPERATION_INT_GREATER) ? 1 : 0;

							if (deblockValue == currentlivelIndex)
							{
								showNew = true;
							}
						}

					}
					if (!showPromo && shopItem.HasPromo && shopItem.DependenciesAreSatisfied)
					{
						showPromo = true;
					}

					// Scanning stops once a promo is found and "new" is either found or irrelevant
					// because the menu was visited.
					if (showPromo && (showNew || hasVisited))
					{
						break;
					}
				}
			}
		}

		if (_displayedSpriteNewItem != null)
		{
			_displayedSpriteNewItem.gameObject.SetActive(showNew);
		}
		if (_displayedSpritePromo != null)
		{
			_displayedSpritePromo.gameObject.SetActive(showPromo);
		}
	}
}
