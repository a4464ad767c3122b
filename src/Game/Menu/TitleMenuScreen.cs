/*
 * Title screen panel. On its first enable in a session it stays visible; on later enables it
 * switches straight to the next panel. When the console config variable reads "true", three debug
 * buttons toggle override variables for level unlock, weapon unlock and the tutorial; otherwise
 * the buttons are destroyed. GoToMapOrGame grants weapons and sets the equipped loadout, then
 * loads a tutorial map or moves to the next panel. Finally it shows a splash interstitial on every
 * call except the first one recorded in user settings.
 */
using UnityEngine;
using Valbezo.Game;
using Valbezo;

public class TitleMenuScreen : MonoBehaviour
{
	[SerializeField]
	private UIPanel			nextPanel;

	[SerializeField]
	private GameObject		_unlockAllMissions;

	[SerializeField]
	private GameObject		_unlockAllWeapons;

	[SerializeField]
	private GameObject		_enableTuto;

	private bool			_bUnlockAllMissions;
	private bool			_bUnlockAllWeapons;
	private bool			_bEnableTuto;

	// have we already seen the splash screen or not
	private static bool _hasAlreadySeenTitleScreen = false;

	// All these booleans mirror the console debug settings
	private bool UnlockAllMissions
	{
		get
		{
			return _bUnlockAllMissions;
		}
		set
		{

			if (value)
			{
				_unlockAllMissions.GetComponentInChildren<UILabel>().text = "UnlockAllMissions ON";
			}
			else
			{
				_unlockAllMissions.GetComponentInChildren<UILabel>().text = "UnlockAllMissions OFF";
			}
			_bUnlockAllMissions = value;
			// The value is lowercased because bool.ToString gives "True", while Start compares
			// against "true" exactly.
			BuildConfigVariables.Instance.SetOverrideVariable("com.valbezo.game.debug.unlockAllLevels", value.ToString().ToLower());
		}
	}
	private bool UnlockAllWeapons
	{
		get
		{
			return _bUnlockAllWeapons;
		}
		set
		{

			if (value)
			{
				_unlockAllWeapons.GetComponentInChildren<UILabel>().text = "UnlockAllWeapons ON";
			}
			else
			{
				_unlockAllWeapons.GetComponentInChildren<UILabel>().text = "UnlockAllWeapons OFF";
			}
			_bUnlockAllWeapons = value;
			BuildConfigVariables.Instance.SetOverrideVariable("com.valbezo.game.debug.unlockAllWeapon", value.ToString().ToLower());
		}
	}
	private bool EnableTuto
	{
		get
		{
			return _bEnableTuto;
		}
		set
		{

			if (value)
			{
				_enableTuto.GetComponentInChildren<UILabel>().text = "Tuto ON";
			}
			else
			{
				_enableTuto.GetComponentInChildren<UILabel>().text = "Tuto OFF";
			}
			_bEnableTuto = value;
			// The stored variable means deactivation, so the value is inverted: Tuto ON writes
			// "false".
			BuildConfigVariables.Instance.SetOverrideVariable("com.valbezo.game.debug.DeactivateTuto", (!value).ToString().ToLower());
		}
	}

	void Start()
	{
		bool activeCheat = false;
		// A missing BuildConfigVariables instance, a missing variable or any value other than
		// "true" leaves the debug buttons off.
		if (BuildConfigVariables.Instance != null && BuildConfigVariables.Instance.ContainsVariable("com.valbezo.game.debug.displayConsole"))
		{
			if (BuildConfigVariables.Instance["com.valbezo.game.debug.displayConsole"].Equals("true"))
			{
				activeCheat = true;
			}
			else
			{
				activeCheat = false;
			}
		}
		else
		{
			activeCheat = false;
		}

		if (activeCheat)
		{
			// This reads the deactivation flag back inverted, mirroring the EnableTuto setter.
			EnableTuto = BuildConfigVariables.Instance["com.valbezo.game.debug.DeactivateTuto"].Equals("true") ? false : true;
			UnlockAllMissions = BuildConfigVariables.Instance["com.valbezo.game.debug.unlockAllLevels"].Equals("true") ? true : false;
			UnlockAllWeapons = BuildConfigVariables.Instance["com.valbezo.game.debug.unlockAllWeapon"].Equals("true") ? true : false;
		}
		else
		{
			Destroy(_unlockAllMissions);
			Destroy(_enableTuto);
			Destroy(_unlockAllWeapons);
		}
	}

	void OnUnlockAllMissionsClick()
	{
		// Toggling through the setter keeps the label text, the field and the override variable in
		// step.
		UnlockAllMissions = !UnlockAllMissions;
	}
	void OnUnlockAllWeaponsClick()
	{
		UnlockAllWeapons = !UnlockAllWeapons;
	}

	void OnEnableTutoClick()
	{
		EnableTuto = !EnableTuto;
	}


    void OnEnable()
	{
		// The flag is static, so it persists across instances for the session; only the first
		// enable keeps the title screen on display.
		if (!_hasAlreadySeenTitleScreen)
		{
			_hasAlreadySeenTitleScreen = true;
		}
		else
		{
			NavigationManager.LaunchSwitchStatic(this.GetComponent<UIPanel>(), this.nextPanel, ETransitionType.None);
    	}
	}

