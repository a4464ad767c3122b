/*
 * Counts kills and weapon ammo use during a mission, keeps the counts in saved user settings, and
 * turns them into analytics events. Start hooks four static game events, and OnStartExitScene
 * unhooks them again. Each kill or ammo event adds one to a SpiedEvent in _spiedValues. A kill
 * uses the EHittableType value as the array index, and a weapon uses the _weaponToSpiedValuesIndex
 * map. When a mission finishes early, every SpiedEvent logs one analytics event per full step,
 * then saves its total and its leftover remainder.
 */
using System.Collections.Generic;
using Valbezo;
using Valbezo.Extensions;
using Valbezo.Game;
using UnityEngine;

public class InGameAnalyticsSpy : MonoBehaviour
{
    /// <summary>
    /// The handlers go on static events, so they stay attached until OnStartExitScene removes them,
    /// even if this component goes away first.
    /// </summary>
    private void Start()
    {
        InGameScene.StartExitInGameSceneEvent +=
            OnStartExitScene;
        WaveManager.MissionHasReallyFinishedEarlyEvent +=
            SendResultsToAnalytics;
        AbstractWeapon.weaponUsedAmmo +=
            OnWeaponUseAmmo;
        Hittable.onHittableDiedGlobalEvent +=
            OnHittableDied;
    }

    /// <summary>
    /// Detaches all four handlers once the scene starts exiting, so this spy stops counting.
    /// Nothing is saved here; only SendResultsToAnalytics writes to UserSettings.
    /// </summary>
    private void OnStartExitScene()
    {
        InGameScene.StartExitInGameSceneEvent -=
            OnStartExitScene;
        WaveManager.MissionHasReallyFinishedEarlyEvent -=
            SendResultsToAnalytics;
        AbstractWeapon.weaponUsedAmmo -=
            OnWeaponUseAmmo;
        Hittable.onHittableDiedGlobalEvent -=
            OnHittableDied;
    }

    private void OnWeaponUseAmmo(AbstractWeapon.EWeapon eWeapon)
    {
        // Only the eight mapped weapons are counted. Any other weapon value is logged as an error
        // and ignored.
        if (_weaponToSpiedValuesIndex.ContainsKey(eWeapon))
        {
            _spiedValues[_weaponToSpiedValuesIndex[eWeapon]].IncrementValue();
        }
        else
        {
            Debug.LogError("[InGameAnalyticsSpy] Unknown weapon " + eWeapon);
        }
    }

    private void OnHittableDied(Hittable obj)
    {
        // Kills that map to OTHER, including any Hittable not covered below, are not counted.
        EHittableType spiedKey = HittableTypeFromHittable(obj);

        if (spiedKey != EHittableType.OTHER)
        {
            // The enum value is used directly as the array index. TROOPER is 0 and CRATE is 6,
            // which matches the first seven kill entries of _spiedValues. OTHER is 42, which is
            // outside the array, so it is filtered out above.
            _spiedValues[(int) spiedKey].IncrementValue();
        }
    }

    private static EHittableType HittableTypeFromHittable(Hittable obj)
    {
        System.Type type = obj.GetType();

        // Character is tested first. A Character whose characterType matches none of the four
        // cases leaves the switch and ends at OTHER.
        if (type.IsDerivedFromType<Character>())
        {
            Character character = (Character) obj;

            switch (character.characterType)
            {
                case Character.ECharacterType.E_CHAR_TYPE_TROOPER:
                    return EHittableType.TROOPER;

                case Character.ECharacterType.E_CHAR_TYPE_RED_TROOPER:
                    return EHittableType.RED_TROOPER;

                case Character.ECharacterType.E_CHAR_TYPE_TANK:
                    return EHittableType.TANK;

                case Character.ECharacterType.E_CHAR_TYPE_RED_TANK:
                    return EHittableType.RED_TANK;
            }
        }
        else if (type.IsDerivedFromType<Crate>())
        {
            return EHittableType.CRATE;
        }
        else if (type.IsDerivedFromType<DestroyableObjects>())
        {
            return EHittableType.BUILDINGS;
        }
        else if (type.IsDerivedFromType<CocotteController>())
        {
            return EHittableType.CHICKEN;
        }

        return EHittableType.OTHER;
    }

