/*
 * Runs one air support entry of the shop screen. Init caches the child widgets and then calls
 * Refresh. Refresh reads the shop item named airSupportName and sets the callable, buyable or
 * locked state, the action label key and which widgets show. ActionButtonClick acts on that state:
 * a buyable item is bought and then called, and a callable item is called. It then refreshes.
 * Calling launches the air support only in game, and only when AirSupportManager is idle and a
 * consumable could be spent.
 */
using UnityEngine;
using Valbezo;

public class AirSupportItem : MonoBehaviour
{
    public AirSupportManager.EDropType airSupportType;
    public string airSupportName;

    /// <summary>
    /// Chooses what ActionButtonClick does: call, buy (then call in game), or nothing when locked.
    /// </summary>
    private enum AirSupportState
    {
        E_CALLABLE,
        E_BUYABLE,
        E_LOCKED
    };

    private UIButton _buyButton;
    private UILabel _buyLabel;
    private UISprite _crateSprite;
    private  SerializedPriceEntry _price;
    private WeaponItemLocked _locked;

    private AirSupportState _airSupportState;

    /// <summary>
    /// Shows the buy button and price only when unlocked, and the locked overlay otherwise; the
    /// crate is drawn black while locked. It uses components cached by Init, so Init must run
    /// first.
    /// </summary>
    private void Unlock(bool unlocked)
    {
        _buyButton.gameObject.SetActive(unlocked);
        _crateSprite.color = unlocked ? Color.white : Color.black;
        _locked.gameObject.SetActive(!unlocked);
        _price.gameObject.SetActive(unlocked);
    }

    /// <summary>
    /// Does nothing when the shop has no item by this name, so the previous state stays. The price
    /// entry is bound to the item only when its dependencies are satisfied.
    /// </summary>
    public void Refresh()
    {
        ShopItem airSupportItem = Shop.Instance.GetShopItem(airSupportName);
        if (airSupportItem != null)
		{
			if (airSupportItem.DependenciesAreSatisfied)
			{
				if (_price != null)
				{
			    	_price.ShopEntry = airSupportItem;
				}
				else
				{
					Debug.LogError("[AirSupportItem] _price ( SerializedShopEntry ) is null!!! (1)");
				}
			}

            // With unsatisfied dependencies, an owned item in game is still callable, with its
            // price hidden. Every other case is locked, and the locked overlay is given the item.
            if(!airSupportItem.DependenciesAreSatisfied)
            {
                if (airSupportItem.IsOwned && ValbezoGame.IsInGame())
                {
                    _airSupportState = AirSupportState.E_CALLABLE;
                    BuyLabelKeyLoc = "Menu_Call";
                    Unlock(true);
                    if(_price != null)
                    {
                    	_price.gameObject.SetActive(false);
				    }
				    else
				    {
					    Debug.LogError("[AirSupportItem] _price ( SerializedShopEntry ) is null!!! (2)");
				    }
                }
                else
                {
                    _airSupportState = AirSupportState.E_LOCKED;
				    if(_locked != null)
				    {
                    	_locked.SetShopItem(airSupportItem);
				    }
				    else
				    {
					    Debug.LogError("[AirSupportItem] _locked ( WeaponItemLocked ) is null!!!");
				    }
                    Unlock(false);
                }
            }
            else
            {
                Unlock(true);
                // With satisfied dependencies, in game an OwnedCount of 0 gives Menu_BuyAndCall
                // and 2 gives Menu_Call; outside the game the item is always buyable with
                // Menu_Buy.
                if (ValbezoGame.IsInGame())
                {
                    if (airSupportItem.OwnedCount > 0)
                    {
                        _airSupportState = AirSupportState.E_CALLABLE;
                        BuyLabelKeyLoc = "Menu_Call";
                    }
                    else
                    {
                        _airSupportState = AirSupportState.E_BUYABLE;
                        BuyLabelKeyLoc = "Menu_BuyAndCall";
                    }
                }
                else
                {
                    _airSupportState = AirSupportState.E_BUYABLE;
                    BuyLabelKeyLoc = "Menu_Buy";
                }
            }
        }
    }

