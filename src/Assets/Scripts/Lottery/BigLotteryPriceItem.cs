/*
 * On the extra buy action it spends every BigLottery consumable one at a time. It asks for one
 * lottery popup, with parameters 1 and 0, for each one spent.
 */
using UnityEngine;
using Valbezo;

public class BigLotteryPriceItem : SerializedPriceEntry {

    [SerializeField]
    private AbstractValbezoPopup popupLottery = null;

    protected override void ExtraBuyButtonClick()
    {
        ShopItem scratch = Shop.Instance.GetShopItem("BigLottery");
        while (scratch.UseConsumable())
        {
            object[] param = new object[] { 1, 0 };
            NotificationsManager.AskForPopup(popupLottery, transform.parent.transform, param);
        }
    }
}
