/*
 * Magazine that refills all missing shells at once after a wait proportional to how many are
 * missing. Shots are refused only while that reload runs, and with autoReload firing the last
 * shell starts it. Update reports progress on each unpaused frame, endMagazineCooldown refills
 * when the timer ends, and an ammo crate reward ends a running reload early. Start must run before
 * Update.
 */
using System;
using UnityEngine;

[Serializable]
public class TimeMagazineController : AbstractMagazine
{
    [SerializeField]
    float reloadTime = 2f;

    [SerializeField]
    bool autoReload = true;

    /// <summary>
    /// Length in seconds of the current reload, set by StartMagazineCooldown and read by Update.
    /// </summary>
    float _localTimer = 0;

    GameplayTimer magazineReloadCooldown = new GameplayTimer();

    #region getter/setters
    public float ReloadTime
    {
        get { return reloadTime; }
        set { reloadTime = value; }
    }
    #endregion

    public void Start()
    {
        magazineReloadCooldown.Init();
        magazineProperties.Reload();
        Crate.RewardHasBeenEarnedEvent += RewardHasBeenEarned;
        InGameScene.StartExitInGameSceneEvent += new InGameScene.func(Destroy);
    }

    public void Destroy()
    {
        Crate.RewardHasBeenEarnedEvent -= RewardHasBeenEarned;
        InGameScene.StartExitInGameSceneEvent -= new InGameScene.func(Destroy);
    }

    public void Update()
    {
        if (InGameScene.Paused == true)
        {
            return;
        }

        magazineReloadCooldown.Update();

        if (magazineReloadCooldown.inTimer)
        {
            float reloadEndedRatio = _localTimer / reloadTime;
            float reloadRunningRatio = 1f - reloadEndedRatio;
            // Progress starts at the share already loaded: _localTimer 1.2 with reloadTime 2 gives
            // 0.6 to load, so the value is 0.4 at timerRatio 0 and 1 at timerRatio 1.
            float currentLocalTimeRatio = reloadRunningRatio + reloadEndedRatio * magazineReloadCooldown.timerRatio;
            CooldownProgressEvent(currentLocalTimeRatio);
        }
    }

    void RewardHasBeenEarned(Crate sender, CratePattern.ERewardType eRewardType, int amount)
    {
        if (eRewardType == CratePattern.ERewardType.REWARD_TYPE_AMMO)
        {
            if (magazineReloadCooldown.inTimer)
            {
                // Calling endMagazineCooldown directly reports full progress before the refill.
                magazineReloadCooldown.Stop();
                endMagazineCooldown();
            }

            magazineProperties.Reload();
        }
    }

    protected void StartMagazineCooldown()
    {
        float numberBulletToLoad = magazineProperties.maxShells - magazineProperties.currentNbShells;
        // Max 5, 2 shells, reloadTime 2: 3 missing give 3 × 2 / 5 = 1.2 seconds.
        _localTimer = numberBulletToLoad * reloadTime / magazineProperties.maxShells;
        magazineReloadCooldown.TimerDuration = _localTimer;
        magazineReloadCooldown.Init();
        magazineReloadCooldown.StartTimer();
        magazineReloadCooldown.timerEndedEvent += endMagazineCooldown;
    }

    void endMagazineCooldown()
    {
        CooldownProgressEvent(1);
        magazineProperties.Reload();
    }

    public bool UseABullet()
    {
        if (!CanShoot())
        {
            return false;
        }

        // Needed here because CanShoot does not check for an empty magazine.
        if (magazineProperties.Empty)
        {
            return false;
        }

        magazineProperties.currentNbShells--;

        BulletHasBeenUsedEvent();

        if (magazineProperties.Empty && autoReload)
        {
            Reload();
        }

        return true;
    }

    public void Reload()
    {
        // CanShoot is false while reloading, so a running reload is not restarted.
        if (!CanShoot())
        {
            return;
        }

        StartMagazineCooldown();
    }

    public bool CanShoot()
    {
        return !magazineReloadCooldown.inTimer;
    }

    public bool Reloading()
    {
        return magazineReloadCooldown.inTimer;
    }
}
