/*
 * Plays the clips in audioFiles in order on the attached audio source and loops back to the first,
 * at the volume stored under MusicVolume, or 1.0 if none is stored.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour {

	public AudioClip[] audioFiles;
	private int songPlaying;

	// Use this for initialization
	void Start () {
		float volumeSave;
		bool b = Valbezo.Game.UserSettings.Instance.GetStoredValue (Valbezo.Game.EEnvDict.ENV_SETTINGS, "MusicVolume", out volumeSave);
		if(!b)
			volumeSave = 1.0f;

		this.audio.volume = volumeSave;

		if (audioFiles.Length == 0)
			return;
		this.audio.clip = audioFiles[0];
		this.audio.Play();
		songPlaying = 0;
	}
	
	// Update is called once per frame
	void Update () {
		if (audioFiles.Length == 0)
			return;
		if (!audio.isPlaying)
		{
			// When the last clip ends, playback wraps to index 0.
			if (this.audio.clip == audioFiles[audioFiles.Length-1])
			{
				this.audio.clip = audioFiles[0];
				songPlaying = 0;
			}
			else 
			{
				songPlaying ++;
				this.audio.clip=audioFiles[songPlaying];
			}
			this.audio.Play();
			
		}
	}
}
