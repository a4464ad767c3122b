/*
 * Builds the offers menu from the shop entries tagged "AppearInOffersMenu", leaving out entries
 * whose dependencies are not satisfied or that are owned non-consumables. onSwitchMiddle hides the
 * bottom banner and flags the top banner as being in the promo menu. It then filters and orders
 * the entries, adds one PromoItem per entry under the grid, and links the drag and clipping
 * components to the child draggable panel. onSwitchStartExit clears the flag and destroys those
 * items. HasAtLeastOneOffer applies the same filter to tell whether the menu would have any entry.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Valbezo;


public class PromoMenuScreen : MonoBehaviour
{

    [SerializeField]
    private UIGrid      _gridPannel;
    [SerializeField]
    private PromoItem   _promoItemPrefab;

    [SerializeField]
    private float       _promoItemLength = 1300;
    
    public static bool  HasAtLeastOneOffer()
    {
        return Shop.Instance.GetShopEntriesWithTag("AppearInOffersMenu").Any(shopEntry => !ShouldBeRemoved(shopEntry));
    }




    #region private functions

    private void    onSwitchStartExit()
    {
        TopBannerScreenEvents.Instance.SetInPromoMenu(false);
        foreach (PromoItem item in GetComponentsInChildren<PromoItem>())
            Destroy(item.gameObject);
    }

    private void    onSwitchMiddle()
    {
        NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, false);
        TopBannerScreenEvents.Instance.SetInPromoMenu(true);
        
        // The banner changes above are made before this check, so they still happen when the
        // inspector references are missing.
        if (null == _gridPannel || null == _promoItemPrefab)
        {
            Debug.LogError("[PromoMenuScreen] You should fill the inspector correctly.");
            return;
        }


        List<ShopEntry> shopEntries = Shop.Instance.GetShopEntriesWithTag("AppearInOffersMenu").ToList();
        shopEntries.RemoveAll(ShouldBeRemoved);

        // Entries are ordered by the integer value of the "AppearInOffersMenu" tag, lowest first;
        // a missing or non-numeric value counts as int.MaxValue. For example, values "2", "abc"
        // and "1" come out as 1, 2, abc. List.Sort is not stable, so entries with equal values may
        // come out in any order.
        shopEntries.Sort((x, y) => {
            int priorityX;
            if (!int.TryParse(x.GetTagValue("AppearInOffersMenu"), out priorityX)) priorityX = int.MaxValue;
            int priorityY;
            if (!int.TryParse(y.GetTagValue("AppearInOffersMenu"), out priorityY)) priorityY = int.MaxValue;
            if (priorityX < priorityY) return -1;
            if (priorityX == priorityY) return 0;
            return 1;
        });
        

        for (int i = 0; i < shopEntries.Count; ++i)
        {
            ShopEntry               shopEntry = shopEntries[i];

            PromoItem               item = NGUITools.AddChild(_gridPannel.gameObject, _promoItemPrefab.gameObject).GetComponent<PromoItem>();
            // Items are laid out along x, one _promoItemLength apart: with the default 1300, the
            // third item (i = 2) sits at x = 2600.
            item.transform.localPosition = new Vector3(i * _promoItemLength, 0.0f, 0.0f);
            item.transform.localScale = Vector3.one;
            
            string                  shopEntryName = shopEntry.Name;

            PromoItem.PromoInfo     promoInfo = new PromoItem.PromoInfo();
            promoInfo.shopEntryName = shopEntryName;
            
            float tmpFontSize;
            // A font size of -1 is passed when the tag is missing or does not parse as a float;
            // tmpFontSize is reset this way for each of the three labels.
            if (!shopEntry.HasTag("TitleFontSize") || !float.TryParse(shopEntry.GetTagValue("TitleFontSize"), out tmpFontSize))
                tmpFontSize = -1;
            promoInfo.title = new PromoItem.LabelInfo(shopEntryName + "_Title", tmpFontSize);
            if (!shopEntry.HasTag("SubTitleFontSize") || !float.TryParse(shopEntry.GetTagValue("SubTitleFontSize"), out tmpFontSize))
                tmpFontSize = -1;
            promoInfo.subtitle = new PromoItem.LabelInfo(shopEntryName + "_SubTitle", tmpFontSize);
            if (!shopEntry.HasTag("DescFontSize") || !float.TryParse(shopEntry.GetTagValue("DescFontSize"), out tmpFontSize))
                    tmpFontSize = -1;
            promoInfo.description = new PromoItem.LabelInfo(shopEntryName + "_Desc", tmpFontSize);

            // Every tag whose name starts with "OffersMenuSprite" adds one sprite, and values that
            // FromTag cannot turn into a SpriteInfo (null) are skipped.
            foreach (string tag in from tag in shopEntry.Tags where tag.StartsWith("OffersMenuSprite") select tag) {
                PromoItem.SpriteInfo spriteInfo = PromoItem.SpriteInfo.FromTag(shopEntry.GetTagValue(tag));
                if (null != spriteInfo) {
                    promoInfo.additionalSprites.Add(spriteInfo);
                }
            }

            // The position passed here is 1-based, together with the total entry count.
            item.Init(i + 1, shopEntries.Count, promoInfo);
        }
        
        // link grid pannel to the GridPromoMenu;
        UIDraggablePanel        draggablePanel = GetComponentInChildren<UIDraggablePanel>();
        // This wiring runs after the items are added, so the drag contents inside the new items
        // are also linked to the panel.
        foreach (UIDragPanelContents dragPanelContent in GetComponentsInChildren<UIDragPanelContents>())
            dragPanelContent.draggablePanel = draggablePanel;

        UIPanel                 draggablePanelWithBox = draggablePanel.GetComponent<UIPanel>();
        foreach (UIPanelWithinSlidingPanelClippingController c in GetComponentsInChildren<UIPanelWithinSlidingPanelClippingController>())
            c.SlidingPanel = draggablePanelWithBox;

        // setup paged buttons
        SlidingPanelPagedButtons    pagedButtons = GetComponentInChildren<SlidingPanelPagedButtons>();
        // Refresh runs once all items exist, so the paged buttons reflect the final item count.
        pagedButtons.Refresh();
    }

    private static bool ShouldBeRemoved( ShopEntry shopEntry ) {
        return !shopEntry.DependenciesAreSatisfied || shopEntry.NonConsumableAndOwned;
    }
    #endregion
}
