/*
 * Chooses which tutorial prefab to spawn for the current level, and later decides between a
 * further tutorial and starting the wave. Awake registers this component with the in-game scene
 * through a static accessor, which the Instance property reads and OnDestroy releases. It then
 * walks an ordered chain of checks on a build debug switch, the forced-tuto setting, the next
 * mission and stored completion flags, instantiating at most one prefab. LaunchWaveOrNextTuto
 * applies a similar chain: the machine gun tutorial first, then the closing Good By tutorial once
 * the others are finished, otherwise WaveManager.LaunchWave.
 */
using UnityEngine;
using Valbezo.Game;

public class TutoInstantiator : MonoBehaviour
{
    [SerializeField]
    bool _forceTuto;
    [SerializeField]
    EForcedTuto _forcedNextTuto;

    [SerializeField]
    GameObject          _tutoFirstMissionPrefab;
    [SerializeField]
    GameObject          _tutoSecondMissionPrefab;
    [SerializeField]
    GameObject          _tutoThirdMissionPrefab;
    [SerializeField]
    GameObject          _tutoVisibilityAndDestructiblePrefab;
    [SerializeField]
    GameObject          _tutoCoverPrefab;
    [SerializeField]
    GameObject          _tutoGoodByPrefab;
    [SerializeField]
    GameObject          _tutoMachineGunPrefab;
    [SerializeField]
    GameObject          _tutoDedeLaBraisePrefab;

    /// <summary>
    /// Sets which tutorials a forced run plays; BaseTuto, MachineGunTuto and GoodByTuto each map a
    /// value to one part. E_NO_BASE_TUTO_AND_MACHINE_GUN_AND_GOOD_BY gives no map tutorial but both
    /// machine gun and Good By. E_NO_BASE_TUTO_AND_GOOD_BY_IMPOSSIBLE gives none of the three.
    /// </summary>
    [System.Serializable]
    enum EForcedTuto
    {
        E_NONE = 0,                                 //      Tutos launched in a normal case
        E_FORCED_TUTO_GOOD_BY,                      //      Tuto Goodby
        E_FORCED_TUTO_MACHINE_GUN,                  //      Tuto MachineGun
        E_FORCED_TUTO_MACHINE_GUN_AND_GOOD_BY,      //      Tutos MachineGun + GoodBy
        E_NO_BASE_TUTO_AND_GOOD_BY_IMPOSSIBLE,      //      No base tuto and tuto GoodBy can't be launched
        E_NO_BASE_TUTO_AND_MACHINE_GUN,             //      Base Tutos not launched but tuto MachineGun was
        E_NO_BASE_TUTO_AND_MACHINE_GUN_AND_GOOD_BY  //     Like above but tuto ends by GoodBy
    }

    /// <summary>
    /// Static so Instance can be read without a reference; Awake fills it, and OnDestroy dismisses
    /// and clears it.
    /// </summary>
    static InGameScene.InGameSceneAccessor _accessor = null;

    /// <summary>
    /// True for E_NONE and the three E_FORCED_ values, false for the three E_NO_BASE_ values.
    /// </summary>
    private bool BaseTuto(EForcedTuto eForced)
    {
        return eForced != EForcedTuto.E_NO_BASE_TUTO_AND_GOOD_BY_IMPOSSIBLE
            && eForced != EForcedTuto.E_NO_BASE_TUTO_AND_MACHINE_GUN
            && eForced != EForcedTuto.E_NO_BASE_TUTO_AND_MACHINE_GUN_AND_GOOD_BY;
    }

    private bool MachineGunTuto(EForcedTuto eForced)
    {
        return eForced == EForcedTuto.E_FORCED_TUTO_MACHINE_GUN
            || eForced == EForcedTuto.E_FORCED_TUTO_MACHINE_GUN_AND_GOOD_BY
            || eForced == EForcedTuto.E_NO_BASE_TUTO_AND_MACHINE_GUN
            || eForced == EForcedTuto.E_NO_BASE_TUTO_AND_MACHINE_GUN_AND_GOOD_BY;
    }

    private bool GoodByTuto(EForcedTuto eForced)
    {
        return eForced == EForcedTuto.E_FORCED_TUTO_GOOD_BY
            || eForced == EForcedTuto.E_FORCED_TUTO_MACHINE_GUN_AND_GOOD_BY
            || eForced == EForcedTuto.E_NO_BASE_TUTO_AND_MACHINE_GUN_AND_GOOD_BY;
    }

