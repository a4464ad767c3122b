/*
 * Tracks which collectible items the player owns and grants a random unowned one whenever a crate
 * reward of the war-goodies type is earned. At Start the StaticGameData templates are deep-copied,
 * and every owned item's weight is set to 0 from the flags stored in UserSettings. A collection's
 * weight is therefore the sum over its unowned items, and the manager's total is the sum over its
 * collections. A grant picks a collection by weight, then an item inside it by weight, stores the
 * ownership, rebuilds the sums and raises WarGoodyHasBeenEarned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class WarGoodiesManager : MonoBehaviour
{
    /// <summary>
    /// Ownership is represented only by a weight of 0, so Possesed, Init and Give all work through
    /// _probability.
    /// </summary>
    public class WarGoody
    {
        private string _name = string.Empty;
        private float _probability = 1;

        public WarGoody(string name, float probability)
        {
            _name = name;
            _probability = probability;
        }

        public WarGoody(WarGoody copy)
        {
            this._name = copy._name;
            this._probability = copy._probability;
        }

        public bool Possesed
        {
            get { return _probability == 0; }
        }

        public float Probability
        {
            get { return _probability; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// A missing stored entry counts as not owned. The return value is the weight left
        /// afterwards, for example 2000 for an unowned item or 0 for an owned one, and the
        /// collection sums these values.
        /// </summary>
        public float Init()
        {
            bool possesed;

            if (!Valbezo.Game.UserSettings.Instance.GetStoredValue(Valbezo.Game.EEnvDict.E_DICT_WAR_GOODIES_COLLECTION, _name, out possesed))
                possesed = false;

            if (possesed)
                _probability = 0;

            return _probability;
        }

        /// <summary>
        /// Ownership is stored before the weight is zeroed, so later draws skip this item. The menu
        /// refresh is skipped when no menu instance exists.
        /// </summary>
        public string Give()
        {
            Valbezo.Game.UserSettings.Instance.SetStoredValue(Valbezo.Game.EEnvDict.E_DICT_WAR_GOODIES_COLLECTION, _name, true);
            _probability = 0;

            if (WarGoodiesMenu.Instance != null)
                WarGoodiesMenu.Instance.Refresh();

            return _name;
        }
    }


    public class WarGoodyCollection
    {
        private string _name = string.Empty;
        private float _probability = 0;

        private List<WarGoody> _warGoodies = new List<WarGoody>();

        public WarGoodyCollection(string name, params WarGoody[] warGoody)
        {
            this._name = name;
            this._warGoodies.AddRange(warGoody);
        }

        /// <summary>
        /// Each item is cloned, so the ownership changes made on this copy do not reach
        /// StaticGameData.warGoodyCollections.
        /// </summary>
        public WarGoodyCollection(WarGoodyCollection copy)
        {
            foreach (var wgCopy in copy._warGoodies)
                _warGoodies.Add(new WarGoody(wgCopy));

            this._probability = copy._probability;
            this._name = copy._name;
        }

        public string Name
        {
            get { return this._name; }
        }

        public float Probability
        {
            get { return _probability; }
        }

        public int NbPossesedWarGoodies
        {
            get { return this._warGoodies.Where(wg => wg.Possesed).Count(); }
        }

        public bool Possesed
        {
            get { return this._probability == 0; }
        }

        public int NbWarGoodies
        {
            get { return _warGoodies.Count; }
        }

        public int NbRemainingWarGoodies
        {
            get { return this.NbWarGoodies - this.NbPossesedWarGoodies; }
        }

        public WarGoody GetWarGoody(int index)
        {
            return _warGoodies[index];
        }

        /// <summary>
        /// Must run before any draw. For example, weights 100, 200, 150, 50 and 100 with the 200
        /// item owned give a sum of 400.
        /// </summary>
        public float Init()
        {
            _probability = 0;

            foreach (WarGoody wg in _warGoodies)
                _probability += wg.Init();

            return _probability;
        }

        public int GiveOneWarGoody()
        {
            // The float overload of Random.Range can return either bound, including 0.
            float probabilitySample = UnityEngine.Random.Range(0, _probability);
            float probabilityProcessed = 0;

            int index = -1;

            // Roulette walk over the running sum: the loop stops at the first index whose sum
            // reaches the sample and is above 0, so an item of weight 0 is never picked, even for
            // a sample of 0. With weights 0, 2000 and 1200, a sample of 1500 stops at index 1 (sum
            // 2000), and a sample of 2500 stops at index 2 (sum 3200). If the weight is 0 the sum
            // never grows and the index runs past the list, so callers need Probability above 0.
            while (probabilityProcessed < probabilitySample || probabilityProcessed == 0)
            {
                ++index;
                probabilityProcessed += _warGoodies[index].Probability;
            }

            string name = _warGoodies[index].Give();

            // A rebuilt sum of 0 means every item is owned, and that is then stored under the
            // collection's own name.
            _probability = 0;

            foreach (WarGoody wg in _warGoodies)
                _probability += wg.Probability;

            if (Possesed)
                Valbezo.Game.UserSettings.Instance.SetStoredValue(Valbezo.Game.EEnvDict.E_DICT_WAR_GOODIES_COLLECTION, _name, true);

            return index;
        }

        public bool IsWarGoodyPossesed(int index)
        {
            return _warGoodies[index].Possesed;
        }
    }

    public static WarGoodiesManager Instance
    {
        get { return _instance; }
    }
    private static WarGoodiesManager _instance = null;

    public bool AllWarGoodiesHaveBeenCollected
    {
        get { return this._totalProbability == 0; }
    }

    public int NbWarGoodiesCollected
    {
        get
        {
            int res = 0;

            foreach (var wgc in _warGoodyCollections)
                res += wgc.NbPossesedWarGoodies;

            return res;
        }
    }

    /// <summary>
    /// Rebuilt in InitWarGoodiesCollection and after every grant; a value of 0 means every item is
    /// owned.
    /// </summary>
    private float _totalProbability;

    private List<WarGoodiesManager.WarGoodyCollection> _warGoodyCollections = new List<WarGoodiesManager.WarGoodyCollection>();

    /// <summary>
    /// The most recently awakened instance becomes Instance; a second instance only logs an error.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
            Debug.LogError("[WarGoodiesManager] Should be unique!");

        _instance = this;
    }

    void Start()
    {
        InitWarGoodiesCollection();
        Crate.RewardHasBeenEarnedEvent += CrateRewardHasBeenEarned;
    }
    
    public WarGoodyCollection GetWarGoodyCollectionByName(string name)
    {
        return _warGoodyCollections.Find( obj => obj.Name == name );
    }

    public bool IsCollectionPossesed(int collectionIndex)
    {
        return _warGoodyCollections[collectionIndex].Possesed;
    }

    public WarGoodyCollection GetWarGoodyCollection(int collectionIndex)
    {
        return _warGoodyCollections[collectionIndex];
    }

    public bool IsWarGoodyPossesed(int collectionIndex, int warGoodyIndex)
    {
        return _warGoodyCollections[collectionIndex].IsWarGoodyPossesed(warGoodyIndex);
    }

    /// <summary>
    /// Each collection is chosen with odds of its weight over the total, and each item then with
    /// its weight over the collection's weight, so an item's overall chance is its weight over the
    /// total. At first, Collection1_Item1 has 10000 in 19250, about 52%. The loop uses the same
    /// rule as GiveOneWarGoody, so collections of weight 0 are skipped.
    /// </summary>
    public void GiveAWarGoody()
    {
        if (_totalProbability > 0)
        {
            float probabilitySample = UnityEngine.Random.Range(0, _totalProbability);
            float probabilityProcessed = 0;

            int index = -1;

            while (probabilityProcessed < probabilitySample || probabilityProcessed == 0)
            {
                ++index;
                probabilityProcessed += _warGoodyCollections[index].Probability;
            }

            int wgIndex = _warGoodyCollections[index].GiveOneWarGoody();

            // Checked after the grant, so the new item is counted.
            if (Valbezo.AchievementsLeaderboards.instance != null && NbWarGoodiesCollected >= StaticGameData.achievement11number)
            {
                Valbezo.AchievementsLeaderboards.instance.UnlockAchievements(Valbezo.E_ACHIEVEMENTS.E_ACHIEVEMENT_11);
            }
            
            _totalProbability = 0;

            foreach (WarGoodyCollection wgc in _warGoodyCollections)
                _totalProbability += wgc.Probability;

            // This flag is keyed by the collection's index and is separate from the name-keyed
            // flag that GiveOneWarGoody stores.
            if (_warGoodyCollections[index].Possesed)
                Valbezo.Game.UserSettings.Instance.SetStoredValue(Valbezo.Game.EEnvDict.E_DICT_WAR_GOODIES_COLLECTION, "WarGoodyCollection"+ index, true);

            // Listeners receive the collection index and the item's index within that collection.
            if(WarGoodyHasBeenEarned != null)
                WarGoodyHasBeenEarned(index, wgIndex);
        }
        else
            Debug.LogError("[WarGoodies] All the war goodies are already possesed! You can chek it with \"AllWarGoodiesHaveBeenCollected\"");
    }

    /// <summary>
    /// The amount is ignored, so each qualifying reward grants exactly one item.
    /// </summary>
    private void CrateRewardHasBeenEarned(Crate sender, CratePattern.ERewardType eRewardType, int amount)
    {
        if (eRewardType == CratePattern.ERewardType.REWARD_TYPE_WAR_GOODIES)
        {
            GiveAWarGoody();
        }
    }

    private void InitWarGoodiesCollection()
    {
        _warGoodyCollections.Clear();
        _totalProbability = 0;

        foreach (WarGoodyCollection wgc in StaticGameData.warGoodyCollections)
        {
            WarGoodyCollection newCollection = new WarGoodyCollection(wgc);
            _totalProbability += newCollection.Init();
            _warGoodyCollections.Add(newCollection);
        }
    }

    public static event Action<int, int> WarGoodyHasBeenEarned;
}
