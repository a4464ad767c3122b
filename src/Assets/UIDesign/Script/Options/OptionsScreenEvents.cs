/*
 * Handles UI messages from the options screen. Volume sliders store their value in UserSettings
 * and apply it to NGUI sound or to the UI camera's music AudioSource, ignoring changes while a
 * screen transition runs. The quality slider maps its position onto a ConfigList value. Other
 * handlers toggle the HUD side and the Android notification registration, and settings are
 * synchronized whenever the screen is disabled.
 */
using System;
using Valbezo;
using Valbezo.Game;
using UnityEngine;

/// <summary>
/// Options screen events.
/// </summary>
public class OptionsScreenEvents : MonoBehaviour
{
	#region private
	[SerializeField]
	UISlider 	MusicSlide;
	[SerializeField]
	UISlider 	SoundSlide;
	[SerializeField]
	UISlider 	_QualitySlide;
	[SerializeField]
	Color		 disabledColor;
	[SerializeField]
	UILabel 	 HUDOrientControlText;
	
	[SerializeField]
	UILabel		_QualityText;

	[SerializeField]
	UILabel     _androidNotificationLabel;
	
	[SerializeField]
	float		_plusMinusDelta = 0.05f;

	bool _androidNotificationState = true;

	/// <summary>
	/// A slider at exactly 0 goes to 0.5; any other value goes to 0.
	/// </summary>
	void ToggleSound(UISlider slider)
	{
		if (slider.sliderValue.Equals(0.0f))
		{
            slider.sliderValue = 0.5f;
        }
        else
		{
            slider.sliderValue = 0.0f;
        }
    }
	
	void OnMusicOffClick()
	{
		ToggleSound(MusicSlide);
	}
	
	void OnMusicMinusClick()
	{
		MusicSlide.sliderValue -= _plusMinusDelta;
	}
	
	void OnMusicPlusClick()
	{
		MusicSlide.sliderValue += _plusMinusDelta;
	}
	
	void OnSoundOffClick()
	{
		ToggleSound(SoundSlide);
	}

	void OnSoundPlusClick()
	{
		SoundSlide.sliderValue += _plusMinusDelta;
	}
	
	void OnSoundMinusClick()
	{
		SoundSlide.sliderValue -= _plusMinusDelta;
	}
	
	/// <summary>
	/// Moves the slider by one quality level: with four ConfigList values each click adds 0.25.
	/// </summary>
	void OnQualityPlusClick()
	{
		int divider = System.Enum.GetValues(typeof(ConfigList)).Length;
		_QualitySlide.sliderValue += (1.0f/divider);
	}
	void OnQualityMinusClick()
	{
		int divider = System.Enum.GetValues(typeof(ConfigList)).Length;
		_QualitySlide.sliderValue -= (1.0f/divider);
	}
	
	/// <summary>
	/// Index = (int)((newval - 0.0001) * numberOfSteps). The small offset keeps newval 1 in range:
	/// 1 times 4 steps would give index 4, while 0.9999 times 4 truncates to 3. Newval 0 gives
	/// -0.0004, which truncates toward zero to 0. The label key is one-based, e.g. index 1 gives
	/// OptionsMenu_Quality_2. The int[] cast needs ConfigList to have an int underlying type.
	/// </summary>
	void OnSliderQualityChange(float newval)
	{
		int newGraph = (int)((newval - 0.0001) * _QualitySlide.numberOfSteps);
		//Phone graphs are in order of the more efficient to heavy
		ConfigList graph = (ConfigList) ((int[])Enum.GetValues(typeof(ConfigList)) )[newGraph];
			
		UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "QualitySettings", graph.ToString());
		PlatformBridge.Instance.GraphConfigUsed = graph;
		
		_QualityText.KeyLoc = "OptionsMenu_Quality_"+(newGraph+1);
	}
	
	/// <summary>
	/// Values arriving during a screen transition are neither stored nor applied.
	/// </summary>
	void OnSliderSoundChange(float newval)
	{
		if (NavigationManager.IsSwitching)
			return;
		
		UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "SoundVolume", newval);
		NGUITools.soundVolume = newval;
	}
	
	void OnSliderMusicChange(float newval)
	{
		if (NavigationManager.IsSwitching)
			return;
		
		UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "MusicVolume", newval);
		NavigationManager.Instance.gameObject.GetComponentInChildren<UICamera>().GetComponent<AudioSource>().volume = newval;
	}

	/// <summary>
	/// Sent by NavigationManager when this screen finishes switching in; re-registers notifications
	/// with the current state and shows the bottom banner.
	/// </summary>
	void onSwitchFinished()
	{
		//Update the notifications Button state
		UpdateNotificationButton();

		NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, true);
	}

	/// <summary>
	/// Runs on any disable, including when NavigationManager deactivates this screen, persisting
	/// the settings written while it was shown.
	/// </summary>
	void OnDisable()
	{
		UserSettings.Instance.Synchronize();
	}
	
	/// <summary>
	/// A stored Left becomes Right; any other stored value, or none at all, becomes Left.
	/// </summary>
	void onClickHudControl()
	{
		string currentPosition;
		
		if (UserSettings.Instance.GetStoredValue(EEnvDict.ENV_SETTINGS, "ScreenControl", out currentPosition))
		{
			if (currentPosition == "Left")
			{
				UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "ScreenControl", "Right");
				UpdateScreenControlsprite("Right");
			}
			else
			{
				UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "ScreenControl", "Left");
				UpdateScreenControlsprite("Left");
			}
		}
		else
		{
				UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "ScreenControl", "Left");
				UpdateScreenControlsprite("Left");
		}
	}
	
	void UpdateScreenControlsprite(string newvalue)
	{
		if (newvalue == "Right")
			HUDOrientControlText.KeyLoc = "OptionsMenu_InterfacePosition_Right";
		else
			HUDOrientControlText.KeyLoc = "OptionsMenu_InterfacePosition_Left";
	}
	
	/// <summary>
	/// Opens a mailto link with a preset subject in the platform mail client.
	/// </summary>
	void OnSupportGARTAROClick()
	{
		Application.OpenURL("mailto:customersupport@publisher.example?subject=Hills%20of%20Glory%203D%20Android");
	}

	//NOTIFICATION STUFF
	void OnNotificationClick()
	{
		_androidNotificationState = !_androidNotificationState;

		UpdateNotificationButton();
	}

	/// <summary>
	/// Pushes the current state to the GoogleCloudMessaging registration and to UserSettings, then
	/// updates the label; _androidNotificationState starts true on each instance.
	/// </summary>
	void UpdateNotificationButton()
	{
		GoogleCloudMessaging.Instance.Register(_androidNotificationState);
	
		UserSettings.Instance.SetStoredValue(EEnvDict.ENV_SETTINGS, "AndroidNotification", _androidNotificationState);
	
		if (_androidNotificationState)
			_androidNotificationLabel.KeyLoc = "OptionsMenu_On";
		else
			_androidNotificationLabel.KeyLoc = "OptionsMenu_Off";
	}
	#endregion
}