    /// <summary>
    /// Both parameters are ignored. Every counter is flushed and saved, whatever the mission result
    /// was.
    /// </summary>
    private void SendResultsToAnalytics(bool victory, WaveManager.MissionDescription desc)
    {
        foreach (SpiedEvent spied in _spiedValues)
        {
            spied.SendToAnalyticsAndSaveRemainder();
        }
    }

    /// <summary>
    /// Holds two counters per event name, each saved under its own key: a lifetime total under
    /// "stats_&lt;name&gt;" and an unsent remainder under "analyticsRemainder_&lt;name&gt;". Both
    /// are read from UserSettings when the object is built, and a missing entry starts at zero.
    /// </summary>
    private class SpiedEvent
    {
        /// <summary>
        /// With this constructor, SendToAnalyticsAndSaveRemainder never logs events. The remainder
        /// and total are only accumulated and saved.
        /// </summary>
        public SpiedEvent(string eventName)
        {
            _sendToAnalytics   = false;
            _saveEntryNameForTotal = "stats_" + eventName;
            _saveEntryNameForAnalyticsRemainder = "analyticsRemainder_" + eventName;
            _analyticsEventName = eventName;
            _analyticsSendindStep = 10000;
            if (!UserSettings.Instance.GetStoredValue(
                UserSettings.SAVE_ENV,
                _saveEntryNameForAnalyticsRemainder,
                out _currentAnalyticsRemainder))
            {
                _currentAnalyticsRemainder = 0;
            }

            if (!UserSettings.Instance.GetStoredValue(
                UserSettings.SAVE_ENV,
                _saveEntryNameForTotal,
                out _currentTotalNumber))
            {
                _currentTotalNumber = 0;
            }
        }

        /// <summary>
        /// analyticsSendindStep must be positive, because it is used as a divisor in
        /// SendToAnalyticsAndSaveRemainder.
        /// </summary>
        public SpiedEvent(
            string eventName,
            int analyticsSendindStep)
        {
            _sendToAnalytics   = true;
            _saveEntryNameForTotal = "stats_" + eventName;
            _saveEntryNameForAnalyticsRemainder = "analyticsRemainder_" + eventName;
            _analyticsEventName = eventName;
            _analyticsSendindStep = analyticsSendindStep;
            if (!UserSettings.Instance.GetStoredValue(
                UserSettings.SAVE_ENV,
                _saveEntryNameForAnalyticsRemainder,
                out _currentAnalyticsRemainder))
            {
                _currentAnalyticsRemainder = 0;
            }

            if (!UserSettings.Instance.GetStoredValue(
                UserSettings.SAVE_ENV,
                _saveEntryNameForTotal,
                out _currentTotalNumber))
            {
                _currentTotalNumber = 0;
            }
            
        }

        /// <summary>
        /// Sends one analytics event per whole step and keeps the rest. For example, a remainder of
        /// 250 with a step of 100 logs 2 events and saves 50. Both counters are written back even
        /// when nothing is sent.
        /// </summary>
        public void SendToAnalyticsAndSaveRemainder()
        {
            if (_sendToAnalytics)
            {
                int toSendNumber = _currentAnalyticsRemainder / _analyticsSendindStep;
                _currentAnalyticsRemainder =
                    _currentAnalyticsRemainder % _analyticsSendindStep;
                for (int i = 0; i < toSendNumber; ++i)
                {
                    Analytics.instance.LogEvent(_analyticsEventName, new Dictionary<string, string>());
                }
            }
            
            UserSettings.Instance.SetStoredValue(
                UserSettings.SAVE_ENV,
                _saveEntryNameForAnalyticsRemainder,
                _currentAnalyticsRemainder);
            
            UserSettings.Instance.SetStoredValue(
                UserSettings.SAVE_ENV,
                _saveEntryNameForTotal,
                _currentTotalNumber);
        }

