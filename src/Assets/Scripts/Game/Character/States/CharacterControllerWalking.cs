using Assets.Scripts.Tutorial;
using UnityEngine;

/// <summary>
/// Walks the character along the ValbezoPath splines, from path to path, towards its destination zone
/// (shootProperties.shootZoneDestination, reserved by the spawn point), at the character's speed and m_WidthOffset
/// to the side of the middle of the path. At the end of the last path it takes a spot in the zone, walks to it,
/// faces the bunker and hands on to CharacterControllerShooting (CharacterControllerEndClimbing in a ClimberZone).
/// On the way it fires once from a free NoStopShootZone placed before the next path, and a teleport path is
/// crossed by CharacterControllerEnterTeleport and CharacterControllerLeaveTeleport.
/// </summary>
public class CharacterControllerWalking : AbstractCharacterController
{
    private enum EWalkPhase
    {
        E_WALK_PHASE_JOINING_PATH,  // walking straight to the point of the path where the walk goes on
        E_WALK_PHASE_ON_PATH,       // following the spline of the path
        E_WALK_PHASE_TO_SPOT,       // walking straight to the spot taken in a destination or no-stop shoot zone
        E_WALK_PHASE_ARRIVED        // handed on to the controller of the destination: nothing left to walk
    }

    // Closer than this to a point, the character is on it.
    private const float ArrivalDistance = 0.05f;

    // Set by the spawn point: the sideways offset from the middle of the path, to the right of the walking
    // direction when positive, so that the characters of a rank walk side by side.
    [HideInInspector]
    public float m_WidthOffset;

    private ValbezoPath _path;
    private BaseSpline.SplineIterator _iterSpline;
    private float _distanceOnPath;
    private bool _teleported;

    private EWalkPhase _phase = EWalkPhase.E_WALK_PHASE_ARRIVED;
    private Vector3 _spotPosition;
    private bool _spotInNoStopShootZone;

    private float _pausedAnimationSpeed = 1f;

    /// <summary>
    /// The path walked. Setting it starts the walk at the beginning of that path.
    /// </summary>
    public ValbezoPath Spline
    {
        get { return _path; }
        set { FollowPath(value); }
    }

    /// <summary>
    /// The iterator at the character's place on its path (positions relative to the path's GameObject).
    /// </summary>
    public BaseSpline.SplineIterator IterSpline
    {
        get { return _iterSpline; }
    }

    /// <summary>
    /// The world position of the character's place on its path, m_WidthOffset to the side.
    /// </summary>
    public Vector3 GetPosition()
    {
        if (_path == null || _iterSpline == null)
        {
            return transform.position;
        }

        Vector3 position = _path.transform.position + _iterSpline.GetPosition();
        // Turning the tangent 90° about up points it to the right of the walk. It is flattened,
        // and skipped when the tangent is near vertical so nothing near-zero is normalized.
        Vector3 side = Quaternion.Euler(0f, 90f, 0f) * _iterSpline.GetTangent();
        side.y = 0f;
        if (side.sqrMagnitude > 1e-6f)
        {
            position += side.normalized * m_WidthOffset;
        }
        return position;
    }

    /// <summary>
    /// Puts the character at the end of its path at once (the far side of a teleport).
    /// </summary>
    public void GoDirectlyToEndSpline()
    {
        if (_path == null || _iterSpline == null)
        {
            Debug.LogWarning("[CharacterControllerWalking] " + name + " has no path to go to the end of.");
            return;
        }

        _distanceOnPath = _path.Spline.Length;
        _iterSpline.SetOffset(_distanceOnPath);
        // Marked teleported so WalkOnPath never hands on to the teleport again. Its next call
        // clamps at the length and reaches the end of the path.
        _teleported = true;
        _phase = EWalkPhase.E_WALK_PHASE_ON_PATH;
        transform.position = GetPosition();
    }

