/*
 * Holds handlers that each take an object[] of arguments and trigger development actions. These
 * include forcing a language, saving, restoring or wiping user settings, showing popups, calling
 * achievement, leaderboard and cloud-save entry points, changing resolution and disabling UI
 * panels. Most handlers read args[0] as a command string, so an empty array throws.
 * ShowGraphicInfo flips a private flag, and OnGUI reads that flag on every GUI pass to draw a
 * device and graphics-configuration overlay.
 */
using UnityEngine;
using Valbezo.Game;
using System.Text.RegularExpressions;

public class DebugConsoleUtils : MonoBehaviour 
{
	/// <summary>
	/// These are serialized scene references; AskForPopup takes the AbstractValbezoPopup component
	/// from them.
	/// </summary>
	public MonoBehaviour Popup1;
	public MonoBehaviour Popup2;
	public MonoBehaviour PopupParent;
	public MonoBehaviour PopupMoney;
	
    /// <summary>
    /// Written only by ShowGraphicInfo and read by OnGUI.
    /// </summary>
    private bool _bShowGraphInfo = false;
    
	/// <summary>
	/// Only exact lowercase codes such as "fre" or "eng" match; any other text leaves the current
	/// language unchanged.
	/// </summary>
	public void  SwitchLang( object[] args  ) 
	{
		string languageSuffix= args[0].ToString();

		if (languageSuffix == "fre") 
		{
			LocManager.ForceCurrentLanguage(LocManager.AvailableLanguages.French, true);
		} 
		else if (languageSuffix == "ita") 
		{
			LocManager.ForceCurrentLanguage(LocManager.AvailableLanguages.Italian, true);
		} 
		else if (languageSuffix == "spa") 
		{
			LocManager.ForceCurrentLanguage(LocManager.AvailableLanguages.Spanish, true);
		} 
		else if (languageSuffix == "ger") 
		{
			LocManager.ForceCurrentLanguage(LocManager.AvailableLanguages.German, true);
		} 
		else if (languageSuffix == "eng" ) 
		{
			LocManager.ForceCurrentLanguage(LocManager.AvailableLanguages.English, true);
		}
	}

	public void SaveGame( object[] args )
	{
		UserSettings.Instance.Synchronize();
	}

	public void LoadGame( object[] args )
	{
		UserSettings.Instance.Restore();
	}

	public void DeleteSaveFile( object[] args )
	{
		UserSettingsSerialization.CleanSave();
	}

	/// <summary>
	/// Writes a test Vector3 and a test bool under ENV_DEFAULT, then reads the vector back and logs
	/// it as a round-trip check.
	/// </summary>
	public void SetRandomValues( object[] args )
	{
		UserSettings.Instance.SetStoredValue(EEnvDict.ENV_DEFAULT, "Vect", new Vector3(10f,15f,20f));
		UserSettings.Instance.SetStoredValue(EEnvDict.ENV_DEFAULT, "booltest", true );

		Vector3 vec = new Vector3(0f, 0f, 0f);

		UserSettings.Instance.GetStoredValue(EEnvDict.ENV_DEFAULT, "Vect", ref vec );
		Debug.Log("vec " + vec.ToString() );
	}

	/// <summary>
	/// Reads back the keys that SetRandomValues writes. vec is zeroed first because GetStoredValue
	/// takes it by ref.
	/// </summary>
	public void DisplayValues( object[] args )
	{
		Vector3 vec = new Vector3(0f, 0f, 0f);
		
		UserSettings.Instance.GetStoredValue(EEnvDict.ENV_DEFAULT, "Vect", ref vec );
		Debug.Log("vec " + vec.ToString() );
		
		bool boolTest = false;
		UserSettings.Instance.GetStoredValue(EEnvDict.ENV_DEFAULT, "booltest",out boolTest );
		Debug.Log("booltest " + boolTest);
	}

	/// <summary>
	/// Each popup is anchored to the AnchorCenter found under the main UI camera. Popup2 passes a
	/// single string argument, and PopupMoney passes null arguments plus true as the extra flag. An
	/// unmatched name does nothing.
	/// </summary>
	public void AskForPopup( object[] args )
	{
		string popupName = args[0].ToString();
		if( popupName == "Popup1" && Popup1 )
		{
			NotificationsManager.AskForPopup(Popup1.GetComponent<AbstractValbezoPopup>(), UICamera.mainCamera.GetComponentInChildren<AnchorCenter>().transform );
		}
		else if( popupName == "Popup2" )
		{
			object[] arguments = {"testarguments"};
			NotificationsManager.AskForPopup(Popup2.GetComponent<AbstractValbezoPopup>(), UICamera.mainCamera.GetComponentInChildren<AnchorCenter>().transform, arguments );
		}
		else if( popupName == "PopupMoney" )
		{
			NotificationsManager.AskForPopup(PopupMoney.GetComponent<AbstractValbezoPopup>(), UICamera.mainCamera.GetComponentInChildren<AnchorCenter>().transform, null, true );
		}
	}

	/// <summary>
	/// args[1] is parsed as an int and cast to the achievement or leaderboard enum, so every action
	/// needs a numeric second argument, even those that ignore it. int.Parse throws on non-numeric
	/// text.
	/// </summary>
	public void TestGameCenter( object[] args )
	{
		string actionName = args[0].ToString();
		int val =  int.Parse( args[1].ToString() );
		if( actionName == "GetAchievements" )
			Valbezo.AchievementsLeaderboards.instance.IsAchievementUnlock((Valbezo.E_ACHIEVEMENTS)val);
		else if( actionName == "UnlockAchievements" )
			Valbezo.AchievementsLeaderboards.instance.UnlockAchievements((Valbezo.E_ACHIEVEMENTS)val);
		else if( actionName == "SetHighScore" )
			Valbezo.AchievementsLeaderboards.instance.SetHighScore((Valbezo.E_LEADERBOARDS)val, 9999 );
		else if( actionName == "Init" )
			Valbezo.AchievementsLeaderboards.instance.Initialize();
		else if( actionName == "OpenGameCenter" )
			Valbezo.AchievementsLeaderboards.instance.OpenGameCenter();
	}

