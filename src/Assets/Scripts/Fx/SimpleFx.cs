/*
 * Plays a configurable bundle of effect elements (particle systems, animations, sounds, camera
 * shakes and static objects) from one component. StartFx launches the bundle, and the component
 * polls it every frame until no element reports activity. In Awake each inspector list is filtered
 * through IsGood, which also applies the configured destroy behavior when the graphics config
 * falls outside an element's range. The survivors are merged into _elementsAtStart, which every
 * later play, update, pause, resume and stop loop walks. Scene pause, resume and exit events are
 * subscribed in Awake and dropped on exit. When the last element goes quiet, particle objects are
 * deactivated and OnEndFxEvent fires.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SimpleFx : AbstractStoppableFx
{
	/// <summary>
	/// Common base for the effect elements: it holds the graphics-config range in which the element
	/// may exist and the play, stop, update, pause and resume contract that SimpleFx drives over
	/// all elements together.
	/// </summary>
	[System.Serializable]
	private abstract class SimpleFxElement
	{
		/// <summary>
		/// What IsGood does to the element's own component when the current graphics config is out
		/// of range; NONE leaves the component in place and only drops the element from playback.
		/// </summary>
		[System.Serializable]
		private enum ERequirementTooHighBehavior
		{
			NONE,
			DESTROY_COMPONENT,
			DESTROY_GAME_OBJECT,
			DESTROY_CHILDREN,
			DESTROY_CHILDREN_AND_COMPONENT
		}

		/// <summary>
		/// Inclusive lower bound of the allowed graphics config; with the default upper bound of
		/// Ultra_High, a config is rejected only when it compares below this value.
		/// </summary>
		[SerializeField]
		private Valbezo.ConfigList _minimumConfigRequirement;

		[SerializeField]
		private ERequirementTooHighBehavior _notGoodBehavior;
		
		[SerializeField]
		private Valbezo.ConfigList _maximumConfigRequirement = Valbezo.ConfigList.Ultra_High;

		protected abstract bool IsGoodInternal(string sGameObjectName);

		/// <summary>
		/// Returns false when the platform's current graphics config lies outside
		/// [_minimumConfigRequirement, _maximumConfigRequirement], after applying _notGoodBehavior;
		/// otherwise it defers to the subclass check. It has side effects, so it is meant to run
		/// during Awake filtering.
		/// </summary>
		public bool IsGood(string sGameObjectName)
		{
			Valbezo.ConfigList graphConfigUsed = Valbezo.PlatformBridge.Instance.GraphConfigUsed;
			if (graphConfigUsed < _minimumConfigRequirement || graphConfigUsed > _maximumConfigRequirement)
			{
				// Elements with no component skip all destroy handling but are still rejected.
				Component internalComponent = GetInternalComponent();
				if (internalComponent != null)
				{
					switch (_notGoodBehavior)
					{
					case ERequirementTooHighBehavior.DESTROY_COMPONENT:
						Destroy(internalComponent);
						break;
					case ERequirementTooHighBehavior.DESTROY_GAME_OBJECT:
						Destroy(internalComponent.gameObject);
						break;
					case ERequirementTooHighBehavior.DESTROY_CHILDREN:
					case ERequirementTooHighBehavior.DESTROY_CHILDREN_AND_COMPONENT:
						// Enumerating a Transform visits only its direct children, so
						// grandchildren go with their parents; Unity's Destroy takes effect at the
						// end of the frame, so the loop is not disturbed by the removals.
						foreach (Transform item in internalComponent.transform)
						{
							Destroy(item.gameObject);
						}
						if (_notGoodBehavior == ERequirementTooHighBehavior.DESTROY_CHILDREN_AND_COMPONENT)
						{
							Destroy(internalComponent);
						}
						break;
					}
				}
				return false;
			}
			return IsGoodInternal(sGameObjectName);
		}

		/// <summary>
		/// Component that the destroy behaviors act on; the base returns null, which makes
		/// out-of-range rejection non-destructive for elements that don't override it.
		/// </summary>
		protected virtual Component GetInternalComponent()
		{
			return null;
		}

		/// <summary>
		/// Receives the owning SimpleFx transform and its loop flag; elements that can loop combine
		/// that flag with their own _inheritLooping, so looping happens only when both are set.
		/// </summary>
		public abstract void Play(Transform t, bool loop);

		public abstract void Stop();

		/// <summary>
		/// Returns true while the element still counts as playing; SimpleFx calls it on every
		/// element each frame until all of them return false.
		/// </summary>
		public abstract bool Update();

		public abstract void Pause();

		public abstract void Resume();
	}

	[System.Serializable]
	private class ParticleSystemInfo : SimpleFxElement
	{
		[SerializeField]
		private ParticleSystem _particleSytem;

		[SerializeField]
		private bool _inheritLooping;

		protected override bool IsGoodInternal(string sGameObjectName)
		{
			return _particleSytem != null;
		}

		protected override Component GetInternalComponent()
		{
			return _particleSytem;
		}

		public override void Play(Transform t, bool loop)
		{
			_particleSytem.gameObject.SetActive(true);
			// A non-looping system eventually dies, and IsAlive in Update then returns false.
			_particleSytem.loop = loop && _inheritLooping;
			_particleSytem.Play();
		}

		public override void Stop()
		{
			_particleSytem.Stop();
		}

		public override bool Update()
		{
			// IsAlive stays true until emitted particles have expired, so the effect waits for
			// them to fade and not just for emission to stop.
			return _particleSytem.IsAlive();
		}

		public override void Pause()
		{
			// Pausing is done through playback speed, so Resume sets a fixed speed of 1 instead of
			// restoring an earlier value.
			_particleSytem.playbackSpeed = 0f;
		}

		public override void Resume()
		{
			_particleSytem.playbackSpeed = 1f;
		}

		/// <summary>
		/// Hides the particle object; SimpleFx calls this after Awake filtering and after each
		/// finished run, and Play reactivates it.
		/// </summary>
		public void Finish()
		{
			_particleSytem.gameObject.SetActive(false);
		}
	}

	[System.Serializable]
	private class RandomAnimation : SimpleFxElement
	{
		[SerializeField]
		private Animation _animationObject;

		[SerializeField]
		private List<string> _randomAnimationToPlay = new List<string>();

		[SerializeField]
		private bool _inheritLooping;

		/// <summary>
		/// Clip picked by the last Play; Stop, Pause and Resume address that clip by name, so they
		/// rely on Play having run first.
		/// </summary>
		private string _chosenClip;

		/// <summary>
		/// Clip speed saved by Pause and restored by Resume.
		/// </summary>
		private float _oldAnimationSpeed;

		protected override bool IsGoodInternal(string sGameObjectName)
		{
			// Valid when there is either a list to pick from or a default clip to fall back on.
			return _animationObject != null && (_randomAnimationToPlay.Count != 0 || _animationObject.clip != null);
		}

		protected override Component GetInternalComponent()
		{
			return _animationObject;
		}

		public override void Play(Transform t, bool loop)
		{
			// An empty list falls back to the component's default clip; otherwise Random.Range
			// with an exclusive upper bound can pick any index, e.g. 0, 1 or 2 for three names.
			if (_randomAnimationToPlay.Count == 0)
			{
				_chosenClip = _animationObject.clip.name;
			}
			else
			{
				_chosenClip = _randomAnimationToPlay[Random.Range(0, _randomAnimationToPlay.Count)];
			}
			// With WrapMode.Once, isPlaying turns false at the end of the clip, which lets Update
			// report completion; with Loop the clip keeps playing until Stop.
			_animationObject.wrapMode = ((!loop || !_inheritLooping) ? WrapMode.Once : WrapMode.Loop);
			_animationObject.Play(_chosenClip);
		}

		public override void Stop()
		{
			_animationObject.Stop(_chosenClip);
		}

		public override bool Update()
		{
			return _animationObject.isPlaying;
		}

		public override void Pause()
		{
			// The current speed is saved rather than assumed to be 1, so Resume brings back any
			// custom clip speed.
			_oldAnimationSpeed = _animationObject[_chosenClip].speed;
			_animationObject[_chosenClip].speed = 0f;
		}

		public override void Resume()
		{
			_animationObject[_chosenClip].speed = _oldAnimationSpeed;
		}
	}

	[System.Serializable]
	private class RandomSound : SimpleFxElement
	{
		[SerializeField]
		private List<AudioClip> _randomSoundToPlay = new List<AudioClip>();

		[SerializeField]
		private bool _inheritLooping;

		[SerializeField]
		private bool _fadeOut;

		[SerializeField]
		private float _fadeOutTime = 1f;

		[SerializeField]
		private bool _fadeIn;

		[SerializeField]
		private float _fadeInTime = 1f;

		/// <summary>
		/// Reciprocals of the fade durations, computed in Play so the per-frame ratios are a
		/// multiplication.
		/// </summary>
		private float _fadeOutTimeInv;

		/// <summary>
		/// True only when fade-out is enabled and the sound actually loops; without it, Stop halts
		/// the source at once.
		/// </summary>
		private bool _fadingOutWillHappen;

		private bool _fadingOut;

		private float _fadeInTimeInv;

		private bool _fadingIn;

		/// <summary>
		/// Seconds since the current fade began; fade-in and fade-out share it, and both Play and
		/// Stop reset it, so a Stop during fade-in restarts the clock for the fade-out.
		/// </summary>
		private float _timeAccu;

		/// <summary>
		/// Source returned by AudioManager for the current play; cleared once playback ends or the
		/// fade-out completes, which turns later Stop, Pause and Resume into no-ops.
		/// </summary>
		private AudioSource _audioSource;

		/// <summary>
		/// Volume the source had when handed over, used as the fade target.
		/// </summary>
		private float _baseVolume = 1f;

		/// <summary>
		/// Keeps Update from counting a paused source, which is not isPlaying, as finished.
		/// </summary>
		private bool _paused;

		protected override bool IsGoodInternal(string sGameObjectName)
		{
			return _randomSoundToPlay.Count == 0 ? false : true;
		}

		public override void Play(Transform t, bool loop)
		{
			// Random.Range(int, int) excludes the upper bound, so any clip in the list can be
			// chosen.
			_audioSource = AudioManager.Instance.PlaySoundAtPos(_randomSoundToPlay[Random.Range(0, _randomSoundToPlay.Count)], t.position, loop && _inheritLooping);
			if (_audioSource != null)
			{
				// Parenting to the effect transform makes the sound follow the effect as it moves.
				_audioSource.transform.parent = t;
				_baseVolume = _audioSource.volume;
				// With fade-in the source starts silent, and Update raises it toward _baseVolume.
				_audioSource.volume = ((!_fadeIn) ? _baseVolume : 0f);
			}
			// The fade state below is reset even when no source was returned.
			_fadingOutWillHappen = _fadeOut && loop && _inheritLooping;
			// Non-positive durations become 0.01 s to avoid dividing by zero; e.g. a _fadeOutTime
			// of 0 gives an inverse of 100, so the fade completes within about a frame.
			_fadeOutTimeInv = 1f / ((!(_fadeOutTime <= 0f)) ? _fadeOutTime : 0.01f);
			_fadeInTimeInv = 1f / ((!(_fadeInTime <= 0f)) ? _fadeInTime : 0.01f);
			_timeAccu = 0f;
			_fadingIn = _fadeIn;
			_fadingOut = false;
			_paused = false;
		}

		public override void Stop()
		{
			if (_audioSource != null)
			{
				_timeAccu = 0f;
				// A looping sound with fade-out is not stopped here; Update ramps its volume down
				// and stops it once the ratio reaches 1.
				if (_fadingOutWillHappen)
				{
					_fadingOut = true;
					_fadingIn = false;
				}
				else
				{
					_fadingIn = false;
					_audioSource.Stop();
				}
			}
		}

		public override bool Update()
		{
			if (_fadingIn && _audioSource != null)
			{
				_timeAccu += Time.deltaTime;
				// The volume grows linearly; e.g. with a _fadeInTime of 2 and 0.5 s elapsed, the
				// volume is a quarter of _baseVolume.
				float fadeInRatio = _timeAccu * _fadeInTimeInv;
				if (fadeInRatio >= 1f)
				{
					_fadingIn = false;
					_audioSource.volume = _baseVolume;
				}
				else
				{
					_audioSource.volume = _baseVolume * fadeInRatio;
				}
			}
			if (_fadingOut && _audioSource != null)
			{
				_timeAccu += Time.deltaTime;
				// Mirrors the fade-in; e.g. a _fadeOutTime of 1 with 0.25 s elapsed leaves 75% of
				// _baseVolume.
				float fadeOutRatio = _timeAccu * _fadeOutTimeInv;
				if (fadeOutRatio >= 1f)
				{
					_audioSource.volume = _baseVolume;
					_audioSource.Stop();
					// With the reference cleared, the check below returns false and the element
					// counts as finished.
					_audioSource = null;
				}
				else
				{
					_audioSource.volume = _baseVolume * (1f - fadeOutRatio);
				}
			}
			// A paused source still counts as playing through _paused; once neither condition
			// holds, the reference is dropped.
			bool playing = _audioSource != null && (_audioSource.isPlaying || _paused);
			if (!playing)
			{
				_audioSource = null;
			}
			return playing;
		}

		public override void Pause()
		{
			if (_audioSource != null)
			{
				_audioSource.Pause();
				_paused = true;
			}
		}

		public override void Resume()
		{
			if (_audioSource != null)
			{
				_audioSource.Play();
				_paused = false;
			}
		}
	}

	[System.Serializable]
	private class CameraShakeInfo : SimpleFxElement
	{
		[SerializeField]
		private float _scale = 1f;

		[SerializeField]
		private float _frequency = 32f;

		[SerializeField]
		private float _duration = 1f;

		[SerializeField]
		private float _amortizement = 2f;

		[SerializeField]
		private float _startDuration = 0.05f;

		[SerializeField]
		private bool _inheritLooping;

		[SerializeField]
		private bool _fadeWithDistance;

		[SerializeField]
		private float _fadeDistance = 100f;

		/// <summary>
		/// Handle to a looping shake, kept so Stop can end it; one-shot shakes are not stored, so
		/// they never keep the effect alive.
		/// </summary>
		private AmortizedRandomShake _shake;

		protected override bool IsGoodInternal(string sGameObjectName)
		{
			// Both durations must be positive for the shake to be accepted.
			return _startDuration > 0f && _duration > 0f;
		}

		public override void Play(Transform t, bool loop)
		{
			// Only a looping request stores a handle; with distance fading, _fadeDistance and the
			// effect transform are passed along too.
			if (_inheritLooping && loop)
			{
				if (_fadeWithDistance)
				{
					_shake = CameraController.Instance.AddLoopingRandomShake(_scale, _frequency, _duration, _amortizement, _startDuration, _fadeDistance, t);
				}
				else
				{
					_shake = CameraController.Instance.AddLoopingRandomShake(_scale, _frequency, _duration, _amortizement, _startDuration);
				}
			}
			else if (_fadeWithDistance)
			{
				CameraController.Instance.AddAmortizedRandomShake(_scale, _frequency, _duration, _amortizement, _startDuration, _fadeDistance, t);
			}
			else
			{
				CameraController.Instance.AddAmortizedRandomShake(_scale, _frequency, _duration, _amortizement, _startDuration);
			}
		}

		public override void Stop()
		{
			if (_shake != null)
			{
				_shake.StopFx();
				_shake = null;
			}
		}

		/// <summary>
		/// True only while a looping shake is held, i.e. until Stop clears the handle.
		/// </summary>
		public override bool Update()
		{
			return _shake != null;
		}

		public override void Pause()
		{
		}

		public override void Resume()
		{
		}
	}

	/// <summary>
	/// Element that plays nothing and is never active; it exists so a GameObject can be kept or
	/// destroyed according to the graphics-config range through the base IsGood.
	/// </summary>
	[System.Serializable]
	private class StaticFxElement : SimpleFxElement
	{
		[SerializeField]
		private GameObject _go;

		protected override Component GetInternalComponent()
		{
			// Hands the transform to the destroy behaviors, so they can reach the GameObject and
			// its children.
			return _go != null ? _go.transform : null;
		}

		protected override bool IsGoodInternal(string sGameObjectName)
		{
			return _go != null;
		}

		public override void Play(Transform t, bool loop)
		{
		}

		public override void Stop()
		{
		}

		public override bool Update()
		{
			return false;
		}

		public override void Pause()
		{
		}

		public override void Resume()
		{
		}
	}

	[SerializeField]
	private bool _loop;

	/// <summary>
	/// Set by StartFx and cleared by Update when no element reports activity; it gates per-frame
	/// polling, pause and resume handling, and repeated StartFx calls.
	/// </summary>
	private bool _playing;

	[SerializeField]
	private List<ParticleSystemInfo> _particleSystemsAtStart = new List<ParticleSystemInfo>();

	[SerializeField]
	private List<RandomAnimation> _animationsAtStart = new List<RandomAnimation>();

	[SerializeField]
	private List<RandomSound> _soundsAtStart = new List<RandomSound>();

	[SerializeField]
	private List<CameraShakeInfo> _cameraShakeAtStart = new List<CameraShakeInfo>();

	[SerializeField]
	private List<StaticFxElement> _staticElementAtStart = new List<StaticFxElement>();

	/// <summary>
	/// All valid elements from the five typed lists, in list order, built once in Awake.
	/// </summary>
	private List<SimpleFxElement> _elementsAtStart = new List<SimpleFxElement>();

	private void Awake()
	{
		InGameScene.PauseEvent += OnPause;
		InGameScene.ResumeEvent += OnResume;
		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
		// Null entries and entries rejected by IsGood are removed, so later loops need no null or
		// validity checks; rejection may also destroy the element's component.
		_particleSystemsAtStart.RemoveAll((ParticleSystemInfo p) => p == null || !p.IsGood(gameObject.name));
		_animationsAtStart.RemoveAll((RandomAnimation a) => a == null || !a.IsGood(gameObject.name));
		_soundsAtStart.RemoveAll((RandomSound s) => s == null || !s.IsGood(gameObject.name));
		_cameraShakeAtStart.RemoveAll((CameraShakeInfo c) => c == null || !c.IsGood(gameObject.name));
		_staticElementAtStart.RemoveAll((StaticFxElement s) => s == null || !s.IsGood(gameObject.name));
		// The typed lists stay in use afterwards for the particle-specific Finish calls.
		_elementsAtStart.AddRange(_particleSystemsAtStart.Cast<SimpleFxElement>());
		_elementsAtStart.AddRange(_animationsAtStart.Cast<SimpleFxElement>());
		_elementsAtStart.AddRange(_soundsAtStart.Cast<SimpleFxElement>());
		_elementsAtStart.AddRange(_cameraShakeAtStart.Cast<SimpleFxElement>());
		_elementsAtStart.AddRange(_staticElementAtStart.Cast<SimpleFxElement>());
		// Particle objects start hidden, so nothing shows before StartFx.
		foreach (ParticleSystemInfo particleSystemInfo in _particleSystemsAtStart)
		{
			particleSystemInfo.Finish();
		}
	}

	private void Update()
	{
		// Elements are not polled while the scene is paused, so the effect cannot finish during a
		// pause.
		if (!_playing || InGameScene.Paused)
		{
			return;
		}
		bool stillPlaying = false;
		foreach (SimpleFxElement element in _elementsAtStart)
		{
			// element.Update() is evaluated before the OR, so every element is still polled after
			// another one has reported activity.
			stillPlaying = (element.Update() || stillPlaying);
		}
		if (!stillPlaying)
		{
			_playing = false;
			foreach (ParticleSystemInfo particleSystemInfo in _particleSystemsAtStart)
			{
				particleSystemInfo.Finish();
			}
			// Raised once per run, after all elements have gone quiet.
			OnEndFxEvent();
		}
	}

	private void OnPause()
	{
		// Ignored unless playing, so elements that never played, such as an animation with no
		// chosen clip, are not touched.
		if (_playing)
		{
			foreach (SimpleFxElement element in _elementsAtStart)
			{
				element.Pause();
			}
		}
	}

	private void OnResume()
	{
		if (_playing)
		{
			foreach (SimpleFxElement element in _elementsAtStart)
			{
				element.Resume();
			}
		}
	}

	/// <summary>
	/// Drops all three static scene subscriptions so they no longer reference this object, then
	/// hands over to the inherited OnSceneWillExit.
	/// </summary>
	private void OnStartExitScene()
	{
		InGameScene.PauseEvent -= OnPause;
		InGameScene.ResumeEvent -= OnResume;
		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
		OnSceneWillExit();
	}

	/// <summary>
	/// A second StartFx while playing is ignored with a warning; elements restart only after Update
	/// has seen all of them finish.
	/// </summary>
	public override void StartFx()
	{
		if (_playing)
		{
			Debug.LogWarning("[SimpleFx] " + gameObject.name + " Already playing!");
			return;
		}
		_playing = true;
		foreach (SimpleFxElement element in _elementsAtStart)
		{
			element.Play(transform, _loop);
		}
		// An effect started during a pause is paused at once so it stays in step with the scene.
		if (InGameScene.Paused)
		{
			OnPause();
		}
	}

	/// <summary>
	/// Does not clear _playing; the effect ends through Update once every element reports inactive,
	/// which lets sound fade-outs complete.
	/// </summary>
	public override void StopFx()
	{
		foreach (SimpleFxElement element in _elementsAtStart)
		{
			element.Stop();
		}
	}
}