    void OnEnable()
    {
        if (character.speedProperties == null)
        {
            // What Unity's serializer gives a character whose prefab says nothing of its speed.
            character.speedProperties = new SpeedProperties();
        }

        character.CharacterState = Character.ECharacterState.E_CHARACTER_STATE_WALKING;
        character.Child.animation.CrossFade(character.walkProperties.CurrentAnimationName, 0.2f);

        // A character enabled again away from its place on the path walks back to it instead of
        // jumping there.
        if (_phase == EWalkPhase.E_WALK_PHASE_ON_PATH && !IsAt(GetPosition()))
        {
            _phase = EWalkPhase.E_WALK_PHASE_JOINING_PATH;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (_path != null)
        {
            _path.ThisPathHasBeenDestroyed -= OnPathDestroyed;
        }
    }

    void Update()
    {
        if (InGameScene.Paused)
        {
            return;
        }

        Vector3 oldPosition = transform.position;
        // Speed is in units per second.
        float step = character.speedProperties.Speed * Time.deltaTime;

        switch (_phase)
        {
            case EWalkPhase.E_WALK_PHASE_JOINING_PATH:
                if (MoveStraightTo(GetPosition(), step))
                {
                    _phase = EWalkPhase.E_WALK_PHASE_ON_PATH;
                }
                break;
            case EWalkPhase.E_WALK_PHASE_ON_PATH:
                WalkOnPath(step);
                break;
            case EWalkPhase.E_WALK_PHASE_TO_SPOT:
                if (MoveStraightTo(_spotPosition, step))
                {
                    TakeTheSpot();
                }
                break;
            default:
                return;
        }

        // Not once another controller has taken over during this frame, nor when no time has passed.
        if (enabled && Time.deltaTime > 0f)
        {
            ProcessWalkAnimation(oldPosition);
        }
    }

    private void FollowPath(ValbezoPath path)
    {
        if (_path != null)
        {
            _path.ThisPathHasBeenDestroyed -= OnPathDestroyed;
        }

        _path = path;
        _iterSpline = null;
        _distanceOnPath = 0f;
        _teleported = false;

        if (_path == null)
        {
            Debug.LogError("[CharacterControllerWalking] " + name + " has been given no path to walk.");
            _phase = EWalkPhase.E_WALK_PHASE_ARRIVED;
            return;
        }

        _path.CheckIterSpline();
        _iterSpline = _path.Spline.GetIterator();
        _iterSpline.Reset();
        // Subscribing lets a destroyed path kill the character while it walks on it.
        _path.ThisPathHasBeenDestroyed += OnPathDestroyed;
        _phase = EWalkPhase.E_WALK_PHASE_ON_PATH;
    }

    private void WalkOnPath(float step)
    {
        // This happens once, only at the very start of a teleport path, and only when the
        // character has the entering controller. Otherwise the teleport path is walked like any
        // other.
        if (!_teleported && _distanceOnPath <= 0f
            && _path.PathType == ValbezoPath.ValbezoPathType.E_TeleportPath
            && character.controller.HasController<CharacterControllerEnterTeleport>())
        {
            // The teleport controllers play their animations and bring the character to the end of the path.
            _teleported = true;
            character.controller.SetNextController<CharacterControllerEnterTeleport>();
            return;
        }

        float length = _path.Spline.Length;
        // Clamped so the character never goes past the end.
        _distanceOnPath = Mathf.Min(_distanceOnPath + step, length);
        _iterSpline.SetOffset(_distanceOnPath);

        Vector3 position = GetPosition();
        Face(position - transform.position);
        transform.position = position;

        if (_distanceOnPath >= length)
        {
            ReachTheEndOfThePath();
        }
    }

    private void ReachTheEndOfThePath()
    {
        DestinationZone destination = character.shootProperties.shootZoneDestination;
        if (destination == null)
        {
            // Sent with no destination: it follows the first next path, and fires from the end of the last one.
            ValbezoPath[] nextPaths = _path.NextPaths;
            if (nextPaths != null && nextPaths.Length > 0 && nextPaths[0] != null)
            {
                GoOnWith(nextPaths[0]);
            }
            else
            {
                HandOn(typeof(CharacterControllerShooting));
            }
            return;
        }

        // next is null when the destination cannot be reached, and equals _path when the
        // destination is at the end of this path.
        ValbezoPath next = _path.IsNodeAccessible(destination.m_DijsktraId) ? _path.ComputeNextDestination(destination.m_DijsktraId) : null;
        if (next == null)
        {
            // The way has been cut (a destroyed path): the spot is given up and the character fires from here.
            Debug.LogWarning("[CharacterControllerWalking] " + name + " can no longer reach " + destination.name + " from " + _path.name + ": it fires from here.");
            destination.CancelSpotReservation(character);
            character.shootProperties.shootZoneDestination = null;
            HandOn(typeof(CharacterControllerShooting));
        }
        else if (next == _path)
        {
            // The destination zone is at the end of this path.
            _path.ThisPathHasBeenDestroyed -= OnPathDestroyed;
            _spotPosition = destination.CharacterEntersTheDestinationZone(gameObject);
            _spotInNoStopShootZone = false;
            _phase = EWalkPhase.E_WALK_PHASE_TO_SPOT;
        }
        else
        {
            GoOnWith(next);
        }
    }

    private void GoOnWith(ValbezoPath next)
    {
        NoStopShootZone noStopShootZone = FindFreeNoStopShootZoneBefore(next);
        FollowPath(next);

        // The spot is set after FollowPath, which sets the phase to ON_PATH and would otherwise
        // overwrite TO_SPOT.
        if (noStopShootZone != null)
        {
            // After one shot from the spot, the shooting controller walks the character to the start of the next
            // path (CharacterControllerWalkingBetweenTwoPaths), and the walk goes on from there.
            _spotPosition = noStopShootZone.CharacterEntersTheShootZone(gameObject);
            _spotInNoStopShootZone = true;
            _phase = EWalkPhase.E_WALK_PHASE_TO_SPOT;
        }
        else if (!IsAt(GetPosition()))
        {
            _phase = EWalkPhase.E_WALK_PHASE_JOINING_PATH;
        }
    }

    // The no-stop shoot zone that leads to this path and has a free spot, if the character can shoot and leave it.
    private NoStopShootZone FindFreeNoStopShootZoneBefore(ValbezoPath next)
    {
        if (!character.controller.HasController<CharacterControllerShooting>()
            || !character.controller.HasController<CharacterControllerWalkingBetweenTwoPaths>())
        {
            return null;
        }

        // The first free zone found is used.
        foreach (NoStopShootZone zone in FindObjectsOfType(typeof(NoStopShootZone)))
        {
            if (zone.nextPath == next && zone.AvailablePositionCount > 0)
            {
                return zone;
            }
        }
        return null;
    }

    private void TakeTheSpot()
    {
        if (Bunker.Instance != null)
        {
            Face(Bunker.Instance.transform.position - transform.position);
        }

        if (_spotInNoStopShootZone)
        {
            // The walk goes on along the path already followed, once the shot is fired.
            _phase = EWalkPhase.E_WALK_PHASE_ON_PATH;
            character.controller.SetNextController<CharacterControllerShooting>();
        }
        else if (character.shootProperties.shootZoneDestination is ClimberZone)
        {
            HandOn(typeof(CharacterControllerEndClimbing));
        }
        else
        {
            HandOn(typeof(CharacterControllerShooting));
        }
    }

    private void HandOn(System.Type nextController)
    {
        // ARRIVED makes Update do nothing.
        _phase = EWalkPhase.E_WALK_PHASE_ARRIVED;
        if (_path != null)
        {
            _path.ThisPathHasBeenDestroyed -= OnPathDestroyed;
        }
        character.controller.SetNextController(nextController);
    }

    // The path under the character's feet is destroyed (a bridge blown up): the character falls with it.
    private void OnPathDestroyed(ValbezoPath destroyedPath)
    {
        // The character falls only while following the spline, not while joining the path, walking
        // to a spot or under another controller.
        if (destroyedPath != _path || !enabled || _phase != EWalkPhase.E_WALK_PHASE_ON_PATH || !character.IsAlive)
        {
            return;
        }

        Debug.Log("[CharacterControllerWalking] " + name + " falls with the destroyed path " + destroyedPath.name + ".");
        character.Kill(DamageProperties.buildingDamages);
    }

    // Moves the character at most step towards the target; true once it is there.
    private bool MoveStraightTo(Vector3 target, float step)
    {
        Vector3 toTarget = target - transform.position;
        float distance = toTarget.magnitude;
        // Within ArrivalDistance it snaps to the target rather than creeping the last few
        // centimetres.
        if (distance <= step || distance <= ArrivalDistance)
        {
            transform.position = target;
            return true;
        }

        Face(toTarget);
        // Moves exactly step along the way to the target.
        transform.position += toTarget * (step / distance);
        return false;
    }

    private bool IsAt(Vector3 position)
    {
        return (position - transform.position).sqrMagnitude <= ArrivalDistance * ArrivalDistance;
    }

    private void Face(Vector3 direction)
    {
        Face(transform, direction);
    }

    // Turns a character towards a horizontal direction.
    internal static void Face(Transform character, Vector3 direction)
    {
        direction.y = 0f;
        // A zero or vertical direction keeps the current rotation, as LookRotation needs a
        // horizontal direction.
        if (direction.sqrMagnitude > 1e-6f)
        {
            character.rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
    }

    public override void SpecificOnPause()
    {
        if (enabled)
        {
            _pausedAnimationSpeed = PauseWalkAnimation(character, _pausedAnimationSpeed);
        }
    }

    public override void SpecificOnResume()
    {
        if (enabled)
        {
            ResumeWalkAnimation(character, _pausedAnimationSpeed);
        }
    }

    // Stops the walk animation of a character; answers its speed before the pause.
    internal static float PauseWalkAnimation(Character walker, float pausedSpeed)
    {
        AnimationState walkAnimation = WalkAnimation(walker);
        if (walkAnimation == null)
        {
            // With no walk animation, the earlier saved speed is kept so that resume restores it.
            return pausedSpeed;
        }
        float speed = walkAnimation.speed;
        walkAnimation.speed = 0;
        return speed;
    }

    internal static void ResumeWalkAnimation(Character walker, float pausedSpeed)
    {
        AnimationState walkAnimation = WalkAnimation(walker);
        if (walkAnimation != null)
        {
            walkAnimation.speed = pausedSpeed;
        }
    }

    private static AnimationState WalkAnimation(Character walker)
    {
        return walker != null && walker.Child != null ? walker.Child.animation[walker.walkProperties.CurrentAnimationName] : null;
    }
}
