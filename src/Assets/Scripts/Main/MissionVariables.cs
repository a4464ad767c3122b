/*
 * Keeps the mission to load next and the equipped weapon for each weapon input type. Each weapon
 * choice is also copied into the Session store of UserSettings, so it can be read without a live
 * instance. The static properties go through GetEquippedWeaponByType and SetEquippedWeaponByType,
 * which use the singleton's fields once Start has run and the stored values before that. Start
 * restores each slot from storage or from the first owned weapon, then listens to shop items so
 * that buying a weapon fills an empty slot. Every write through a public property also raises
 * equipmentHasChanged.
 */
using UnityEngine;
using System;

public class MissionVariables : MonoBehaviour {
  private static MissionVariables _instance;
  /// <summary>
  /// True from Start onward; until then weapon reads and writes skip the instance fields and go
  /// straight to storage.
  /// </summary>
  private bool _init = false;

  [HideInInspector] public WaveManager.EMission		nextMission;
  [HideInInspector] public string					nextMap	= "Map_01";
  
  #region Weapons

  /// <summary>
  /// Current weapon for each input type, read and written only through the private indexer.
  /// </summary>
  private AbstractWeapon.EWeapon _eWeaponTap               = AbstractWeapon.EWeapon.E_NONE;
  private AbstractWeapon.EWeapon _eWeaponLongPress         = AbstractWeapon.EWeapon.E_NONE;
  private AbstractWeapon.EWeapon _eWeaponDoubleFingerSlide = AbstractWeapon.EWeapon.E_NONE;
  private AbstractWeapon.EWeapon _eWeaponDoubleLongPress   = AbstractWeapon.EWeapon.E_NONE;

  /// <summary>
  /// Session store keys, chosen for a weapon type by SaveEntryKeyForWeaponType.
  /// </summary>
  private static string _weaponTapSaveEntryKey               = "EquippedTapWeapon";
  private static string _weaponLongPressSaveEntryKey         = "EquippedLongPressWeapon";
  private static string _weaponDoubleFingerSlideSaveEntryKey = "EquippedDoubleFingerSlideWeapon";
  private static string _weaponDoubleLongPressSaveEntryKey   = "EquippedDoubleLongPressWeapon";

  #endregion
  
  /// <summary>
  /// Raised by each public Equipped*Weapon setter with the slot type and the value that was
  /// assigned.
  /// </summary>
  public static event System.Action<AbstractWeapon.EWeaponType, AbstractWeapon.EWeapon> equipmentHasChanged;

  #region Public static properties

  public static MissionVariables Instance {
    get {
      return _instance;
    }
  }

  public bool Init {
    get {
      return _init;
    }
  }

  #endregion

  #region Unity lifecycle

  private void Awake ()
  {
    // A second instance only logs an error; it still replaces the first, so the most recent Awake
    // wins.
    if (_instance != null)
    {
      Debug.LogError("MissionVariables should be unique.");
    }

    _instance = this;
  }

  private void Start ()	
  {
    // This must be set before the assignments below. With _init still false, the setters would
    // only write storage and the instance fields would stay E_NONE.
    _init = true;

    // Weapons
    EquippedDoubleFingerSlideWeapon =
        InitEquippedWeapon (AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE
                          , _weaponDoubleFingerSlideSaveEntryKey);
    EquippedDoubleLongPressWeapon   =
        InitEquippedWeapon (AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS
                          , _weaponDoubleLongPressSaveEntryKey);
    EquippedLongPressWeapon         =
        InitEquippedWeapon (AbstractWeapon.EWeaponType.E_LONGPRESS
                          , _weaponLongPressSaveEntryKey);
    EquippedTapWeapon               = InitEquippedWeapon (AbstractWeapon.EWeaponType.E_TAP
                                                        , _weaponTapSaveEntryKey);

    // Subscribes to each weapon's shop item so that purchases can auto-equip. The E_NONE entry is
    // expected to have no shop item and is not reported.
    foreach (AbstractWeapon.WeaponInfo i in AbstractWeapon.weaponInfoByWeaponType) {
      Valbezo.ShopItem shopItem = Valbezo.Shop.Instance.GetShopItem (i.name);

      if (shopItem != null) {
        shopItem.OwnedCountHasChanged += WeaponOwnedCountHasChanged;
      }
      else if (i.name != "E_NONE") {
        Debug.LogError ("[MissionVariables] Unable to find a shop item for the non-E_NONE weapon \""
                      + i.name + "\"!!!");
      }
    }
  }

  private void OnDestroy ()
  {
    // Undoes the subscriptions made in Start, so shop items stop calling back into a destroyed
    // instance.
    foreach (AbstractWeapon.WeaponInfo i in AbstractWeapon.weaponInfoByWeaponType) {
      Valbezo.ShopItem shopItem = Valbezo.Shop.Instance.GetShopItem (i.name);

      if (shopItem != null) {
        shopItem.OwnedCountHasChanged -= WeaponOwnedCountHasChanged;
      }
    }
  }

  #endregion