    /// <summary>
    /// Tutorials are off only when the build config exists, has the key, and its value lowercases
    /// to "true", so "TRUE" also counts; a missing config or key leaves them on.
    /// </summary>
    bool TutoDeactivated()
    {
        return BuildConfigVariables.Instance != null && BuildConfigVariables.Instance.ContainsVariable("com.valbezo.game.debug.DeactivateTuto") && BuildConfigVariables.Instance.GetVariable("com.valbezo.game.debug.DeactivateTuto").ToLower().CompareTo("true") == 0;
    }

    void OnDestroy()
    {
        _accessor.DismissAccessor();
        _accessor = null;
    }

    public static TutoInstantiator Instance
    {
        get
        {
            // Null before Awake has run or after OnDestroy; otherwise the instance stored on the
            // in-game scene.
            return (_accessor == null) ? null : _accessor.InGameSceneInstance.TutoInstantiatorInstance;
        }
    }

    void Awake()
    {
        // Registration comes first, so Instance is already set while the prefabs below are
        // instantiated.
        _accessor = InGameScene.GetInGameSceneAccessor();
        _accessor.InGameSceneInstance.TutoInstantiatorInstance = this;

        bool forceTuto = false;
        bool TUTO_FIRST_TOUR_FINISHED = false;
        bool TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED = false;
        bool TUTO_MACHINE_GUN_FINISHED = false;
        bool TUTO_COVER_FINISHED = false;
        string mapName = LoadingSceneManager.CurrentLevelName;

        if (TutoDeactivated())
        {
          Debug.Log("[TutoInstantiator] Tuto Deactivated!");
        }
        else if (forceTuto)
        {
          // In a forced run, the map tutorial takes precedence: E_FORCED_TUTO_MACHINE_GUN spawns
          // the map's tutorial here. LaunchWaveOrNextTuto can then add the machine gun tutorial
          // when called with fromBaseTuto true.
          if (BaseTuto(_forcedNextTuto))
          {
            if (mapName == "Map_01" && _tutoFirstMissionPrefab != null)
            {
              Instantiate(_tutoFirstMissionPrefab);
            }
            else if (mapName == "Map_02a" && _tutoSecondMissionPrefab != null)
            {
              Instantiate(_tutoSecondMissionPrefab);
            }
            else if(mapName == "Map_02b" && _tutoThirdMissionPrefab != null)
            {
              Instantiate(_tutoThirdMissionPrefab);
            }
            else if(mapName == "Map_03a" && _tutoVisibilityAndDestructiblePrefab != null)
            {
              Instantiate(_tutoVisibilityAndDestructiblePrefab);
            }
            else if (mapName == "Map_04b" && _tutoDedeLaBraisePrefab != null)
            {
                Instantiate(_tutoDedeLaBraisePrefab);
            }
            else if(mapName == "Map_05a" && _tutoCoverPrefab != null)
            {
              Instantiate(_tutoCoverPrefab);
            }
          }
          else if (MachineGunTuto(_forcedNextTuto) && _tutoMachineGunPrefab != null)
          {
            Instantiate(_tutoMachineGunPrefab);
          }
          else if (_forcedNextTuto == EForcedTuto.E_FORCED_TUTO_GOOD_BY)
          {
            Debug.LogError("[TutoInstantiator] The tuto Goodby is not launched directly in a normal case...");
            Instantiate(_tutoGoodByPrefab);
          }
        }
        else if (MissionVariables.Instance != null && MissionVariables.Instance.nextMission == WaveManager.EMission.E_MISSION_TUTO)
        {
          // A tutorial mission has prefabs only on Map_01 and Map_02a. Any other map logs an error
          // and spawns nothing, without falling through to the later checks.
          if (mapName == "Map_01" && _tutoFirstMissionPrefab != null)
          {
            Instantiate(_tutoFirstMissionPrefab);
          }
          else if (mapName == "Map_02a" && _tutoSecondMissionPrefab != null)
          {
            Instantiate(_tutoSecondMissionPrefab);
          }
          else
          {
            Debug.LogError("[TutoInstantiator] Attempting to launch a Tuto mission on " + mapName + "!");
          }
        }
        else if ((!UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTuto3", out TUTO_FIRST_TOUR_FINISHED) || !TUTO_FIRST_TOUR_FINISHED)
            && mapName == "Map_02b" && _tutoThirdMissionPrefab != null)
        {
          // Each stored-flag test treats a missing key as false: "!Get || !flag" holds when the
          // key is absent or stored false. So the tutorial shows on its map until its flag is
          // saved as true.
          Instantiate(_tutoThirdMissionPrefab);
        }
        else if ((!UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoVisibilityAndDestructible", out TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED) || !TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED)
            && mapName == "Map_03a" && _tutoVisibilityAndDestructiblePrefab != null)
        {
          Instantiate(_tutoVisibilityAndDestructiblePrefab);
        }
        else if (!(UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "Map_04b" + WaveManager.EMission.E_MISSION_EASY, out TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED) && TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED)
            && mapName == "Map_04b" && _tutoDedeLaBraisePrefab != null)
        {
            // This tutorial is gated on the value stored under "Map_04b" plus the easy mission
            // name rather than a hasFinish key. It plays on Map_04b until that value is true.
            Instantiate(_tutoDedeLaBraisePrefab);
        }
        else if ((!UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoCover", out TUTO_COVER_FINISHED) || !TUTO_COVER_FINISHED)
            && mapName == "Map_05a" && _tutoCoverPrefab != null)
        {
          Instantiate(_tutoCoverPrefab);
        }
        else if (!UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoMachineGun", out TUTO_MACHINE_GUN_FINISHED) || !TUTO_MACHINE_GUN_FINISHED)
        {
          // Reached only when no map-specific branch above matched. The machine gun tutorial
          // spawns only while its flag is unset and the equipped double long press weapon is the
          // machine gun.
          if (MissionVariables.Instance != null && MissionVariables.Instance.Init && MissionVariables.EquippedDoubleLongPressWeapon == AbstractWeapon.EWeapon.E_MACHINEGUN && _tutoMachineGunPrefab != null)
          {
            Instantiate(_tutoMachineGunPrefab);
          }
        }
    }

    public void LaunchWaveOrNextTuto(bool fromBaseTuto)
    {
      bool forceTuto = false;
      bool TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED = false;
      bool TUTO_MACHINE_GUN_FINISHED = false;
      bool TUTO_COVER_FINISHED = false;
      bool TUTO_GOOD_BY_FINISHED = false;

      // fromBaseTuto matters only on this forced path. With E_FORCED_TUTO_MACHINE_GUN_AND_GOOD_BY,
      // a call with true spawns the machine gun tutorial, and a call with false spawns Good By.
      if (forceTuto)
      {
        if (MachineGunTuto(_forcedNextTuto) && fromBaseTuto && _tutoMachineGunPrefab != null)
        {
          Instantiate(_tutoMachineGunPrefab);
        }
        else if (GoodByTuto(_forcedNextTuto))
        {
          Instantiate(_tutoGoodByPrefab);
        }
        else
        {
          WaveManager.Instance.LaunchWave();
        }
      }
      else
      {
          // With tutorials switched off, the wave starts at once and every stored-flag check is
          // skipped.
          if (TutoDeactivated())
          {
              Debug.Log("[TutoInstantiator] Tuto Deactivated!");
              WaveManager.Instance.LaunchWave();
              return;
          }

          // The out argument is written before && reads it, and a missing key makes the whole
          // result false whatever was written: key absent gives false, key stored true gives true.
          TUTO_MACHINE_GUN_FINISHED = UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoMachineGun", out TUTO_MACHINE_GUN_FINISHED) && TUTO_MACHINE_GUN_FINISHED;
          // When the machine gun tutorial is spawned, no wave is launched by this call.
          if (!TUTO_MACHINE_GUN_FINISHED && MissionVariables.Instance != null && MissionVariables.Instance.Init && MissionVariables.EquippedDoubleLongPressWeapon == AbstractWeapon.EWeapon.E_MACHINEGUN && _tutoMachineGunPrefab != null)
          {
              Instantiate(_tutoMachineGunPrefab);
          }
          else
          {
              TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED = UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoVisibilityAndDestructible", out TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED) && TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED;
              TUTO_COVER_FINISHED = UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoCover", out TUTO_COVER_FINISHED) && TUTO_COVER_FINISHED;
              TUTO_GOOD_BY_FINISHED = UserSettings.Instance.GetStoredValue(EEnvDict.ENV_GLOBAL, "hasFinishTutoGoodBy", out TUTO_GOOD_BY_FINISHED) && TUTO_GOOD_BY_FINISHED;
              // Good By plays only when the cover, visibility and machine gun flags are all true
              // and its own is not; if cover is unfinished, for example, the wave launches
              // instead.
              if (TUTO_COVER_FINISHED && TUTO_VISIBILITY_AND_DESTRUCTIBLE_FINISHED
                  && TUTO_MACHINE_GUN_FINISHED
                  && !TUTO_GOOD_BY_FINISHED && _tutoGoodByPrefab != null)
              {
                  Instantiate(_tutoGoodByPrefab);
              }
              else
              {
                  WaveManager.Instance.LaunchWave();
              }
          }
      }
    }
}
