/*
 * Shows and buys one in-app coin pack named in the Inspector. Init fills the labels from the shop
 * entry: the paid amount, an optional bonus from the FreeMoney tag, and the store price. A click
 * checks that the shop is enabled and idle, subscribes for the purchase result, then starts the
 * purchase. The result handler unsubscribes and lets CoinsPopupManager show the outcome.
 */
using Valbezo;
using UnityEngine;

public class DollarPurchaseItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _amountLabel = null;

    [SerializeField]
    private UILabel _freeAmountLabel = null;

    [SerializeField]
    private UILabel _freeLabel = null;

    /// <summary>
    /// Optional; if it is left null, no price is written.
    /// </summary>
    [SerializeField]
    private UILabel _realMoneyPrice = null;

    [SerializeField]
    private string inAppName = string.Empty;

    public void Init()
    {
        ShopInApp mainInApp = Shop.Instance.GetShopInApp(inAppName);
        if (mainInApp != null)
        {
            // Only the first item is read whatever the count, and any count other than 1 is
            // logged.
            if (mainInApp.GetItemCount() != 1)
            {
                Debug.LogError("[DollarPurchaseItem] Bad configuration! A dollar pack has seral items... defaulting to the first one.");
            }

            int freeMoneyAmount = 0;
            if (mainInApp.HasTag("FreeMoney"))
            {
                string tagValue = mainInApp.GetTagValue("FreeMoney");
                // A non-numeric tag hides both bonus labels and subtracts nothing from the amount.
                if (int.TryParse(tagValue, out freeMoneyAmount))
                {
                    this._freeAmountLabel.text = "+" + mainInApp.GetTagValue("FreeMoney");
                    this._freeAmountLabel.gameObject.SetActive(true);
                    this._freeLabel.gameObject.SetActive(true);
                }
                else
                {
                    freeMoneyAmount = 0;
                    this._freeAmountLabel.gameObject.SetActive(false);
                    this._freeLabel.gameObject.SetActive(false);
                }
            }
            else
            {
                this._freeAmountLabel.gameObject.SetActive(false);
                this._freeLabel.gameObject.SetActive(false);
            }

            // Shows only the paid part: a quantity of 1200 with FreeMoney "200" shows 1000 here,
            // next to "+200".
            this._amountLabel.text = (mainInApp.GetItemAt(0).Quantity - freeMoneyAmount).ToString();

            if (_realMoneyPrice != null)
            {
                this._realMoneyPrice.text = mainInApp.DisplayedPrice;
            }
        }
        else
        {
            Debug.LogError("[DollarPurchaseItem] Unable to find the shop in-app " + inAppName);
        }
    }

    void ActionClick()
    {
        ShopInApp inApp = Shop.Instance.GetShopInApp(inAppName);
        if (inApp == null)
        {
            Debug.LogError("[DollarPurchaseItem] Should not be here. in-app can't be null.");
            return;
        }

        // A disabled shop or a purchase already in progress stops here with a floating text
        // instead of buying.
        if (!PrivateShopInternalFacade.Instance.Enabled)
        {
            CoinsPopupManager.DisplayShopNoShopPopup();
            return;
        }
        if (PrivateShopInternalFacade.Instance.Buying)
        {
            CoinsPopupManager.DisplayShopBusyPopup();
            return;
        }

        // Subscribed before Buy so that a result raised during the call is still caught.
        inApp.PurchaseCompleteEvent += InAppPurchaseCompleteEvent;
        bool success = inApp.Buy();

        if (!success)
        {
            Debug.LogError("[DollarPurchaseItem] Should not be here. A coins in-app should always be available");
        }
    }

    private void InAppPurchaseCompleteEvent(ShopInApp inapp, PrivateShopInternalFacade.EPurchaseResult ePurchaseResult)
    {
        // Unsubscribing at once keeps this click's subscription from firing again on a later
        // purchase of the same in-app.
        inapp.PurchaseCompleteEvent -= InAppPurchaseCompleteEvent;
        CoinsPopupManager.DisplayShopResultPopup(ePurchaseResult);
    }
}
