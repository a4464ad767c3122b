/*
 * Base for character controllers. Awake caches the Character component and the AnimationState of
 * its current walk clip, then subscribes to the scene's pause, resume and exit events, passing
 * pause and resume on to subclass hooks. Subclasses call ProcessWalkAnimation every frame with
 * their previous position, so the walk playback speed follows how fast the character actually
 * moved.
 */
using UnityEngine;

public abstract class AbstractCharacterController : MonoBehaviour
{
	private Character _character;
	public Character character
	{
		get { return _character; }
	}
	
	private AnimationState _walkAnimCache;
	
	void Awake()
	{
		_character = GetComponent<Character>();
		InGameScene.PauseEvent += OnPause;
		InGameScene.ResumeEvent += OnResume;
		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
		// The state is looked up once, by the walk name that is current at Awake, and it stays
		// cached for later frames.
		_walkAnimCache = character.Child.animation[character.walkProperties.CurrentAnimationName];
	}
	
	protected virtual void OnDestroy()
	{
		// Unsubscribes again. Removing a handler that the exit event already removed does nothing
		// for C# events, so both paths can run.
		OnStartExitScene();
	}
	
	void OnStartExitScene()
	{
		InGameScene.PauseEvent -= OnPause;
		InGameScene.ResumeEvent -= OnResume;
		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
	}
	
	protected void ProcessWalkAnimation(Vector3 oldPosition)
	{
		if (_walkAnimCache != null)
		{
			float dt = Time.deltaTime;
			Vector3 pos = transform.position;
			float speed = (pos - oldPosition).magnitude / dt;
    		// Example: with timePerMeterFrame about 0.178, moving 0.1 m in 0.02 s gives 5 m/s and
    		// a playback speed of about 0.89.
    		float animSpeed = character.walkProperties.timePerMeterFrame * speed;
    		
    		//Restart Cycle...
    		if (! character.Child.animation.IsPlaying(character.walkProperties.CurrentAnimationName))
    		{
    			string newAnimation = character.walkProperties.HasFinishWalkCycle();
    			_walkAnimCache.time = 0.0f;
				character.Child.animation.Play(newAnimation);
    		}
    		
    		_walkAnimCache.speed = animSpeed;
		}
	}
	
	public void OnPause()
	{
		SpecificOnPause();
	}
	
	public void OnResume()
	{
		SpecificOnResume();
	}
	
	public abstract void SpecificOnPause();
	
	public abstract void SpecificOnResume();
}
