using UnityEngine;
using Valbezo;

/// <summary>
/// The "locked" overlay of a shop card (weapon, air support): shown instead of the price while the item's
/// dependencies are not met, it tells the rank the player must reach to unlock the item (its gameplay
/// dependency on "playerLevelIndex"): the rank insignia and the rank name.
/// </summary>
public class WeaponItemLocked : MonoBehaviour
{
    private const string PlayerLevelIndexKey = "playerLevelIndex";

    [SerializeField]
    private UISprite _rankSprite = null;

    [SerializeField]
    private UILabel _rankLabel = null;

    // Nothing to tell until the card gives its shop item.
    public void Init()
    {
        _rankSprite.gameObject.SetActive(false);
        _rankLabel.gameObject.SetActive(false);
    }

    public void SetShopItem(ShopItem shopItem)
    {
        GameplayDependency levelDependency = (GameplayDependency)shopItem.Dependencies.Find(d =>
                                                                                         (d.GetType() == typeof(GameplayDependency)) &&
                                                                                         ((GameplayDependency)d).SaveKey == PlayerLevelIndexKey);
        if (levelDependency == null)
        {
            // locked by another item (e.g. an upgrade needs its weapon): no rank to tell
            Init();
            return;
        }

        int levelIndex = levelDependency.IntCompareValue;
        if (levelDependency.Operation == GameplayDependency.EOperation.E_OPERATION_INT_GREATER)
        {
            levelIndex += 1;
        }
        levelIndex = Mathf.Clamp(levelIndex, 0, StaticGameData.levels.Length - 1);

        ScoreManager.Level level = StaticGameData.levels[levelIndex];

        _rankSprite.gameObject.SetActive(true);
        _rankSprite.spriteName = level.levelSpriteName;

        _rankLabel.gameObject.SetActive(true);
        _rankLabel.KeyLoc = level.levelKeyLoc;
    }
}