	public void SetResolution(object[] args)
	{
		string resolution = args[0].ToString();
		// The pattern is anchored and accepts empty digit runs, so "x" matches. Its empty groups
		// then fail TryParse and set valid to false. For example "1280x720" yields resX 1280 and
		// resY 720 and switches to fullscreen at that size.
		Regex resolutionRegex = new Regex("^(?<x>[0-9]*)x(?<y>[0-9]*)$");
		Match m =  resolutionRegex.Match(resolution);
		int resX = 0;
		int resY = 0;
		bool valid = true;
		// &= on bools does not short-circuit, so every check runs. On a failed match the group
		// values are empty strings, which TryParse rejects.
		valid &= m.Success;	
		valid &= m.Groups["x"].Success;
		valid &= m.Groups["y"].Success;
		valid &= int.TryParse(m.Groups["x"].Value, out resX);
		valid &= int.TryParse(m.Groups["y"].Value, out resY);
		if( valid )
		{
			Screen.SetResolution( resX, resY, true );
		}
		else
		{
			Debug.LogError("Could not parse resolution from argument: " + resolution );
		}
	}

	/// <summary>
	/// Disables, rather than destroys, every UIPanel whose GameObject name equals the argument
	/// exactly, so several panels may be affected at once.
	/// </summary>
	public void RemoveUIPanel( object[] args )
	{
		string panelName = args[0].ToString();
		foreach( UIPanel panel in FindObjectsOfType(typeof(UIPanel)) )
		{
			if( panel.name == panelName )
			{
				panel.enabled = false;
			}
		}
	}

	/// <summary>
	/// Flips the border-icon flag on the HUDInGameOnScreenIcons component attached to the
	/// HUDInGameBFFControl instance.
	/// </summary>
	public void ToggleBorderIcons()
	{
		HUDInGameOnScreenIcons icons = HUDInGameBFFControl.Instance.GetComponent<HUDInGameOnScreenIcons>();
		icons.DisplayBorderIcons = !icons.DisplayBorderIcons;
	}

	/// <summary>
	/// Dispatches like TestGameCenter, but reads only args[0].
	/// </summary>
	public void TestClouds( object[] args )
	{
		string actionName = args[0].ToString();

		if( actionName == "Init" )
			Valbezo.DistantSaveCloud.Instance.Initialize();
		else if( actionName == "CheckAccess" )
			Valbezo.DistantSaveCloud.Instance.CheckAccess();
		else if( actionName == "SendSave" )
			Valbezo.DistantSaveCloud.Instance.SendDistantSave();
		else if( actionName == "GetSave" )
			Valbezo.DistantSaveCloud.Instance.GetDistantSave();
	}
	
    public void ShowGraphicInfo()
    {
        _bShowGraphInfo = !_bShowGraphInfo;
    }

    /// <summary>
    /// Draws only while the flag is set. The five labels sit 15 pixels apart from y 10 to 70 in
    /// 80-pixel-wide, right-aligned rects placed 90 pixels from the right edge.
    /// </summary>
    void OnGUI()
    {
        if (_bShowGraphInfo)
        {
            int graphiclevel = SystemInfo.graphicsShaderLevel;
            int graphicPixelFillRate = SystemInfo.graphicsPixelFillrate;
            int graphicMemorySize = SystemInfo.graphicsMemorySize;
            int processCount = SystemInfo.processorCount;
            
            GUI.color = Color.red; //This will change the color
            GUI.backgroundColor = Color.black; //This will change the background color
            GUI.contentColor = Color.red; //This will change the color of any content (e.g Label's text)
            // A full-width black box from y 40, 80 pixels tall, sits behind the lower labels.
            GUI.Box(new Rect(0, 40, Screen.width, 80), string.Empty);
            GUIStyle customStyle = new GUIStyle();
            customStyle.normal.textColor = Color.red;
            customStyle.fontSize = 15;
            customStyle.alignment = TextAnchor.MiddleRight; 
            customStyle.fontStyle = FontStyle.Bold;
            Rect posInfo = new Rect(Screen.width - 90, 10, 80, 80);
            GUI.Label(posInfo, "Model : " + SystemInfo.deviceModel + " GraphProc : "+SystemInfo.graphicsDeviceName, customStyle);

            posInfo = new Rect(Screen.width - 90, 25, 80, 80);
            GUI.Label(posInfo, "Current GraphConfig : " +  Valbezo.PlatformBridge.Instance.GraphConfigUsed, customStyle);

            posInfo = new Rect(Screen.width - 90, 40, 80, 80);
            // The auto graphics configuration is recomputed on every GUI event while the overlay
            // is shown.
            GUI.Label(posInfo, "Config Auto : " +  Valbezo.PlatformBridge.Instance.ComputeConfigGraphAuto(false), customStyle);

            posInfo = new Rect(Screen.width - 90, 55, 80, 80);
            GUI.Label(posInfo, "shaderlevel: " + graphiclevel + " fillrate "+graphicPixelFillRate+" vram "+graphicMemorySize +" cpus "+processCount, customStyle);


            posInfo = new Rect(Screen.width - 90, 70 , 80, 80);
            GUI.Label(posInfo, "ScreenRes: " + Screen.width + " X " + Screen.height , customStyle);
        }
    }
}