  #region Callbacks
  /// When a item get bought while we have a E_NONE equipped weapon, we equip the new weapon
  private void WeaponOwnedCountHasChanged (Valbezo.ShopEntry weaponItem, int newOwnedCount)
  {
    AbstractWeapon.EWeapon   eBoughtWeapon = AbstractWeapon.GetWeaponByName (weaponItem.Name);
    AbstractWeapon.EWeaponType weaponType = AbstractWeapon.GetWeaponTypeByWeapon (eBoughtWeapon);

    // Example: buying the first long-press weapon while the long-press slot holds E_NONE arrives
    // with newOwnedCount 1, so that weapon is equipped. A later purchase while the slot is filled
    // leaves the slot alone.
    if (    newOwnedCount > 0 
         && eBoughtWeapon != AbstractWeapon.EWeapon.E_NONE
         && GetCurrentEquippedWeapon (weaponType) == AbstractWeapon.EWeapon.E_NONE)
    {
      SetCurrentEquippedWeapon (weaponType, eBoughtWeapon);
    }
  }
  #endregion

  /// <summary>
  /// Uses the stored session value only when it is a real weapon of the requested type. A stored
  /// E_NONE, or a weapon of another type, falls through to the ownership scan.
  /// </summary>
  private AbstractWeapon.EWeapon InitEquippedWeapon(AbstractWeapon.EWeaponType eWeaponType
                                                  , string saveEntryName)
  {
    // Init value from save
    int storedWeaponValue = (int)AbstractWeapon.EWeapon.E_NONE;

    if (    Valbezo.Game.UserSettings.Instance.GetStoredValue (
                Valbezo.Game.EEnvDict.Session, saveEntryName, out storedWeaponValue)
        && storedWeaponValue != (int)AbstractWeapon.EWeapon.E_NONE
        && AbstractWeapon.GetWeaponTypeByWeapon((AbstractWeapon.EWeapon)storedWeaponValue) == eWeaponType)
    {
      return (AbstractWeapon.EWeapon)storedWeaponValue;
    }
    else
    {
      // Else init to the first owned weapon for this type (should be the weapon of LVL 0)
      foreach (AbstractWeapon.EWeapon w in AbstractWeapon.GetWeaponsByType (eWeaponType))
      {
        // Returns the first owned weapon in the order GetWeaponsByType yields; if no weapon of the
        // type is owned, the slot stays E_NONE.
        if (AbstractWeapon.IsWeaponOwned (w))
          return w;
      }
    }

    return AbstractWeapon.EWeapon.E_NONE;
  }
  
  private static string SaveEntryKeyForWeaponType(AbstractWeapon.EWeaponType eWeaponType)
  {
    switch (eWeaponType)
    {
      case AbstractWeapon.EWeaponType.E_TAP:               return _weaponTapSaveEntryKey;
      case AbstractWeapon.EWeaponType.E_LONGPRESS:         return _weaponLongPressSaveEntryKey;
      case AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE: return _weaponDoubleFingerSlideSaveEntryKey;
      case AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS:   return _weaponDoubleLongPressSaveEntryKey;
      default: return string.Empty;
    }
  }
  
  #region Properties
  
  #region Weapon
  #region Private properties

  /// <summary>
  /// Maps a weapon type to its backing field. Types without a field read as E_NONE, and writes to
  /// them are dropped.
  /// </summary>
  private AbstractWeapon.EWeapon this[AbstractWeapon.EWeaponType eWeaponType]
  {
    get
    {
      switch(eWeaponType)
      {
        case AbstractWeapon.EWeaponType.E_TAP:               return _eWeaponTap;
        case AbstractWeapon.EWeaponType.E_LONGPRESS:         return _eWeaponLongPress;
        case AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE: return _eWeaponDoubleFingerSlide;
        case AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS:   return _eWeaponDoubleLongPress;
        default: return AbstractWeapon.EWeapon.E_NONE;
      }
    }
    set
    {
      switch(eWeaponType)
      {
        case AbstractWeapon.EWeaponType.E_TAP:               _eWeaponTap = value;               break;
        case AbstractWeapon.EWeaponType.E_LONGPRESS:         _eWeaponLongPress = value;         break;
        case AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE: _eWeaponDoubleFingerSlide = value; break;
        case AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS:   _eWeaponDoubleLongPress = value;   break;
      }
    }
  }


  private static AbstractWeapon.EWeapon GetEquippedWeaponByType (AbstractWeapon.EWeaponType eWeaponType)
  {
    // Before Start, or with no instance in the scene, the value is read straight from storage
    // without the type check that InitEquippedWeapon applies. It is E_NONE when nothing is stored.
    if (_instance != null && _instance._init)
    {
      return _instance[eWeaponType];
    }
    else
    {
      int storedWeaponValue = (int)AbstractWeapon.EWeapon.E_NONE;

      if (Valbezo.Game.UserSettings.Instance.GetStoredValue (
                Valbezo.Game.EEnvDict.Session, SaveEntryKeyForWeaponType(eWeaponType), out storedWeaponValue))
      {
        return (AbstractWeapon.EWeapon)storedWeaponValue;
      }

      return AbstractWeapon.EWeapon.E_NONE;
    }
  }

