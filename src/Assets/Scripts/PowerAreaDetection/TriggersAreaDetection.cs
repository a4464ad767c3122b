/*
 * Tracks which Hittables have a collider inside this object's trigger colliders. The colliders
 * stay disabled except between StartTrigger and StopTrigger. On enter, the Hittable is found by
 * walking up the parents of the entered collider, and the collider is recorded both per Hittable
 * and per collider. On exit, the collider is removed, and a Hittable with no colliders left drops
 * out. When StartTrigger is given a callback, Update fires it once _numberOfFrameToDetect fixed
 * updates have passed, and the callback reads Detect. Hittables added with AddRejected are ignored
 * only when testRejected was true.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggersAreaDetection : PowerAreaDetection
{
    private List<Collider> _collidersList;
    private Dictionary<Collider, Hittable> _hittablesByColliderInZone; // super pratique pour les removes on exit, pas besoin de recuperer le hittable depuis le collider
    /// <summary>
    /// Maps each Hittable to the set of its colliders currently inside. A Hittable stays a key only
    /// while its set is non-empty, so a Hittable with several colliders appears once.
    /// </summary>
    private Dictionary<Hittable, HashSet<Collider>> _hittablesInZone;

    public delegate void CanDetectCallback(TriggersAreaDetection sender);
    private CanDetectCallback _callbackDetect = null;
    private bool _detecting = false;
    [SerializeField]
    private int _numberOfFrameToDetect = 1;
    /// <summary>
    /// Counts every FixedUpdate, detecting or not. StartTrigger resets it to 0.
    /// </summary>
    private int _currentNumberOfFixedUpdate = 0;

    /// <summary>
    /// Only StopTrigger clears this set. Hittables added before StartTrigger therefore apply to the
    /// next pass.
    /// </summary>
    private HashSet<Hittable> _rejecteds = new HashSet<Hittable>();
    private bool _testRejected = false;

    public void AddRejected(Hittable h)
    {
        _rejecteds.Add(h);
    }

	void Awake ()
    {
        _collidersList = new List<Collider>(GetComponents<Collider>());
        _hittablesByColliderInZone = new Dictionary<Collider, Hittable>();
        _hittablesInZone = new Dictionary<Hittable, HashSet<Collider>>();
        // Starting disabled means no trigger events arrive before StartTrigger.
        EnableTrigger(false);
	}

    void Update()
    {
        if (InGameScene.Paused)
            return;

        if(_detecting)
        {
            // For example, with _numberOfFrameToDetect set to 2, the callback fires in the first
            // Update after the second FixedUpdate since StartTrigger. Clearing _detecting first
            // makes the callback fire only once per pass.
            if(_currentNumberOfFixedUpdate >= _numberOfFrameToDetect)
            {
                _detecting = false;
                if (_callbackDetect != null)
                {
                    _callbackDetect(this);
                }
            }
        }
    }

    void FixedUpdate()
    {
        ++_currentNumberOfFixedUpdate;
    }

    protected void EnableTrigger(bool enabled)
    {
        foreach(var c in _collidersList)
        {
            c.enabled = enabled;
        }
    }

    public void StartTrigger()
    {
        StartTrigger(null);
    }

    public void StartTrigger(CanDetectCallback callback)
    {
        StartTrigger(callback, false);
    }

    public void StartTrigger(CanDetectCallback callback, bool testRejected)
    {
        EnableTrigger(true);
        // Without a callback, the area keeps collecting until StopTrigger, and the caller polls
        // Detect itself.
        _detecting = callback != null;

        // Results from any earlier pass are dropped, so each pass starts empty.
        _hittablesInZone.Clear();
        _hittablesByColliderInZone.Clear();

        _testRejected = testRejected;
        _callbackDetect = callback;

        _currentNumberOfFixedUpdate = 0;
    }

    public void StopTrigger()
    {
        EnableTrigger(false);
        _rejecteds.Clear();
        _testRejected = false;

        _hittablesInZone.Clear();
        _hittablesByColliderInZone.Clear();
    }

    public override List<Hittable> Detect()
    {
        // Returns a copy of the keys, so the caller can iterate while trigger events keep changing
        // the dictionary.
        return new List<Hittable>(_hittablesInZone.Keys);
    }



    void OnTriggerEnter(Collider collider)
    {
        var hittable = FindFirstHittableInParents(collider.transform);

        // The rejection test comes before the null test. A collider with no Hittable is still
        // ignored below.
        if(_testRejected && _rejecteds.Contains(hittable))
        {
            return;
        }

        if (hittable != null) // impacted object trouvé
        {
            // Only the first Hittable recorded for a collider is kept. A repeated enter for the
            // same collider adds no duplicate.
            if (!_hittablesByColliderInZone.ContainsKey(collider))
            {
                _hittablesByColliderInZone.Add(collider, hittable);
            }

            if (!_hittablesInZone.ContainsKey(hittable)) // impacted object n'est pas une clef du dictionnaire
            {
                _hittablesInZone[hittable] = new HashSet<Collider>();
                // impacted object ne maintient pas du tout de collider en zone, un bourrin avec plusieurs colliders n'aurait pas de doublons
            }
            _hittablesInZone[hittable].Add(collider); // impacted object deja clef du dictionnaire
            // impacted object maintient deja au moins un collider en zone
            // si double collider en zone, pas d'ajout en doublons, pratique pour un bourrin avec plusieurs colliders
        }
    }

    void OnTriggerExit(Collider collider)
    {
        // Colliders that were never recorded, because they had no Hittable or were rejected, are
        // ignored here.
        if (_hittablesByColliderInZone.ContainsKey(collider))
        {
            var hittable = _hittablesByColliderInZone[collider];
            _hittablesByColliderInZone.Remove(collider);
            _hittablesInZone[hittable].Remove(collider);
            if (_hittablesInZone[hittable].Count == 0)
            {
                _hittablesInZone.Remove(hittable);
            }
        }
    }

    protected Hittable FindFirstHittableInParents(Transform t)
    {
        // Climbs one parent per call and stops at the root. It returns null when no Hittable is
        // found on the way up.
        var hittable = t.GetComponent<Hittable>();
        if (hittable == null && t.parent != null)
        {
            return FindFirstHittableInParents(t.parent);
        }
        return hittable;
    }
}
