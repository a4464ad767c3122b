/*
 * Scene object that plays the SimpleFx on its own GameObject together with a green fog fade. Awake
 * registers it on the shared scene accessor, and the static Instance property reads it back from
 * there. LaunchFx and StopFx guard playback with two flags. FogInfo saves the current
 * RenderSettings fog, blends to its configured colour and density over the arrival time, and on
 * Stop blends back and restores the original values.
 */
using UnityEngine;
using System;

public class RescueTeam : MonoBehaviour
{
	// private;

	private bool playing = false;
	private bool finishPlaying = false;
	[SerializeField]
	private FogInfo _fog = new FogInfo();

	// accesor;

	private static InGameScene.InGameSceneAccessor _accessor = null;

	void OnDestroy()
	{
		_accessor.DismissAccessor();
		_accessor = null;
	}

	// methods

	public static RescueTeam Instance
	{
		// Returns null before any instance has woken, or after OnDestroy has cleared the accessor.
		get { return _accessor == null ? null : _accessor.InGameSceneInstance.RescueTeamInstance; }
	}


	void Awake()
	{
		_accessor = InGameScene.GetInGameSceneAccessor();
		_accessor.InGameSceneInstance.RescueTeamInstance = this;
	}

	void Update()
	{
		this._fog.Update();
	}

	public void LaunchFx()
	{
		// A relaunch is refused while playing, and also after a stop that came mid-playback, until
		// the SimpleFx completion callback clears both flags.
		if (this.playing || this.finishPlaying)
		{
			Debug.LogError("[RescueTeam] Already playing fx!");
			return;
		}
		this.playing = true;
		this.finishPlaying = false;

		_fog.Play();
		this.GetComponent<SimpleFx>().StartFx(p =>
		{
			this.playing = false;
			this.finishPlaying = false;
		});
		Debug.Log("[RescueTeam] Launching fx.");
	}

	public void StopFx()
	{
		// finishPlaying becomes true only when the stop comes during playback, and stays true
		// until the FX callback runs.
		this.finishPlaying = this.playing;
		this.playing = false;

		_fog.Stop();
		this.GetComponent<SimpleFx>().StopFx();
		Debug.Log("[RescueTeam] Stopping fx.");
	}

	// internal;

	[System.Serializable]
	private class FogInfo
	{
		[SerializeField]
		private Color _fogColor = new Color(0, 1, 0, 1);

		[SerializeField]
		private float _fogDensity = 0.005f;

		[SerializeField]
		private float _arrivalDuration = 1;

		[SerializeField]
		private float _endDuration = 1;

		GameplayTimer _timer = new GameplayTimer();

		bool _arriving = false;
		bool _departing = false;

		Color _oldFogColor;
		float _oldFogDensity;
		private bool _oldFog;

		public FogInfo() { }

		public void Play()
		{
			_oldFog = RenderSettings.fog;
			// With fog off, the saved start is black at density 0, so the fog fades in from
			// nothing and fog is switched back off at the end of departure.
			if (!RenderSettings.fog)
			{
				RenderSettings.fog = true;
				_oldFogColor = Color.black;
				_oldFogDensity = 0;
			}
			else
			{
				_oldFogColor = RenderSettings.fogColor;
				_oldFogDensity = RenderSettings.fogDensity;
			}
			_arriving = true;
			_timer.Stop();
			_timer.TimerDuration = _arrivalDuration;
			_timer.StartTimer();
		}

		public void Stop()
		{
			_departing = true;
			_timer.Stop();
			_timer.TimerDuration = _endDuration;
			_timer.StartTimer();
		}

		/// <summary>
		/// Returns false only on the frame the departure finishes; RescueTeam.Update ignores the
		/// result.
		/// </summary>
		public bool Update()
		{
			_timer.Update();

			if (_arriving)
			{
				if (!_timer.inTimer)
				{
					RenderSettings.fogColor = _fogColor;
					RenderSettings.fogDensity = _fogDensity;
					_arriving = false;
				}
				else
				{
					// Mathf.Lerp clamps its factor to 0..1; starting from density 0, a timerRatio
					// of 0.5 gives 0.0025 with the default 0.005.
					RenderSettings.fogColor = Color.Lerp(_oldFogColor, _fogColor, _timer.timerRatio);
					RenderSettings.fogDensity = Mathf.Lerp(_oldFogDensity, _fogDensity, _timer.timerRatio);
				}
			}

			if (_departing)
			{
				if (!_timer.inTimer)
				{
					RenderSettings.fogColor = _oldFogColor;
					RenderSettings.fogDensity = _oldFogDensity;
					// The fog on/off flag is restored only once the departure blend is complete.
					RenderSettings.fog = _oldFog;
					_departing = false;
					return false;
				}
				else
				{
					RenderSettings.fogColor = Color.Lerp(_fogColor, _oldFogColor, _timer.timerRatio);
					RenderSettings.fogDensity = Mathf.Lerp(_fogDensity, _oldFogDensity, _timer.timerRatio);
				}
			}
			return true;
		}
	}
}