    /// <summary>
    /// The setter only logs, and writes nothing, when Init found no label named Label_ActionText.
    /// </summary>
    private string BuyLabelKeyLoc
    {
        get { return _buyLabel.KeyLoc; }
		set
		{
			if(_buyLabel != null)
			{
	            _buyLabel.KeyLoc = value;
	        }
			else
			{
				Debug.LogError("[AirSupportItem] _buyLabel ( UILabel ) is null!!!");
			}
		}
    }

    /// <summary>
    /// Takes the first SerializedPriceEntry, WeaponItemLocked and UIButton found among the
    /// children. By name it takes the last Label_ActionText label and the last Sprite_Crate sprite,
    /// since the loops don't stop at a match. It then refreshes.
    /// </summary>
    public void Init()
    {
        _price = GetComponentInChildren<SerializedPriceEntry>();

        _locked = GetComponentInChildren<WeaponItemLocked>();
        _locked.Init();

        _buyButton = GetComponentInChildren<UIButton>();
        UILabel[] labels = GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; ++i)
        {
            if (labels[i].name.Equals("Label_ActionText"))
            {
                _buyLabel = labels[i];
            }
        }

        UISprite[] sprites = GetComponentsInChildren<UISprite>();
        for (int i = 0; i < sprites.Length; ++i)
        {
            if (sprites[i].name.Equals("Sprite_Crate"))
            {
                _crateSprite = sprites[i];
            }
        }
        Refresh();
    }

    /// <summary>
    /// Outside the game nothing is launched and the item only goes back to buyable. Because of the
    /// &amp;&amp; order, a consumable is spent only when the manager is neither running nor
    /// waiting. On launch the parent panel is switched away, and the two bombing types unlock an
    /// achievement.
    /// </summary>
    private void CallAirSupport(ShopItem airSupport)
    {
        if(!ValbezoGame.IsInGame())
        {
            _airSupportState = AirSupportState.E_BUYABLE;
            Refresh();
            return;
        }
        if (!AirSupportManager.Instance.LaunchedOrWaiting && airSupport.UseConsumable())
        {
            AirSupportManager.Instance.LaunchAirSupport(airSupportType);
                       
            NavigationManager.LaunchSwitchStatic(transform.parent.GetComponent<UIPanel>(), null, ETransitionType.None);
            if (airSupport.Name.Equals(StaticGameData.airSupportIncendiaryBombing) || airSupport.Name.Equals(StaticGameData.airSupportAreaBombing))
            {
                 if(AchievementsLeaderboards.instance != null)
                 {
                       AchievementsLeaderboards.instance.UnlockAchievements(E_ACHIEVEMENTS.E_ACHIEVEMENT_02);
                 }
            }
        }
    }

    /// <summary>
    /// When buying isn't possible and money is short, the coins popup opens. The Refresh at the end
    /// picks up the new owned count and state after a buy or call.
    /// </summary>
    private void ActionButtonClick()
    {
        ShopItem airSupport = Shop.Instance.GetShopItem(airSupportName);
        if (_airSupportState == AirSupportState.E_BUYABLE)
        {
            if(!airSupport.CanBeBought)
            {
                if(!airSupport.DependenciesAreSatisfied)
                {
                    Debug.LogError("[AirSupportItem] Should not be here, all dependencies are satisfied.");
                }
				else if(!airSupport.PlayerHasEnoughMoney())
				{
					CoinsPopupManager.DisplayCoinsPopup();
				}
				else
				{
                	Debug.LogError("[AirSupportItem] Should not be her : Player has enough money and dependencies are satisfied but cannot be bought? Is the air support buyable : " + airSupport.Buyable);
				}
            }
            else
            {
                bool success = airSupport.Buy();
                if (!success)
                {
                    Debug.LogError("[WeaponItem] Should not be her : The shop indicates the item can be bought but buying it returns false...");
                }
                else
                {
                    CallAirSupport(airSupport);
                }
            }
        }
        else if (_airSupportState == AirSupportState.E_CALLABLE)
        {
            CallAirSupport(airSupport);
        }
        Refresh();
    }
}
