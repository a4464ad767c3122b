/*
 * Plays positional sounds through pooled AudioSource objects. Awake registers the component with
 * InGameScene through a static accessor, and Instance resolves through that accessor, so it is
 * null before Awake and after OnDestroy. Start loads the stored volumes, starts the pool and
 * builds a per-clip volume map from the serialized list. PlaySoundAtPos takes a pooled object,
 * positions it, sets the clip, loop flag and scaled volume, and plays it. LateUpdate returns
 * sources that have stopped to the pool unless the scene is paused.
 */
using UnityEngine;
using System.Collections.Generic;

using Valbezo;
using Valbezo.Game;

[System.Serializable]
public class AudioParam
{
	/// <summary>
	/// Scales the sound volume per clip. For example 0.5 with a sound volume of 0.8 plays at 0.4.
	/// </summary>
	public float volumeModifier = 1f;
}

[System.Serializable]
public class AudioConfiguration
{
	public AudioClip audioClip = null;
	public AudioParam audioParam = null;
}

public class AudioManager : MonoBehaviour
{
	//Object Pools
	[SerializeField] private Pool		audioSourcePool	= null;
	
	[SerializeField] private List<AudioConfiguration> _audioConfig = null;
	/// <summary>
	/// Filled in Start with Add, so a duplicate or null clip in _audioConfig throws.
	/// </summary>
	private Dictionary<AudioClip,AudioParam> _audioConfigDic = new Dictionary<AudioClip, AudioParam>();
	private float _soundVolume = 1.0f;
	private float _musicVolume = 1.0f;
	
	/// <summary>
	/// Static, so it is shared by every AudioManager. OnDestroy dismisses it and clears it.
	/// </summary>
	private static InGameScene.InGameSceneAccessor _accessor = null;
	
	void OnDestroy()
	{
		_accessor.DismissAccessor();
		_accessor = null;
	}
	
	public static AudioManager Instance
	{
		get
		{
			if (_accessor == null)
				return null;
			return _accessor.InGameSceneInstance.AudioManagerInstance;
		}
	}

	void Awake()
	{
		_accessor = InGameScene.GetInGameSceneAccessor();
		_accessor.InGameSceneInstance.AudioManagerInstance = this;
	}
		
	void Start()
	{
		float value;
		bool success = UserSettings.Instance.GetStoredValue( EEnvDict.ENV_SETTINGS, "SoundVolume", out value );
		if( success )
		{
			_soundVolume = value;
		}
		success = UserSettings.Instance.GetStoredValue( EEnvDict.ENV_SETTINGS, "MusicVolume", out value );
		if( success )
		{
			_musicVolume = value;
		}
		audioSourcePool.Start(gameObject, Pool.DeactivateBasicFunction, Pool.ActivateBasicFunction, DisposeAudioSource);

		foreach( AudioConfiguration config in _audioConfig )
		{
			_audioConfigDic.Add( config.audioClip, config.audioParam );
		}
	}
	
	public AudioSource PlaySoundAtPos(List<AudioClip> clipList, Vector3 position)
	{
		if (clipList.Count > 0)
		{
			// The int overload of Random.Range excludes its upper bound, so every index from 0 to
			// Count-1 can be picked.
			return PlaySoundAtPos(clipList[Random.Range(0, clipList.Count)], position, false);
		}
		
		return null;
	}
	
	public AudioSource PlaySoundAtPos(List<AudioClip> clipList, Vector3 position, bool loop)
	{
		if (clipList.Count > 0)
		{
			return PlaySoundAtPos(clipList[Random.Range(0, clipList.Count)], position, loop);
		}
		
		return null;
	}	
	
	public AudioSource PlaySoundAtPos(AudioClip clip, Vector3 position, bool loop)
	{
		// Returns null when no pooled object is available, and no sound is played in that case.
		GameObject freeAudioSourceGO = audioSourcePool.GetInstance();
		
		if (freeAudioSourceGO)
		{
			AudioSource freeAudioSource = freeAudioSourceGO.GetComponent<AudioSource>();
			freeAudioSourceGO.transform.position = position;
			
			freeAudioSource.clip = clip;
			freeAudioSource.loop = loop;

			// Clips without a configured entry play at the plain sound volume.
			if( _audioConfigDic.ContainsKey(clip) )
			{
				freeAudioSource.volume = _audioConfigDic[clip].volumeModifier * _soundVolume;
			}
			else
			{
				freeAudioSource.volume = _soundVolume;
			}

			freeAudioSource.Play();
			
			return freeAudioSource;
		}

		return null;
	}	

	public AudioSource PlaySoundAtPos(AudioClip clip, Vector3 position)
	{
		return PlaySoundAtPos(clip, position, false);
	}	

	/// <summary>
	/// Passed to the pool as its dispose callback. It re-parents the object under this manager
	/// before deactivating it.
	/// </summary>
	void DisposeAudioSource(GameObject go)
	{
		go.transform.parent = gameObject.transform;

		Pool.DeactivateBasicFunction(go);
	}

	void LateUpdate()
	{
		// While paused, sources that have stopped are kept rather than reclaimed.
		if( !InGameScene.Paused )
		{
			audioSourcePool.DisposeAll(  delegate(GameObject p) {
				// Looping sources report isPlaying until they are stopped, so they stay out of the
				// pool.
				return p.GetComponent<AudioSource>().isPlaying == false;
				} );
		}
	}
	
}