  /// <summary>
  /// Rejects the E_NONE type outright, and any real weapon whose type differs from the slot. E_NONE
  /// as the weapon passes, which is how a slot is emptied.
  /// </summary>
  private static bool IsWeaponEquippableForType(AbstractWeapon.EWeaponType eWeaponType
                                              , AbstractWeapon.EWeapon eWeapon)
  {
    if (eWeaponType == AbstractWeapon.EWeaponType.E_NONE)
    {
      Debug.LogError ("[MissionVariables] You are trying to assign a E_NONE weapon type.");
      return false;
    }
    else if (eWeapon != AbstractWeapon.EWeapon.E_NONE
              && AbstractWeapon.GetWeaponTypeByWeapon (eWeapon) != eWeaponType)
    {
      Debug.LogError ("[MissionVariables] You are trying to assign " + eWeapon
                                       + " to the weapon type " + eWeaponType);

      return false;
    }

    return true;
  }

  private static void SetEquippedWeaponByType (AbstractWeapon.EWeaponType eWeaponType
                                             , AbstractWeapon.EWeapon     eWeapon)
  {
    // When validation fails, neither the field nor storage changes.
    if(IsWeaponEquippableForType (eWeaponType, eWeapon))
    {
      if(_instance != null && _instance._init)
      {
        _instance[eWeaponType] = eWeapon;
      }

      // Storage is written even without an initialised instance, so choices made before Start are
      // later picked up by InitEquippedWeapon.
      Valbezo.Game.UserSettings.Instance.SetStoredValue (
            Valbezo.Game.EEnvDict.Session, SaveEntryKeyForWeaponType (eWeaponType), (int)eWeapon);
    }
  }

  #endregion
  #region Public static properties
  
  public static AbstractWeapon.EWeapon EquippedDoubleFingerSlideWeapon {
    get {
      return GetEquippedWeaponByType (AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE);
    }
    set {
      SetEquippedWeaponByType (AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE, value);

      // Listeners run after SetEquippedWeaponByType returns, so a handler that reads the property
      // sees what that call stored.
      if (equipmentHasChanged != null)
      {
        equipmentHasChanged (AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE, value);
      }
    }
  }


  public static AbstractWeapon.EWeapon EquippedDoubleLongPressWeapon {
    get {
      return GetEquippedWeaponByType (AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS);
    }
    set {
      SetEquippedWeaponByType (AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS, value);
      
      if (equipmentHasChanged != null)
      {
        equipmentHasChanged (AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS, value);
      }
    }
  }

  public static AbstractWeapon.EWeapon EquippedLongPressWeapon {
    get {
      return GetEquippedWeaponByType (AbstractWeapon.EWeaponType.E_LONGPRESS);
    }
    set {
      SetEquippedWeaponByType (AbstractWeapon.EWeaponType.E_LONGPRESS, value);
      
      if (equipmentHasChanged != null)
      {
        equipmentHasChanged (AbstractWeapon.EWeaponType.E_LONGPRESS, value);
      }
    }
  }

  public static AbstractWeapon.EWeapon EquippedTapWeapon {
    get {
      return GetEquippedWeaponByType (AbstractWeapon.EWeaponType.E_TAP);
    }
    set {
      SetEquippedWeaponByType (AbstractWeapon.EWeaponType.E_TAP, value);
      
      if (equipmentHasChanged != null)
      {
        equipmentHasChanged (AbstractWeapon.EWeaponType.E_TAP, value);
      }
    }
  }

  #endregion
  #region Public static methods

  /// <summary>
  /// Routes to the matching static property so the write is validated, stored and announced. E_NONE
  /// and other unlisted types do nothing.
  /// </summary>
  public static void SetCurrentEquippedWeapon (AbstractWeapon.EWeaponType eWeaponType, AbstractWeapon.EWeapon eWeapon)
  {
    switch(eWeaponType)
    {
      case AbstractWeapon.EWeaponType.E_TAP:               EquippedTapWeapon               = eWeapon; break;
      case AbstractWeapon.EWeaponType.E_LONGPRESS:         EquippedLongPressWeapon         = eWeapon; break;
      case AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS:   EquippedDoubleLongPressWeapon   = eWeapon; break;
      case AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE: EquippedDoubleFingerSlideWeapon = eWeapon; break;
    }
  }

  /// <summary>
  /// E_NONE and other unlisted types return E_NONE.
  /// </summary>
  public static AbstractWeapon.EWeapon GetCurrentEquippedWeapon (AbstractWeapon.EWeaponType eWeaponType)
  {
    switch(eWeaponType)
    {
      case AbstractWeapon.EWeaponType.E_TAP:               return EquippedTapWeapon;
      case AbstractWeapon.EWeaponType.E_LONGPRESS:         return EquippedLongPressWeapon;
      case AbstractWeapon.EWeaponType.E_DOUBLELONGPRESS:   return EquippedDoubleLongPressWeapon;
      case AbstractWeapon.EWeaponType.E_DOUBLEFINGERSLIDE: return EquippedDoubleFingerSlideWeapon;
    }

    return AbstractWeapon.EWeapon.E_NONE;
  }

  #endregion

  #endregion
  #endregion
}
