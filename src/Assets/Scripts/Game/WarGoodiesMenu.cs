using UnityEngine;

/// <summary>
/// The war goodies screen: each war goody of StaticGameData.warGoodyCollections is a sprite named after it,
/// lit when owned and a dark silhouette otherwise; each collection has a label "Label_" + its name showing
/// how many of its goodies are owned. WarGoodiesManager refreshes it when a goody is given.
/// </summary>
public class WarGoodiesMenu : MonoBehaviour
{
    private static WarGoodiesMenu _instance = null;
    public static WarGoodiesMenu Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Debug.LogError("[WarGoodiesMenu] Should be unique!");
        }
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    void onSwitchMiddle()
    {
        Refresh();
    }

    public void Refresh()
    {
        WarGoodiesManager manager = WarGoodiesManager.Instance;
        if (manager == null)
        {
            Debug.LogError("[WarGoodiesMenu] No WarGoodiesManager to read the war goodies from!");
            return;
        }

        UISprite[] sprites = GetComponentsInChildren<UISprite>(true);
        UILabel[] labels = GetComponentsInChildren<UILabel>(true);

        foreach (WarGoodiesManager.WarGoodyCollection staticCollection in StaticGameData.warGoodyCollections)
        {
            // the manager's copy knows what is owned (it is made in its Start)
            WarGoodiesManager.WarGoodyCollection collection = manager.GetWarGoodyCollectionByName(staticCollection.Name);
            if (collection == null)
            {
                Debug.LogError("[WarGoodiesMenu] The war goodies are not read yet: " + staticCollection.Name);
                continue;
            }

            for (int warGoodyIndex = 0; warGoodyIndex < collection.NbWarGoodies; ++warGoodyIndex)
            {
                string warGoodyName = collection.GetWarGoody(warGoodyIndex).Name;
                bool owned = collection.IsWarGoodyPossesed(warGoodyIndex);

                foreach (UISprite sprite in sprites)
                {
                    if (sprite.name.Equals(warGoodyName))
                    {
                        sprite.color = owned ? Color.white : Color.black;
                    }
                }
            }

            foreach (UILabel label in labels)
            {
                if (label.name.Equals("Label_" + collection.Name))
                {
                    label.KeyLoc = string.Empty;
                    label.text = collection.NbPossesedWarGoodies + "/" + collection.NbWarGoodies;
                }
            }
        }
    }
}
