/*
 * Hittable that swaps a healthy model for a destroyed one once hit points fall below a fraction of
 * the maximum, and plays hit and destruction effects. On death it notifies listeners, removes its
 * attached path and plays a destruction animation, all only once. It also pauses and resumes that
 * animation with the scene's pause events, and unsubscribes from them when the scene starts to
 * exit.
 */
using UnityEngine;

public class DestroyableObjects : Hittable
{
	public ValbezoPath		_attachedPath;
	public bool				_destroyed;
	public GameObject		HealthyObject;
	public GameObject		DestroyedObject;
	public GameObject		AnimationObject;
	public string           AnimationName = "DS01";

    public delegate void HasBeenDestroyedCallback(DestroyableObjects sender);
    public event HasBeenDestroyedCallback HasBeenDestroyedEvent;
	
	[SerializeField]
	private	SimpleFx 		_hitFx;
	[SerializeField]
	private SimpleFx        _destructionFx;	
	/// <summary>
	/// Fraction of max hit points below which the destroyed model replaces the healthy one; e.g.
	/// 0.5 with 20 max switches below 10.
	/// </summary>
	[SerializeField]
	private float			_destructionRatio = 0.5f;
	
	/// <summary>
	/// Guards the one-time death work, since Destroy can be reached again, for example through
	/// repeated Kill calls.
	/// </summary>
	private bool			_eventDestroyedSent;

    void Awake()
    {
        InGameScene.PauseEvent += OnPause;
        InGameScene.ResumeEvent += OnResume;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;

        // Picks the starting model from the serialized hit points. At exactly the threshold (10 of
        // 20 with a ratio of 0.5) this test fails, so the destroyed model is shown if one exists.
        if (hitPointProperties.hitPoint > hitPointProperties.maxHitPoint * _destructionRatio)
        {
            if (!HealthyObject)
                DebugConsole.ShowDebugPopup("ERROR on HealthyObject on " + name + " must be corrected right now");
            else
                HealthyObject.SetActive(true);
            if (DestroyedObject != null)
                DestroyedObject.SetActive(false);
        }
        else if (DestroyedObject != null)
        {
            HealthyObject.SetActive(false);
            DestroyedObject.SetActive(true);
        }
        else
            HealthyObject.SetActive(true);
    }

    public override void SpecificHit(DamageProperties info)
    {
        // Runs after damage is applied and uses a strict less-than, so a target left at exactly 10
        // of 20 keeps its healthy model until the next hit.
        if (DestroyedObject != null && hitPointProperties.hitPoint < hitPointProperties.maxHitPoint * _destructionRatio)
        {
            HealthyObject.SetActive(false);
            DestroyedObject.SetActive(true);
        }

        if (_hitFx != null)
            _hitFx.StartFx();
    }

    public override void SpecificDeath(DamageProperties info)
    {
        // Swaps only while the healthy model is still shown, so a death after the threshold swap
        // changes nothing here.
        if (DestroyedObject != null && HealthyObject.activeInHierarchy)
        {
            HealthyObject.SetActive(false);
            DestroyedObject.SetActive(true);
        }

        Destroy();

    }

    /// <summary>
    /// The destruction effect is started on every call, while the event, path removal and animation
    /// run only the first time.
    /// </summary>
    private void Destroy()
    {
        if (_destructionFx != null)
            _destructionFx.StartFx();

        if (!_eventDestroyedSent)
        {
            if (HasBeenDestroyedEvent != null)
                HasBeenDestroyedEvent(this);

            if (_attachedPath)
                _attachedPath.DestroyThisPath();

            if (AnimationObject != null)
                AnimationObject.animation.Play(AnimationName);

            _destroyed = true;
            _eventDestroyedSent = true;
        }
    }

    void OnStartExitScene()
    {
        InGameScene.PauseEvent -= OnPause;
        InGameScene.ResumeEvent -= OnResume;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }

    /// <summary>
    /// Freezes the destruction clip through its speed, and OnResume sets it back to 1.
    /// </summary>
    public void OnPause()
    {
        if (AnimationObject != null && AnimationName != null)
            AnimationObject.animation[AnimationName].speed = 0f;
    }

    public void OnResume()
    {
        if (AnimationObject != null && AnimationName != null)
            AnimationObject.animation[AnimationName].speed = 1f;
    }
}