        public void IncrementValue(int addition)
        {
            _currentAnalyticsRemainder += addition;
            _currentTotalNumber += addition;
        }

        /// <summary>
        /// Adds the same amount to both counters. The total only ever grows, while the remainder is
        /// cut back at each flush.
        /// </summary>
        public void IncrementValue()
        {
            _currentAnalyticsRemainder += 1;
            _currentTotalNumber += 1;
        }

        private string _saveEntryNameForTotal;
        private int _currentTotalNumber;
        
        private string _saveEntryNameForAnalyticsRemainder;
        private int _currentAnalyticsRemainder;
        
        private bool _sendToAnalytics;
        private string _analyticsEventName;
        private int _analyticsSendindStep;
    }

    private enum EHittableType
    {
        TROOPER,
        RED_TROOPER,
        TANK,
        RED_TANK,
        CHICKEN,
        BUILDINGS,
        CRATE,
        OTHER = 42
    }

    /// <summary>
    /// The order is fixed. Indices 0 to 6 are the kill counters indexed by EHittableType, and
    /// indices 7 to 14 are the weapon counters reached through _weaponToSpiedValuesIndex. The array
    /// is built when the component instance is constructed, so the saved values are read at that
    /// moment.
    /// </summary>
    private readonly SpiedEvent[] _spiedValues = new SpiedEvent[]
    {
        new SpiedEvent("killed100Troopers", 100),
        new SpiedEvent("killed100RedTroopers", 100),
        new SpiedEvent("killed10Tanks", 10),
        new SpiedEvent("killed10RedTanks", 10),
        new SpiedEvent("killed10Chickens", 10),
        new SpiedEvent("killed5Buildings", 5),
        new SpiedEvent("killed100Crates", 100),
        new SpiedEvent("weaponRifle200AmmoUsed", 200),
        new SpiedEvent("weaponShotgun100AmmoUsed", 100),
        new SpiedEvent("weaponMortar50AmmoUsed", 50),
        new SpiedEvent("weaponGrenade100AmmoUsed", 100),
        new SpiedEvent("weaponMachineGun500AmmoUsed", 500),
        new SpiedEvent("weaponFlameThrower500AmmoUsed", 500),
        new SpiedEvent("weaponNapalm100AmmoUsed", 100),
        new SpiedEvent("weaponBombTrail100AmmoUsed", 100),
    };

    /// <summary>
    /// This must stay equal to the index of the first weapon entry in _spiedValues.
    /// </summary>
    private static readonly int _weaponFirstIndex = 7;
    
    /// <summary>
    /// E_SIMPLERIFLE maps to 7, "weaponRifle200AmmoUsed", and E_BOMBTRAIL maps to 14, the last
    /// entry of _spiedValues.
    /// </summary>
    private readonly Dictionary<
        AbstractWeapon.EWeapon,
        int> _weaponToSpiedValuesIndex =
        new Dictionary<
            AbstractWeapon.EWeapon,
            int>()
        {
            { AbstractWeapon.EWeapon.E_SIMPLERIFLE, _weaponFirstIndex },
            { AbstractWeapon.EWeapon.E_SHOTGUN, _weaponFirstIndex + 1 },
            { AbstractWeapon.EWeapon.E_MORTAR, _weaponFirstIndex + 2 },
            { AbstractWeapon.EWeapon.E_GRENADE, _weaponFirstIndex + 3 },
            { AbstractWeapon.EWeapon.E_MACHINEGUN, _weaponFirstIndex + 4 },
            { AbstractWeapon.EWeapon.E_FLAMETHROWER, _weaponFirstIndex + 5 },
            { AbstractWeapon.EWeapon.E_NAPALM, _weaponFirstIndex + 6 },
            { AbstractWeapon.EWeapon.E_BOMBTRAIL, _weaponFirstIndex + 7 },
        };
}
