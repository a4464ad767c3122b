/*
 * Moves a projectile effect in a straight line from a source to a target. It stretches its z scale
 * while travelling and shrinks it after impact. Callers set the source and a target, which can be
 * a point, a followed Transform, or a Transform that TransformTarget reports while the projectile
 * flies to a fixed point, and then call StartFx. Update moves it at _speed and steers each frame
 * toward a followed target. On reaching or passing the target it snaps there, raises the hit
 * event, shrinks in place and raises the end event. Pausing the scene freezes it.
 */
using UnityEngine;

public class PowerProjectileDirectionnal : AbstractProjectileFx
{
    [SerializeField]
    private float _speed = 5f;
    public float Speed { get { return _speed; } set { _speed = value; } }

	/// <summary>
	/// Travel distance over which the z scale grows from 0 to 1; it is also the divisor for
	/// shrinking. For example, a value of 5 reaches full length after 5 units.
	/// </summary>
	[SerializeField]
	private float _bulletSize = 5f; // as a distance target to source

    private Vector3 _sourcePos = Vector3.zero;
    
    private Transform _transformTarget = null;
    private Vector3 _destPos = Vector3.zero;
	/// <summary>
	/// Direction fixed at StartFx, used whenever no target Transform is followed.
	/// </summary>
	private Vector3 _noTargetForward = Vector3.one;
    private Transform _fakeTransformTarget = null;
    /// <summary>
    /// A fake target is only reported to callers; movement uses _destPos instead.
    /// </summary>
    public Transform TransformTarget { get { return _fakeTransformTarget != null ? _fakeTransformTarget : _transformTarget; } }

    private float _inverseBulletSize = 0f;

    private bool _moving = false;

    private bool _scalingDown = false;
    private bool _scalingUp = false;

    void Awake()
    {
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
		// Stored as a reciprocal, so the per-frame scale updates multiply instead of divide.
		_inverseBulletSize = 1.0f/_bulletSize;
    }

    void OnStartExitScene()
    {
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
        OnSceneWillExit();
    }

    public void SetSource(Vector3 source)
    {
        _sourcePos = source;
    }

    public void SetTarget(Vector3 target)
    {
        _transformTarget = null;
        // A point target clears both Transforms, so Update flies to _destPos.
        _fakeTransformTarget = null;
        _destPos = target;
    }

    public void SetTarget(Transform target)
    {
        _transformTarget = target;
        _fakeTransformTarget = null;
    }

    public void SetTarget(Transform target, Vector3 actualTargetPosition)
    {
        _transformTarget = null;
        _fakeTransformTarget = target;
        _destPos = actualTargetPosition;
    }

    public override void StartFx()
    {
		var targetPos = _transformTarget != null ? _transformTarget.position : _destPos;
		// Direction is the normalized inverse source->target
		var inverseTargetSourceDirection = targetPos - _sourcePos;
		_noTargetForward = inverseTargetSourceDirection.normalized; // Save in case we Lose its target, so bullets do not explode here
        transform.position = _sourcePos;
		// ProjectileFx must be z aligned
		transform.forward = _noTargetForward;
        // ProjectileFx must initial small scale on z
        Vector3 localScale = transform.localScale;
        // The z scale starts near zero and grows toward 1 in Update.
        localScale.z = 0.01f;
        transform.localScale = localScale;

        _moving = true;
        _scalingUp = true;
        _scalingDown = false;
    }

    void Update()
    {
        if (InGameScene.Paused)
            return;

        if (_moving)
        {
            var movement = _speed * Time.deltaTime;
            if (!_scalingDown)
            {
				// First test _transformTarget == null
				var targetPos = Vector3.zero;
				var forward = Vector3.zero;
				if (_transformTarget != null)
				{
					targetPos = _transformTarget.position;

					// Forward is the normalized inverse current->target
					var inverseCurrentTargetForward = targetPos - transform.position;
					transform.forward = inverseCurrentTargetForward;
					// We can dot with transform.forward
					forward = transform.forward;
				}
				else // Whatever, projectiles must explode
				{
					// There is no transform, use _destPos
					targetPos = _destPos;
					forward = _noTargetForward;
				}

				// The step is _speed times the frame time, taken along the chosen direction.
				transform.position += forward*movement;

				// Then we can check if we are past our target
				var projectilePosition = transform.position;
				var prOnPs = projectilePosition - _sourcePos;
				var prOnPt = projectilePosition - targetPos;
				// The vectors from the source and from the target to the projectile point opposite
				// ways until the projectile reaches the target, so the dot turns non-negative at
				// or past it. For example, with the source at x=0, the target at x=10 and the
				// projectile at x=12, the dot is 12*2 = 24.
				var dot = Vector3.Dot(prOnPs, prOnPt);
				if(dot >= 0f)// We are too far
                {
                    var distance = (projectilePosition - targetPos).magnitude;

                    Vector3 scale = transform.localScale;
					// The overshoot is taken off the z scale. For example, an overshoot of 1 with
					// _bulletSize 5 removes 0.2.
					scale.z -= distance*_inverseBulletSize;
                    transform.localScale = scale;

					_scalingDown = true;
                    _scalingUp = false;
                    // Snapping before the hit event lets listeners see the projectile at the
                    // impact point.
                    transform.position = targetPos;
                    OnHitFxEvent();
                }
                else
                {
					// Still have to scale up
                    if(_scalingUp)
                    {
						// Scaling up
                        Vector3 scale = transform.localScale;

						// Scale follows the distance travelled. For example, at 2.5 units with
						// _bulletSize 5 it is 0.5, and it stays capped at 1 from 5 units on.
						var distance = (projectilePosition - _sourcePos).magnitude;
                        float scaleFactor = distance * _inverseBulletSize;

                        if (scaleFactor >= 1.0f)
                        {
                            scaleFactor = 1.0f;
                            _scalingUp = false;
                        }
                        scale.z = scaleFactor;
                        transform.localScale = scale;
                    }
                }
            }
            else
            {
                // A followed target keeps dragging the shrinking projectile along with it.
                var targetPos = _transformTarget != null ? _transformTarget.position : _destPos;
                transform.position = targetPos;
                var scale = transform.localScale;
                // Shrinks at the travel rate. For example, with a speed of 5 and a _bulletSize of
                // 5, the z scale drops by 1 per second.
                float scaleFactor = scale.z - movement * _inverseBulletSize;
                if (scaleFactor <= 0f)
                {
                    // Clamped to 0.01 instead of going to zero or below. All flags clear, so
                    // Update stops, and the end event fires once.
                    scaleFactor = 0.01f;
                    _scalingDown = false;
                    _moving = false;
                    _scalingUp = false;
                    OnEndFxEvent();
                }
				scale.z = scaleFactor;
                transform.localScale = scale;
            }
        }
    }
}
