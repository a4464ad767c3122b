/*
 * Moves a projectile along a curve supplied by an Abstract2DFunction, sampled at an abscissa that
 * advances at a constant speed. A local copy of the function prefab is made in Awake, or when
 * FunctionPrefab is set, and placed under this object's parent. Init asks that copy for the start,
 * hit and end abscissas for a source and a destination, then sets the speed so the hit abscissa is
 * reached after the given duration. StartFx puts the projectile at the start. Update advances it,
 * faces it along its motion, raises the hit event once and then the end event.
 */
using UnityEngine;

public class PowerProjectileParabolic : AbstractProjectileFx
{
    [SerializeField]
    private Abstract2DFunction _functionPrefab = null;
    private Abstract2DFunction _localFunction = null;
    public Abstract2DFunction FunctionPrefab
    {
        get { return _functionPrefab; }
        set
        {
            // The previous local copy is destroyed, so each projectile owns at most one.
            if(_localFunction != null)
            {
                Destroy(_localFunction.gameObject);
            }
            _localFunction = null;
            _functionPrefab = value;
            if (_functionPrefab != null)
            {
                _localFunction = Instantiate(_functionPrefab) as Abstract2DFunction;
                _localFunction.transform.parent = transform.parent;
            }
        }
    }

    public void Init(float duration, Vector3 source, Vector3 dest, params float[] argsControl)
    {
        // The function returns the start, hit and end abscissas in x, y and z.
        InitWithDuration(_localFunction.InitForProjectile(source, dest, argsControl), duration);
    }

    private void InitWithSpeed(Vector3 abscissas, float abscissaSpeed)
    {
        InitWithSpeed(abscissas.x, abscissas.y, abscissas.z, abscissaSpeed);
    }
    private void InitWithSpeed(float startAbscissa, float hitAbscissa, float endAbscissa, float abscissaSpeed)
    {
        _startAbscissa = startAbscissa;
        _hitAbscissa = hitAbscissa;
        _endAbscissa = endAbscissa;
        _abscissaSpeed = abscissaSpeed;
    }

    private void InitWithDuration(Vector3 abscissas, float duration)
    {
        InitWithDuration(abscissas.x, abscissas.y, abscissas.z, duration);
    }
    private void InitWithDuration(float startAbscissa, float hitAbscissa, float endAbscissa, float duration)
    {
        // The speed covers start to hit in the given duration. For example, start 0, hit 2 and
        // duration 0.5 give 4 per second, and the stretch from hit to end uses the same speed.
        InitWithSpeed(startAbscissa, hitAbscissa, endAbscissa, (hitAbscissa - startAbscissa) / duration);
    }

    private float _abscissaSpeed = 5f;
    private float _hitAbscissa = 1f;
    private float _endAbscissa = 2f;
    /// <summary>
    /// float.MinValue marks the projectile as idle, because Update only moves it while the abscissa
    /// is at or past the start.
    /// </summary>
    private float _currentAbscissa = float.MinValue;

    private float _startAbscissa = 0f;
    private Vector3 _previousPosition = Vector3.zero;

    private bool _hasHit = false;

    public override void StartFx()
    {
        _currentAbscissa = _startAbscissa;
        transform.position = _localFunction.GetPosition(_startAbscissa);
        // With no previous position yet, the initial facing uses a point 0.1 further along the
        // curve.
        transform.forward = _localFunction.GetPosition(_startAbscissa + 0.1f) - transform.position;
        _previousPosition = transform.position;
        _hasHit = false;
    }

    void Awake()
    {
        if (_functionPrefab != null)
        {
            _localFunction = Instantiate(_functionPrefab) as Abstract2DFunction;
            _localFunction.transform.parent = transform.parent;
        }
    }

    void Update()
    {
        if (InGameScene.Paused)
            return;

        if(_currentAbscissa >= _startAbscissa)
        {
            _currentAbscissa += Time.deltaTime*_abscissaSpeed;
            // Requiring _hasHit means the end event always follows the hit event, even when one
            // large step crosses both abscissas. In that case the hit fires this frame and the end
            // fires next frame.
            if(_currentAbscissa >= _endAbscissa && _hasHit)
            {
                _hasHit = false;
                // Going back to the idle marker stops further movement until the next StartFx.
                _currentAbscissa = float.MinValue;
                _previousPosition = Vector3.zero;
                OnEndFxEvent();
                return;
            }
            transform.position = _localFunction.GetPosition(_currentAbscissa);
            // The projectile faces along the step just taken.
            transform.forward = transform.position - _previousPosition;
            _previousPosition = transform.position;

            if(_currentAbscissa >= _hitAbscissa && !_hasHit)
            {
                var tmpPos = transform.position;
                // Hacky, compute the position directly on hit event
                transform.position = _localFunction.GetPosition(_hitAbscissa);
                _hasHit = true;
                OnHitFxEvent();
                transform.position = tmpPos;
            }
        }
    }
}
