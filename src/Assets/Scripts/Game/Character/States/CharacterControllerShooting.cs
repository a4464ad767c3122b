/*
 * Runs a character standing at a shoot zone. An unpaused timer fires each time it reaches the
 * shoot cooldown, damaging the bunker at once and queuing a cosmetic muzzle effect and projectile
 * after an animation offset. On a no-stop spot, the first cooldown after a shot makes the
 * character leave the zone and switch to walking between paths instead of firing again. The
 * current shoot clip is replayed whenever it ends, and `shootProperties` is told each time a cycle
 * completes.
 */
using Assets.Scripts.Tutorial;
using UnityEngine;

public class CharacterControllerShooting : AbstractCharacterController
{
    private float _fTimeAccu = 0;
    private float _fProjectileTimeAccu = 0;
    private bool _willLaunchProjectile = false;
    private bool _hasShotOnce;
    public float TimeSinceLastShot
    { 
        get { return _fTimeAccu; }
    }

    /// <summary>
    /// Prepares shooting without walking there: sets the cover flag and destination zone, and turns
    /// the character toward the bunker's position.
    /// </summary>
    public void InitForTuto(ShootZone sz)
    {
        character.Covered = sz.IsCover;
        character.shootProperties.shootZoneDestination = sz;
        character.transform.rotation = Quaternion.LookRotation(Bunker.Instance.transform.position - character.transform.position, Vector3.up);
    }

    /// <summary>
    /// When the current clip has stopped, it rewinds and replays it, and first reports the finished
    /// cycle so `shootProperties` can choose `CurrentAnimationName` for the next round.
    /// </summary>
    void ProcessStandingAndShootingAnimation()
    {
        AnimationState str = character.Child.animation[character.shootProperties.CurrentAnimationName];
        if (str != null && character.Child.animation.IsPlaying(character.shootProperties.CurrentAnimationName) == false)
        {
            character.shootProperties.HasFinishStandCycle();
            str.time = 0.0f;
            character.Child.animation.Play(character.shootProperties.CurrentAnimationName);
        }
    }

    /// <summary>
    /// Entering this controller sets the shooting state, so `SpecificHit` uses shoot animations and
    /// cover feedback. The timers reset, so the first shot comes one full cooldown later.
    /// </summary>
    void OnEnable()
    {
        character.CharacterState = Character.ECharacterState.E_CHARACTER_STATE_SHOOTING;
        character.Child.animation.CrossFade(character.shootProperties.StandAnimationName, 0.2f);
        _hasShotOnce = false;
        _willLaunchProjectile = false;
        _fTimeAccu = 0;
    }

    void Update()
    {
        if (InGameScene.Paused)
        {
            return;
        }

        _fTimeAccu += Time.deltaTime;
        _fProjectileTimeAccu += Time.deltaTime;

        if (_fTimeAccu >= character.shootProperties.ShootCooldown)
        {
            // Shoot
            OpenFireOrLeaveNoStopShootZone();
        }

        // Damage was already applied when firing; this only delays the visual projectile until the
        // fire animation reaches its offset.
        if (_willLaunchProjectile && _fProjectileTimeAccu >= character.shootProperties.TimeOffsetSinceAnimationStart)
        {
            LaunchProjectile();
        }


        ProcessStandingAndShootingAnimation();
    }

    /// <summary>
    /// Only the first cooldown after at least one shot can make the character leave, and only when
    /// `noStopShootSpot` is zero or more. It then frees the zone and starts the between-paths walk
    /// from the walking controller's spline position and tangent. That walk is given the distance
    /// between the spline point and the character's current position.
    /// </summary>
    void OpenFireOrLeaveNoStopShootZone()
    {

        if (_hasShotOnce && character.shootProperties.noStopShootSpot >= 0)
        {
            character.shootProperties.noStopShootZone.CharacterLeaveTheShootZone(this.gameObject);
            CharacterControllerWalking walk = character.controller.GetController<CharacterControllerWalking>();
            Vector3 position = walk.IterSpline.GetPosition();
            CharacterControllerWalkingBetweenTwoPaths currentControllerAsWalkingBetween = character.controller.GetController<CharacterControllerWalkingBetweenTwoPaths>();
            currentControllerAsWalkingBetween.Init(walk.GetPosition(), walk.IterSpline.GetTangent(), (position - transform.position).magnitude);
            character.controller.SetNextController<CharacterControllerWalkingBetweenTwoPaths>();
        }
        else
        {
            // Subtracting, instead of resetting to zero, keeps leftover time and the cadence. With
            // a cooldown of 2 and 2.1 accumulated, the next shot is due 1.9 seconds later. At most
            // one shot fires per frame.
            _fTimeAccu -= character.shootProperties.ShootCooldown;
            character.shootProperties.CurrentAnimationName = character.shootProperties.FireAnimationName;
            _fProjectileTimeAccu = 0;
            _willLaunchProjectile = true;
            Bunker.Instance.Hit(character.shootProperties.DamageProperties);
            _hasShotOnce = true;
        }
    }

