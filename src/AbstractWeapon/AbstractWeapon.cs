/*
 * Holds a static catalogue of weapons and their shop upgrades, and a base MonoBehaviour that each
 * concrete weapon derives from. The catalogue array is indexed by (int)EWeapon, so its entries
 * must stay in the same order as the enum. In Awake each weapon adds itself to the in-game scene's
 * weapon dictionary under its Type, through one static accessor that all weapons share. It then
 * applies every upgrade the shop marks as owned, and waits for the scene-ready event before
 * turning its input on. The static lookups go through that same dictionary, and weaponUsedAmmo
 * relays each magazine's bullet-used event, tagged with the weapon's type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

public abstract class AbstractWeapon : MonoBehaviour
{
	/// <summary>
	/// The numeric values double as indexes into weaponInfoByWeaponType, from E_NAPALM at 0 to
	/// E_NONE at 8, which matches the trailing "E_NONE" entry.
	/// </summary>
	public enum EWeapon
	{
		E_NAPALM,
		E_MACHINEGUN,
		E_SIMPLERIFLE,
		E_MORTAR,
		E_SHOTGUN,
		E_GRENADE,
		E_FLAMETHROWER,
		E_BOMBTRAIL,
		E_NONE
	}

	/// <summary>
	/// Groups weapons by the input gesture that fires them; GetWeaponTypeByWeapon holds the
	/// mapping.
	/// </summary>
	public enum EWeaponType
	{
		E_TAP,          // rifle, shotgun
		E_LONGPRESS,    // mortar, grenade
		E_DOUBLEFINGERSLIDE, // napalm bombtrail
		E_DOUBLELONGPRESS,   // machinegun flamethrower
		E_NONE
	}

	// Weapon roles, as indexes of weaponInfoByWeaponType: the offensive weapon is the rifle.
	public enum EType
	{
		E_OFFENSIVE = (int)EWeapon.E_SIMPLERIFLE
	}

	/// <summary>
	/// One value can mean a different effect per weapon: E_AMMO_IMPROVED belongs to napalm, machine
	/// gun, grenade and flamethrower alike, so an upgrade is identified by weapon plus type.
	/// </summary>
	public enum EUpgradeType
	{
		E_RANGE_IMPROVED,
		E_AMMO_IMPROVED,
		E_PIERCING_BULLETS,
		E_FRAGMENTATION_BULLET,
		E_WIDER_SHOT,
		E_RELOAD_TIME_REDUCED,
		E_EXTRA_SHOTS,
		E_EXPLOSION_SIZE_IMPROVED,
		E_FLY_DURATION_REDUCED,
		E_DAMAGE_IMPROVED,
		E_EXTRA_PROJECTILES,
		E_SHOT_DENSITY_IMPROVED,
		E_EXPLOSIVE_BULLETS,
		E_TRAIL_WIDTH_IMPROVED,
		E_SLOW_BURN,
		E_STICKY_FIRE,
        E_FIRESTARTER,
        E_CHARGETIME_REDUCED,
	}



	/// <summary>
	/// Its name is the key used to look the upgrade up as a shop item in Awake.
	/// </summary>
	public class UpgradeInfo
	{
		public string name;
		public EUpgradeType eUpgrade;
		public string upradeSpriteName;

		public UpgradeInfo(string upgradeName, EUpgradeType eUpgrade, string upgradeSpriteName)
		{
			this.name = upgradeName;
			this.eUpgrade = eUpgrade;
			this.upradeSpriteName = upgradeSpriteName;
		}
	}

	public class WeaponInfo : IEnumerable
	{
		public string name;
		/// <summary>
		/// Starts as an empty array so the indexer, GetUpgrade and enumeration work on an entry
		/// built with no upgrades, such as "E_NONE".
		/// </summary>
		UpgradeInfo[] upgrades = new UpgradeInfo[0];

		public WeaponInfo(string weaponName, params UpgradeInfo[] weaponUpgrades)
		{
			this.name = weaponName;
			if (weaponUpgrades.Length > 0)
			{
				this.upgrades = new UpgradeInfo[weaponUpgrades.Length];
				for (int i = 0; i < weaponUpgrades.Length; ++i)
				{
					this.upgrades[i] = weaponUpgrades[i];
				}
			}
		}

		/// <summary>
		/// Throws IndexOutOfRangeException past the upgrade count; the "E_NONE" entry has none, so
		/// any index fails there.
		/// </summary>
		public UpgradeInfo this[int i]
		{
			get
			{
				return this.upgrades[i];
			}
		}

		public UpgradeInfo GetUpgrade(EUpgradeType eType)
		{
			// Returns null when this weapon has no upgrade of that type, e.g. the rifle entry with
			// E_SLOW_BURN.
			return upgrades.FirstOrDefault(upgradeInfo => (upgradeInfo.eUpgrade == eType));
		}

		public IEnumerator GetEnumerator()
		{
			return (upgrades.GetEnumerator());
		}
	}

	/// <summary>
	/// Entry i describes weapon (EWeapon)i, so reordering either this array or the enum breaks
	/// IsWeaponOwned, GetWeaponByName and Awake. Every real weapon lists exactly four upgrades, and
	/// the fixed loop in Awake relies on that count.
	/// </summary>
	public static readonly WeaponInfo[] weaponInfoByWeaponType = new WeaponInfo[]
	{
		new WeaponInfo("PowerNapalm" 
			,new UpgradeInfo("PowerNapalmTrailWidthImproved", EUpgradeType.E_TRAIL_WIDTH_IMPROVED,"UpgradeMenu_WiderZone")
			,new UpgradeInfo("PowerNapalmAmmoImproved"		, EUpgradeType.E_AMMO_IMPROVED, "UpgradeMenu_Ammo")
			,new UpgradeInfo("PowerNapalmSlowBurn"			, EUpgradeType.E_SLOW_BURN, "UpgradeMenu_LongFire")
			,new UpgradeInfo("PowerNapalmStickyFire"		, EUpgradeType.E_STICKY_FIRE, "UpgradeMenu_StickyFire")
				)

		,new WeaponInfo("PowerMachineGun"
			,new UpgradeInfo("PowerMachineGunPiercingBullets", EUpgradeType.E_PIERCING_BULLETS, "UpgradeMenu_Piercing")
			,new UpgradeInfo("PowerMachineGunAmmoImproved", EUpgradeType.E_AMMO_IMPROVED, "UpgradeMenu_Ammo")
			,new UpgradeInfo("PowerMachineGunShotDensityImproved", EUpgradeType.E_SHOT_DENSITY_IMPROVED, "UpgradeMenu_DoubleShots")
			,new UpgradeInfo("PowerMachineGunExplosiveBullets", EUpgradeType.E_EXPLOSIVE_BULLETS, "UpgradeMenu_Explosive"))

		,new WeaponInfo("PowerRifle"
			,new UpgradeInfo("PowerRifleDamageImproved", EUpgradeType.E_DAMAGE_IMPROVED, "UpgradeMenu_Damage")
			,new UpgradeInfo("PowerRifleRangeImproved", EUpgradeType.E_RANGE_IMPROVED, "UpgradeMenu_Range")
			,new UpgradeInfo("PowerRiflePiercingBullets", EUpgradeType.E_PIERCING_BULLETS, "UpgradeMenu_Piercing")
			,new UpgradeInfo("PowerRifleFragmentationBullet", EUpgradeType.E_FRAGMENTATION_BULLET, "UpgradeMenu_Fragmentation"))

		,new WeaponInfo("PowerMortar"
			,new UpgradeInfo("PowerMortarFlyDurationReduced", EUpgradeType.E_FLY_DURATION_REDUCED, "UpgradeMenu_FasterShot")
			,new UpgradeInfo("PowerMortarExplosionSizeImproved", EUpgradeType.E_EXPLOSION_SIZE_IMPROVED, "UpgradeMenu_WiderZone")
			,new UpgradeInfo("PowerMortarReloadTimeReduced", EUpgradeType.E_RELOAD_TIME_REDUCED, "UpgradeMenu_FastReload")
			,new UpgradeInfo("PowerMortarExplosiveBullets", EUpgradeType.E_EXPLOSIVE_BULLETS, "UpgradeMenu_Shrapnel"))

		,new WeaponInfo("PowerShotgun"
			,new UpgradeInfo("PowerShotgunWiderShot", EUpgradeType.E_WIDER_SHOT, "UpgradeMenu_WiderZone")
			,new UpgradeInfo("PowerShotgunReloadTimeReduced", EUpgradeType.E_RELOAD_TIME_REDUCED, "UpgradeMenu_FastReload")
			,new UpgradeInfo("PowerShotgunPiercingBullets", EUpgradeType.E_PIERCING_BULLETS, "UpgradeMenu_Piercing")
			,new UpgradeInfo("PowerShotgunExtraShots", EUpgradeType.E_EXTRA_SHOTS, "UpgradeMenu_DoubleShots"))

		,new WeaponInfo("PowerGrenade"
			,new UpgradeInfo("PowerGrenadeExplosionSizeImproved", EUpgradeType.E_EXPLOSION_SIZE_IMPROVED, "UpgradeMenu_WiderZone")
			,new UpgradeInfo("PowerGrenadeAmmoImproved", EUpgradeType.E_AMMO_IMPROVED, "UpgradeMenu_Ammo")
			,new UpgradeInfo("PowerGrenadeChargeTimeReduced", EUpgradeType.E_CHARGETIME_REDUCED, "UpgradeMenu_FastReload")
			,new UpgradeInfo("PowerGrenadeExtraProjectiles", EUpgradeType.E_EXTRA_PROJECTILES, "UpgradeMenu_TripleToss"))

		,new WeaponInfo("PowerFlamethrower"
			,new UpgradeInfo("PowerFlamethrowerReloadTimeReduced", EUpgradeType.E_RELOAD_TIME_REDUCED,"UpgradeMenu_FastReload")
			,new UpgradeInfo("PowerFlamethrowerRangeImproved", EUpgradeType.E_RANGE_IMPROVED,"UpgradeMenu_Range")
			,new UpgradeInfo("PowerFlamethrowerAmmoImproved", EUpgradeType.E_AMMO_IMPROVED,"UpgradeMenu_Ammo")
            ,new UpgradeInfo("PowerFlamethrowerFirestarter", EUpgradeType.E_FIRESTARTER, "UpgradeMenu_FireStart"))

		,new WeaponInfo("PowerBombTrail"
			,new UpgradeInfo("PowerBombTrailReloadTimeReduced", EUpgradeType.E_RELOAD_TIME_REDUCED,"UpgradeMenu_FastReload")
			,new UpgradeInfo("PowerBombTrailTrailWidthImproved", EUpgradeType.E_TRAIL_WIDTH_IMPROVED,"UpgradeMenu_WiderZone")
			,new UpgradeInfo("PowerBombTrailDamageImproved", EUpgradeType.E_DAMAGE_IMPROVED,"UpgradeMenu_Damage")
			,new UpgradeInfo("PowerBombTrailShotDensityImproved", EUpgradeType.E_SHOT_DENSITY_IMPROVED,"UpgradeMenu_DoubleShots"))
	        //E_NONE
	    ,new WeaponInfo("E_NONE")
	};


	/// <summary>
	/// Base default of zero, for weapons that need no loading time.
	/// </summary>
	virtual public float LoadingDuration { get { return 0f; } }


	// accesor;

	private static InGameScene.InGameSceneAccessor _accessor = null;

	// event;

	public static event Action<EWeapon> weaponUsedAmmo;

	// static methods;

	public static EWeaponType GetWeaponTypeByWeapon(EWeapon weapon)
	{
		// E_NONE, or any value outside the enum, falls through to EWeaponType.E_NONE.
		switch (weapon)
		{
			case EWeapon.E_SIMPLERIFLE:
			case EWeapon.E_SHOTGUN:
				return EWeaponType.E_TAP;
			case EWeapon.E_MORTAR:
			case EWeapon.E_GRENADE:
				return EWeaponType.E_LONGPRESS;
			case EWeapon.E_MACHINEGUN:
			case EWeapon.E_FLAMETHROWER:
				return EWeaponType.E_DOUBLELONGPRESS;
			case EWeapon.E_NAPALM:
			case EWeapon.E_BOMBTRAIL:
				return EWeaponType.E_DOUBLEFINGERSLIDE;
			default:
				return EWeaponType.E_NONE;
		}
	}

	public static IEnumerable<EWeapon> GetNonNullWeapons()
	{
		return Array.FindAll((Enum.GetValues(typeof(EWeapon)) as EWeapon[]), eWeapon => eWeapon != EWeapon.E_NONE);
	}

	public static IEnumerable<EWeapon> GetWeaponsByType(EWeaponType type)
	{
		// For E_TAP this returns rifle and shotgun in enum order; for E_NONE it returns only
		// EWeapon.E_NONE, the sole value that maps there.
		return Array.FindAll((Enum.GetValues(typeof(EWeapon)) as EWeapon[]), eWeapon => GetWeaponTypeByWeapon(eWeapon) == type);
	}

	public static bool IsWeaponOwned(EWeapon eWeapon)
	{
		// E_NONE has no shop item, so it counts as owned and never reaches the lookup.
		if(eWeapon == EWeapon.E_NONE) return true;
		Valbezo.ShopItem item = Valbezo.Shop.Instance.GetShopItem(weaponInfoByWeaponType[(int)eWeapon].name);
		// A weapon name missing from the shop is logged as an error and treated as not owned.
		if (item != null) return item.IsOwned;
		Debug.LogError("[AbstractWeapon] the weapon " + eWeapon + " with name \"" + weaponInfoByWeaponType[(int)eWeapon].name + "\" does not exist in the shop!!!");
		return false;
	}

	public static EWeapon  GetWeaponByName(string name)
	{
		int i = Array.FindIndex(weaponInfoByWeaponType, (weaponInfo) => (weaponInfo.name == name));
		// An unknown name gives index -1, which maps to E_NONE; the name "E_NONE" also gives
		// E_NONE, through index 8.
		return (EWeapon)(i < 0 ? (int)EWeapon.E_NONE : i);
	}

	public static AbstractWeapon GetInstance(EWeapon weapon)
	{
		// Returns null before any weapon has run Awake, after OnDestroy has cleared the accessor,
		// or when no weapon of that kind is in the scene.
		if (_accessor == null || !_accessor.InGameSceneInstance.AbstractWeaponDictionary.ContainsKey(weapon)) return null;
		return _accessor.InGameSceneInstance.AbstractWeaponDictionary[weapon];
	}

	/// <summary>
	/// Scans in enum order and returns the first registered match, so for E_TAP the rifle wins over
	/// the shotgun when both are present.
	/// </summary>
	public static AbstractWeapon GetInstanceByType(EWeaponType type)
	{
		foreach (EWeapon eWeapon in Enum.GetValues(typeof(EWeapon)))
		{
			if (GetWeaponTypeByWeapon(eWeapon) == type)
			{
				AbstractWeapon ret = GetInstance(eWeapon);
				if (ret != null) return ret;
			}
		}
		return null;
	}

	public static void EnableInputs(bool enable)
	{
		foreach (EWeapon eWeapon in Enum.GetValues(typeof(EWeapon)))
		{
			AbstractWeapon weapon = GetInstance(eWeapon);
			if (weapon != null) weapon.EnableInput(enable);
		}
	}

	// inherited Methods

	void OnDestroy()
	{
		// The accessor is shared by all weapons, so the first weapon destroyed dismisses it for
		// all of them; later OnDestroy calls find null, and GetInstance returns null from then on.
		if (_accessor != null) _accessor.DismissAccessor();
		_accessor = null;
	}

	void Awake()
	{
		// accesor;
		if (_accessor == null) _accessor = InGameScene.GetInGameSceneAccessor();
		// Dictionary.Add throws ArgumentException when a second weapon with the same Type wakes in
		// the same scene.
		_accessor.InGameSceneInstance.AbstractWeaponDictionary.Add(this.Type, this);

		// Both subscriptions are undone in OnStartExitInGameScene.
		InGameScene.StartExitInGameSceneEvent += OnStartExitInGameScene;
		this.Magazine.BulletHasBeenUsed += OnBulletHasBeenUsed;

		if (Valbezo.Shop.Instance != null)
		{
			// The bound of 4 matches the four upgrades per weapon in the table; a weapon whose
			// Type is E_NONE would make the indexer throw. Owned upgrades are applied in table
			// order.
			for (int i = 0; i < 4; i++)
			{
				UpgradeInfo upgradeInfo = weaponInfoByWeaponType[(int)this.Type][i];
				Valbezo.ShopItem upgradeItem = Valbezo.Shop.Instance.GetShopItem(upgradeInfo.name);
				// An upgrade missing from the shop is skipped without a log, unlike a missing
				// weapon in IsWeaponOwned.
				if (upgradeItem != null && upgradeItem.IsOwned)
				{
					this.Upgrade(upgradeInfo.eUpgrade);
				}
			}
		}
		else
		{
			Debug.LogWarning("Can't retrieve upgrades, no shop instance !!");
		}
		WaveManager.SceneIsReadyEvent += EnableInputsAtSceneIsReady;
	}

	void EnableInputsAtSceneIsReady()
	{
		// Unsubscribing first makes this a one-shot handler, so input is switched on once per
		// scene-ready signal.
		WaveManager.SceneIsReadyEvent -= EnableInputsAtSceneIsReady;
		this.EnableInput(true);
	}

	void OnStartExitInGameScene()
	{
		InGameScene.StartExitInGameSceneEvent -= OnStartExitInGameScene;
		this.Magazine.BulletHasBeenUsed -= OnBulletHasBeenUsed;
	}

	void OnBulletHasBeenUsed()
	{
		// Forwards the bullet event with this weapon's type; the null check covers the case where
		// nothing has subscribed.
		if (weaponUsedAmmo != null) weaponUsedAmmo(this.Type);
	}

	/// <summary>
	/// Read in Awake as the dictionary key and the catalogue index, so it must already be valid at
	/// that point.
	/// </summary>
	public abstract EWeapon Type { get; }
	/// <summary>
	/// Must be non-null by Awake, which subscribes to its BulletHasBeenUsed event.
	/// </summary>
	public abstract AbstractMagazine Magazine { get; }
	public abstract void Upgrade(EUpgradeType eUpgrade);
	public abstract void EnableInput(bool enable);


}
