/*
 * Magazine that regains one shell per reload period and enforces a minimum gap between shots.
 * Start must run first to size and init both timers and hook Tick to the looping reload timer;
 * Update then drives both timers on each unpaused frame and reports reload progress. UseABullet
 * spends a shell and restarts both timers, Tick adds a shell per loop until full, and an ammo
 * crate reward refills at once. Destroy removes the static subscriptions Start made.
 */
using System;
using UnityEngine;

[Serializable]
public class SimpleMagazineController : AbstractMagazine
{
    [SerializeField]
    float reloadTime = 2f;

    [SerializeField]
    float cooldownBetweenTwoShells = 0.2f;

    GameplayTimer shellCooldown = new GameplayTimer();
    GameplayLoopTimer magazineReloadCooldown = new GameplayLoopTimer();



    #region getter/setters
    /// <summary>
    /// The setter does not touch the running timer; ResetForUpgrade applies the new value.
    /// </summary>
    public float ReloadTime
    {
        get { return reloadTime; }
        set { reloadTime = value; }
    }
    public float CooldownBetweenTwoShells
    {
        get { return cooldownBetweenTwoShells; }
        set
        {
            shellCooldown.TimerDuration = value;
            cooldownBetweenTwoShells = value;
        }
    }
    #endregion
    public void ResetForUpgrade()
    {
        // The ratio is read before the duration changes, then timerTime is rescaled: ratio 0.5
        // with reloadTime 4 gives timerTime 2 of 4.
        float timeRatio = magazineReloadCooldown.timerRatio;
        magazineReloadCooldown.timerTime = timeRatio * reloadTime;
        magazineReloadCooldown.TimerDuration = reloadTime;
    }
    public void ResetShellForUpgrade()
    {
        float timeRatio = shellCooldown.timerRatio;
        shellCooldown.timerTime = timeRatio * cooldownBetweenTwoShells;
        shellCooldown.TimerDuration = cooldownBetweenTwoShells;
    }


    public void Start()
    {
        magazineReloadCooldown.TimerDuration = reloadTime;
        magazineReloadCooldown.Init();
        // Durations are set before Init, and Tick is subscribed once here, so each loop of the
        // reload timer adds one shell.
        magazineReloadCooldown.timerEndedEvent += Tick;

        shellCooldown.TimerDuration = cooldownBetweenTwoShells;
        shellCooldown.Init();

        magazineProperties.Reload();
        Crate.RewardHasBeenEarnedEvent += RewardHasBeenEarned;
        InGameScene.StartExitInGameSceneEvent += new InGameScene.func(Destroy);
    }

    public void Destroy()
    {
        Crate.RewardHasBeenEarnedEvent -= RewardHasBeenEarned;
        InGameScene.StartExitInGameSceneEvent -= new InGameScene.func(Destroy);
    }

    public void Tick()
    {
        magazineProperties.currentNbShells++;

        // Stops looping at max; the next UseABullet restarts it.
        if (magazineProperties.currentNbShells == magazineProperties.maxShells)
        {
            magazineReloadCooldown.Stop();
        }

    }

    void RewardHasBeenEarned(Crate sender, CratePattern.ERewardType eRewardType, int amount)
    {
        // The amount is ignored; any ammo reward refills fully and halts regeneration.
        if (eRewardType == CratePattern.ERewardType.REWARD_TYPE_AMMO)
        {
            magazineReloadCooldown.Stop();
            magazineProperties.Reload();
        }
    }

    public void Update()
    {
        if (InGameScene.Paused == true)
        {
            return;
        }

        shellCooldown.Update();
        magazineReloadCooldown.Update();
       

        // Raised on every unpaused frame, with 0 while no reload runs.
        if (magazineReloadCooldown.inTimer)
        {
            CooldownProgressEvent(magazineReloadCooldown.timerRatio);
        }
        else
        {
              CooldownProgressEvent(0);
        }
    }

    /// <summary>
    /// Advances only the shot gap; the reload loop and progress event stay frozen.
    /// </summary>
    public void UpdateShellCooldownOnly()
    {
        if (InGameScene.Paused == true)
        {
            return;
        }

        shellCooldown.Update();
    }

    void StartShellCooldown()
    {
        shellCooldown.StartTimer();
    }

    void StartMagazineCooldown()
    {
        magazineReloadCooldown.StartTimer();
    }

    public bool UseABullet()
    {
        if (!CanShoot())
        {
            return false;
        }

        if (magazineProperties.Empty)
        {
            return false;
        }

        magazineProperties.currentNbShells--;

        BulletHasBeenUsedEvent();
        magazineReloadCooldown.StartTimer();
        StartShellCooldown();


        return true;
    }

    public void Reload()
    {
        if (!CanShoot())
        {
            return;
        }

        StartMagazineCooldown();
    }

    public bool CanShoot()
    {
        // False during the gap after a shot or when no shells remain.
        return !shellCooldown.inTimer && !magazineProperties.Empty;
    }

    public bool IsInMagazineCooldown()
    {
        return magazineReloadCooldown.inTimer;
    }

    public bool IsInShellCooldown()
    {
        return shellCooldown.inTimer;
    }
}