    /// <summary>
    /// Clears the pending flag first so each shot launches at most once. If neither prefab yields
    /// an instance, nothing is shown.
    /// </summary>
    void LaunchProjectile()
    {
        _willLaunchProjectile = false;

        GameObject fx = FXManager.Instance.GetInstanceByPrefab(character.shootProperties.FireFxPrefab);
        GameObject projectile = FXManager.Instance.GetInstanceByPrefab(character.shootProperties.ProjectilePrefab);

        if (fx != null || projectile != null)
        {
            // First compute the position from and towards which the ammo will be display/travel
            Vector3 pos = transform.position;
            // x follows world left, y world up and z the character's facing. An offset of (0, 1.5,
            // 0.5) gives 1.5 up and 0.5 ahead of the character's pivot.
            pos += (character.shootProperties.FireFxOffset.x * Vector3.left);
            pos += (character.shootProperties.FireFxOffset.y * Vector3.up);
            pos += (character.shootProperties.FireFxOffset.z * transform.forward.normalized);
            // One random bunker point serves as the destination for both the muzzle effect and the
            // projectile, so they aim at the same spot.
            Vector3 dest = Bunker.Instance.GetRandomHitPosition(pos);

            if (fx != null)
            {
                fx.transform.position = pos;
                fx.transform.forward = dest - pos;
                SimpleFx sfx = fx.GetComponent<SimpleFx>();
                sfx.StartFx(_fx =>
                {
                    _fx.GetComponent<AutoDisposablePooledObject>().AutoDispose();
                });
            }

            if (projectile != null)
            {
                PowerProjectileDirectionnal pp = projectile.GetComponent<PowerProjectileDirectionnal>();

                pp.Speed = character.shootProperties.ProjectileSpeed;
                Vector3 projectileOffset = transform.position;
                projectileOffset += (character.shootProperties.ProjectileOffset.x * Vector3.left);
                projectileOffset += (character.shootProperties.ProjectileOffset.y * Vector3.up);
                projectileOffset += (character.shootProperties.ProjectileOffset.z * transform.forward.normalized);

                pp.SetSource(projectileOffset);
                pp.SetTarget(dest);
                // The first callback returns the projectile to the pool when it finishes, and the
                // second spawns the bunker impact effect where it hits.
                pp.StartFx(delegate(GameObject go) { go.GetComponent<AutoDisposablePooledObject>().AutoDispose(); }, delegate(GameObject go) { ProjectileHasHit(go); });
            }
        }
    }

    void ProjectileHasHit(GameObject go)
    {
        GameObject fx = FXManager.Instance.GetInstanceByPrefab(character.shootProperties.HitBunkerFxPrefab);
        if (fx != null)
        {
            fx.transform.position = go.transform.position;
            fx.GetComponent<SimpleFx>().StartFx(delegate(GameObject _fx) { _fx.GetComponent<AutoDisposablePooledObject>().AutoDispose(); });
        }
    }

    /// <summary>
    /// Pausing freezes whichever shoot clip is current (stand, fire or hit), and resuming restores
    /// normal speed.
    /// </summary>
    public override void SpecificOnPause()
    {
        if (character != null && character.Child != null)
        {
            character.Child.animation[character.shootProperties.CurrentAnimationName].speed = 0;
        }
    }

    public override void SpecificOnResume()
    {
        if (character != null && character.Child != null)
        {
            character.Child.animation[character.shootProperties.CurrentAnimationName].speed = 1;
        }
    }
}