    private void GoToMapOrGame(GameObject titleMenu)
    {
		bool bTutoDeactivated = TutoManager.TutoDeactivated;
		// Cheat Unlock All Weapon : Give the player all the weapons
		bool bUnlockAllWeapon = BuildConfigVariables.Instance.ContainsVariable("com.valbezo.game.debug.unlockAllWeapon") && BuildConfigVariables.Instance.GetVariable("com.valbezo.game.debug.unlockAllWeapon").ToLower().CompareTo("true") == 0;

		if (bUnlockAllWeapon)
		{
			foreach (AbstractWeapon.EWeapon item in AbstractWeapon.GetNonNullWeapons())
			{
				Shop.Instance.GetShopItem(AbstractWeapon.weaponInfoByWeaponType[(int)item].name).SetOwnedCount(1);
			}
		}
		// The checks run in priority order: tutorial mission 1, then tutorial mission 2, then the
		// deactivated tutorial, then the plain switch.
		if (TutoManager.ShouldLaunchTutoMission1)
		{
			// Tutorial 1 grants only the rifle and the mortar and empties the two other slots.
			Shop.Instance.GetShopItem(AbstractWeapon.weaponInfoByWeaponType[(int)AbstractWeapon.EWeapon.E_SIMPLERIFLE].name).SetOwnedCount(1);
			Shop.Instance.GetShopItem(AbstractWeapon.weaponInfoByWeaponType[(int)AbstractWeapon.EWeapon.E_MORTAR].name).SetOwnedCount(1);

			MissionVariables.EquippedTapWeapon = AbstractWeapon.EWeapon.E_SIMPLERIFLE;
			MissionVariables.EquippedLongPressWeapon = AbstractWeapon.EWeapon.E_MORTAR;
			MissionVariables.EquippedDoubleFingerSlideWeapon = AbstractWeapon.EWeapon.E_NONE;
			MissionVariables.EquippedDoubleLongPressWeapon = AbstractWeapon.EWeapon.E_NONE;

			MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_TUTO;
			MissionVariables.Instance.nextMap = "Map_01";

			LoadingSceneManager.StartLoadingLevel("Map_01");
		}
		else if (TutoManager.ShouldLaunchTutoMission2)
		{
			// Tutorial 2 adds only napalm; the rifle and mortar equipped next are not granted in
			// this branch.
			Shop.Instance.GetShopItem(AbstractWeapon.weaponInfoByWeaponType[(int)AbstractWeapon.EWeapon.E_NAPALM].name).SetOwnedCount(1);

			MissionVariables.EquippedTapWeapon = AbstractWeapon.EWeapon.E_SIMPLERIFLE;
			MissionVariables.EquippedLongPressWeapon = AbstractWeapon.EWeapon.E_MORTAR;
			MissionVariables.EquippedDoubleFingerSlideWeapon = AbstractWeapon.EWeapon.E_NAPALM;
			MissionVariables.EquippedDoubleLongPressWeapon = AbstractWeapon.EWeapon.E_NONE;

			MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_TUTO;
			MissionVariables.Instance.nextMap = "Map_02a";

			LoadingSceneManager.StartLoadingLevel("Map_02a");
		}
		else if (bTutoDeactivated)
		{
			Shop.Instance.GetShopItem(AbstractWeapon.weaponInfoByWeaponType[(int)AbstractWeapon.EWeapon.E_SIMPLERIFLE].name).SetOwnedCount(1);
			Shop.Instance.GetShopItem(AbstractWeapon.weaponInfoByWeaponType[(int)AbstractWeapon.EWeapon.E_MORTAR].name).SetOwnedCount(1);
			Shop.Instance.GetShopItem(AbstractWeapon.weaponInfoByWeaponType[(int)AbstractWeapon.EWeapon.E_NAPALM].name).SetOwnedCount(1);

			// The default loadout is applied only when no tap weapon is equipped, so an existing
			// loadout is kept.
			if (MissionVariables.EquippedTapWeapon == AbstractWeapon.EWeapon.E_NONE)
			{
				MissionVariables.EquippedTapWeapon = AbstractWeapon.EWeapon.E_SIMPLERIFLE;
				MissionVariables.EquippedLongPressWeapon = AbstractWeapon.EWeapon.E_MORTAR;
				MissionVariables.EquippedDoubleFingerSlideWeapon = AbstractWeapon.EWeapon.E_NAPALM;
				MissionVariables.EquippedDoubleLongPressWeapon = AbstractWeapon.EWeapon.E_NONE;
			}

			NavigationManager.Instance.LaunchSwitch(this.GetComponent<UIPanel>(), this.nextPanel, ETransitionType.FromBottom);
		}
		else
		{
			NavigationManager.Instance.LaunchSwitch(this.GetComponent<UIPanel>(), this.nextPanel, ETransitionType.FromBottom);
		}

		// first start handling
		bool splashFirstStart;
		// The ad is shown only when a stored value exists and is false. On a first run with
		// nothing stored, the else branch writes false, so the next call shows the interstitial.
		if (UserSettings.Instance.GetStoredValue(EEnvDict.E_PLAYERENV, "SplashFirstStart", out splashFirstStart) && !splashFirstStart)
		{
			Debug.Log("[Ads]Valbezo.Ads.ShowSplashInterstitial");
			Ads.Instance.ShowSplashInterstitial();
		}
		else
		{
			Debug.Log("[Ads] First start detected, not doing anything");
			UserSettings.Instance.SetStoredValue(EEnvDict.E_PLAYERENV, "SplashFirstStart", false);
		}
    }
}
