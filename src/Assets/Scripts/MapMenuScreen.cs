/*
 * Runs the mission map screen. It builds the map panel, sets each mission tile's state from saved
 * progress or the tutorial stage, and handles selecting and starting missions. onSwitchMiddle
 * sizes the background and calls EnableScreen, which resets the tiles, hides the start panel and
 * selects the current mission. Selecting a tile sets a slide speed, so Update pushes the start
 * panel out, rewrites its recap for the new tile at the hidden edge and slides it back in. A
 * second tap on the selected tile starts the mission through the briefing screen.
 */
using UnityEngine;
using System.Linq;
using System;


public class MapMenuScreen : MonoBehaviour {
    /// <summary>
    /// Minimum real-time seconds between bubble displays in onSwitchMiddle.
    /// </summary>
    private const float DelayBetweenAds = 300;

	[SerializeField] private UIPanel StartPanel;
	[SerializeField] private UIPanel SurvivalPanel;
	[SerializeField] private UIPanel NotYetAvailableSurvivalPanel;
	/// <summary>
	/// The shown x of the start panel; the hidden x sits 380 further right. The speed is positive
	/// when sliding out and negative when sliding in, and Update clamps the position between the
	/// two.
	/// </summary>
	private float _startPannelBaseXPosition;
	private float _startPannelHiddenXPosition;
	private float _movingStartPannelXSpeed = 0.0f;

	[SerializeField] private AbstractValbezoPopup _simpleTextPopupPrefab;

	[SerializeField] private UIPanel briefingScreen;

    [SerializeField]
    private DailyGift dailyGift;

	[SerializeField]
	private UIButton facebookButton;
    [SerializeField]
    private UIButton gmgButton;
    [SerializeField]
    private UIButton pocketChangeButton;

	private float _startPannelHiddenXDelta = 380;
	private float _movingStartBasePannelXSpeed = 2500;
	/// <summary>
	/// Static, so the selection is shared through SelectedTile; EnableScreen clears it.
	/// </summary>
	private static UIMapTile _selectedLevel = null;
	/// <summary>
	/// Set by SelectMission so the recap is rewritten once when the panel reaches the hidden edge,
	/// then cleared so the panel does not rewrite again.
	/// </summary>
	private bool _startPanelUpdateWhenHiddenAndReapear = true;

	/// <summary>
	/// Tints for the medals foreground: the first after an easy win only, the second once the hard
	/// mission is also won.
	/// </summary>
	private Color _startPanelEasyWonColor = new Color(150/255.0f, 202/255.0f, 1.0f);
	private Color _startPanelEliteWonColor = new Color(1.0f, 192.0f/255.0f, 0.0f);

	[SerializeField]
	private UIPanel _europeMap = null;
	[SerializeField]
	private UIPanel _russianMap = null;
	private UIPanel _currentMapPanel = null;

	[SerializeField]
	private TutoMenuManager _tutoMenuManager = null;

	public static event Action SceneIsReady;

	private bool _bStartLoading = false;

	private static MapMenuScreen _instance = null;
	public static MapMenuScreen Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Horizontal scale of the map background at 4:3 and at 16:9; SetDragBounds interpolates
	/// between them.
	/// </summary>
	[SerializeField]
	private int SizeTilesFor4_3 = 2430;

	[SerializeField]
	private int SizeTilesFor16_9 = 1980;

	void Awake()
	{
		// A later instance replaces this one without warning.
		_instance = this;

		_startPannelBaseXPosition = StartPanel.transform.localPosition.x;
		_startPannelHiddenXPosition = StartPanel.transform.localPosition.x + _startPannelHiddenXDelta;

		// The Russian map is used only when the build variable is exactly "true" and the language
		// is Russian; any other case gets the Europe map.
		if ( Valbezo.PlatformBridge.Instance.GetBuildConfigVariable("com.valbezo.russianmapavailable") == "true" && LocManager.GetCurrentLanguage() == LocManager.AvailableLanguages.Russian ) {
			_currentMapPanel = GameObject.Instantiate( _russianMap ) as UIPanel;
		}
		else {
			_currentMapPanel = GameObject.Instantiate( _europeMap ) as UIPanel;
		}
		// The clone is placed under this screen with unit scale and zero offset.
		_currentMapPanel.transform.parent = transform;
		_currentMapPanel.transform.localScale = Vector3.one;
		_currentMapPanel.transform.localPosition = Vector3.zero;
		_currentMapPanel.gameObject.SetActive( true );
	}

	public static UIMapTile SelectedTile
	{
		get { return _selectedLevel; }
	}

	void Update () 
	{
		// Slide start panel
		Vector3 pos = StartPanel.transform.localPosition;
		// Frame-rate independent slide: at 2500 units per second a 60 fps frame moves about 41.7
		// units, so the 380 unit trip takes about 0.15 s.
		pos.x = StartPanel.transform.localPosition.x + Time.deltaTime * _movingStartPannelXSpeed;


		if (pos.x >= _startPannelHiddenXPosition) 
		{
			// At the hidden edge, rewrite the recap for the selected tile and reverse the speed to
			// slide back in; with no selection the panel stays hidden.
			if (_startPanelUpdateWhenHiddenAndReapear && _selectedLevel != null) 
			{
				UpdateRecapPanel (_selectedLevel.LevelName, StartPanel);
				_movingStartPannelXSpeed = -_movingStartBasePannelXSpeed;
			}
			_startPanelUpdateWhenHiddenAndReapear = false;
		}

		// Whatever the speed, the clamp makes the panel rest at an edge.
		pos.x = Mathf.Clamp (pos.x, _startPannelBaseXPosition, _startPannelHiddenXPosition);

		StartPanel.transform.localPosition = pos;
	}

	private void UpdateRecapPanel(string levelName, UIPanel folderPanel)
	{
		#region Title

		Transform foundTransform = folderPanel.transform.Find ("Label_StartMission");
		if (foundTransform != null) 
		{
			UILabel missionNumberLabel = foundTransform.GetComponent<UILabel>();
			missionNumberLabel.KeyLoc = string.Empty;
			// The mission number is the 1-based index of levelName in mapInfos, so the third entry
			// shows 3; a name that is not found gives -1 from FindIndex, so 0 is shown.
			missionNumberLabel.text = LocManager.GetLocalisation("MapMenu_MissionName").Replace ("@Number@", (Array.FindIndex
			                                                                                                  (StaticGameData.mapInfos, (StaticGameData.MapInfo info) => {return info.mapName == levelName;}) + 1).ToString());
		}
		#endregion

		#region Medals
		// Display Medals
		bool winsEasyMapOnce = ScoreManager.MissionIsWon(levelName, WaveManager.EMission.E_MISSION_EASY);
		// Elite counts only if easy is also won, so a hard win alone gives no elite tint.
		bool winsEliteMapOnce = winsEasyMapOnce && ScoreManager.MissionIsWon(levelName, WaveManager.EMission.E_MISSION_HARD);

		// The panel must hold these MedalsRecap children; unlike Label_StartMission they are not
		// null-checked.
		folderPanel.transform.Find ("MedalsRecap/Sprite_ServiceCross").gameObject.SetActive
			(ScoreManager.HasEarnedMedal (levelName, ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS));

		folderPanel.transform.Find ("MedalsRecap/Sprite_ServiceStar").gameObject.SetActive
			(ScoreManager.HasEarnedMedal (levelName, ScoreManager.EMedal.E_MEDAL_SERVICE_STAR));

		folderPanel.transform.Find ("MedalsRecap/Sprite_SoldierMedal").gameObject.SetActive
			(ScoreManager.HasEarnedMedal (levelName, ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL));
		
		// Display background of the medals if won once
		Transform medalsRecapForeGroundTR = folderPanel.transform.Find ("MedalsRecap/SlicedSprite_ForeGround");
		// The medals foreground and background appear only after an easy win.
		medalsRecapForeGroundTR.gameObject.SetActive (winsEasyMapOnce);
		medalsRecapForeGroundTR.GetComponent<UISprite>().color = winsEliteMapOnce ? _startPanelEliteWonColor : _startPanelEasyWonColor;
		
		Transform medalsRecapBackGroundTR = folderPanel.transform.Find ("MedalsRecap/SlicedSprite_BackGround");
		medalsRecapBackGroundTR.gameObject.SetActive (winsEasyMapOnce);
		#endregion
	}

	private void ActivateOrNotAllMissionsByDefault()
	{		
		// Debug unlock needs BuildConfigVariables to exist, to contain the key and to hold exactly
		// "true".
		bool unlockAllLevels = BuildConfigVariables.Instance != null
			&& BuildConfigVariables.Instance.ContainsVariable("com.valbezo.game.debug.unlockAllLevels")
			&& BuildConfigVariables.Instance["com.valbezo.game.debug.unlockAllLevels"] == "true";

		// Both survival panels start hidden, and the branches below turn one of them on.
		SurvivalPanel.gameObject.SetActive(false);
		NotYetAvailableSurvivalPanel.gameObject.SetActive(false);

		// Every tile is set to Finished and the survival panel shows the last map's recap; the
		// tutorial checks are skipped.
		if( unlockAllLevels )
		{
			EnableAllMissions (UIMapTile.EMapTileState.Finished);
			SurvivalPanel.gameObject.SetActive(true);
			UpdateRecapPanel( StaticGameData.mapInfos.Last().mapName, SurvivalPanel );
			TopBannerScreenEvents.Instance.EnablePromosOffers( true );
			return;
		}

		// Map tutorial: all tiles closed, the first two shown as finished, Map_02b current, four
		// tabs disabled and promos off.
		if( TutoManager.ShouldDisplayTutoMap )
		{
			EnableAllMissions (UIMapTile.EMapTileState.Closed);

			// Put Mission_01 as Won		
			GetTileForMission("Map_01" ).CurrentState = UIMapTile.EMapTileState.FinishedButForcedClosed;

			// Put Mission_02a as Won		
			GetTileForMission("Map_02a" ).CurrentState = UIMapTile.EMapTileState.FinishedButForcedClosed;

			// Put Mission_02b as Current - next map after 02_a is successfully completed!	
			UIMapTile secondMap = GetTileForMission("Map_02b");
			secondMap.CurrentState = UIMapTile.EMapTileState.Current;		
			
			TabManager.Instance.DisableTabButtonByName( "Button_Weapons" );
			TabManager.Instance.DisableTabButtonByName( "Button_AirSupport" );
			TabManager.Instance.DisableTabButtonByName( "Button_Cup" );
			TabManager.Instance.DisableTabButtonByName( "Button_Option" );


			TopBannerScreenEvents.Instance.EnablePromosOffers( false );

			_tutoMenuManager.Activate();
			_tutoMenuManager.DisplayTuto( TutoMenuManager.ETuto.E_MAP );
			return;
		}


        // Upgrade tutorial: four missions finished and none current, so
        // CenterOnCurrentMissionAndSelectIt finds no tile and hides the invasion arrow.
        if (TutoManager.ShouldDisplayTutoUpgrade)
		{
			EnableAllMissions (UIMapTile.EMapTileState.Closed);

			// Put Mission_01 as Won		
			GetTileForMission("Map_01" ).CurrentState = UIMapTile.EMapTileState.FinishedButForcedClosed;

			// Put Mission_02a as Won		
			GetTileForMission("Map_02a" ).CurrentState = UIMapTile.EMapTileState.FinishedButForcedClosed;

			// Put Mission_02b as Won		
			GetTileForMission("Map_02b" ).CurrentState = UIMapTile.EMapTileState.FinishedButForcedClosed;

			// Put Mission_03a as Won		
			GetTileForMission("Map_03a" ).CurrentState = UIMapTile.EMapTileState.FinishedButForcedClosed;

			TabManager.Instance.DisableTabButtonByName( "Button_AirSupport" );
			TabManager.Instance.DisableTabButtonByName( "Button_Cup" );
			TabManager.Instance.DisableTabButtonByName( "Button_Option" );

			TopBannerScreenEvents.Instance.EnablePromosOffers( false );

			_tutoMenuManager.Activate();
			_tutoMenuManager.DisplayTuto( TutoMenuManager.ETuto.E_MAP_TO_WEAPON );
			return;
		}

		// This stage does not return: it clears the upgrade tutorial flag, shows the back-to-map
		// tip, re-enables the tabs and goes on to normal progress.
		if( TutoManager.ShouldDisplayTutoDoWhateverYouWant )
		{
			TutoManager.ShouldDisplayTutoUpgrade = false;
			_tutoMenuManager.DisplayTuto( TutoMenuManager.ETuto.E_BACK_TO_MAP );

			TabManager.Instance.EnableAllButtonsOnMap();
		}

        TopBannerScreenEvents.Instance.EnablePromosOffers(true);

        // Normal progress: every tile is closed first, then opened in mapInfos order.
        EnableAllMissions(UIMapTile.EMapTileState.Closed);

        int count = 1;
        // Each entry whose easy mission is saved as won becomes Finished, and the first one not
        // won becomes Current and ends the loop. Example: with the first two entries won, the
        // third is Current and later tiles stay Closed.
        foreach (StaticGameData.MapInfo info in StaticGameData.mapInfos)
        {
            bool wonEasyOnce = false;

            UIMapTile mapTileOfInfo = GetTileForMission(info.mapName);
            if (mapTileOfInfo != null) //found corresponding MapTile = "normal" mission
            {
                // The key is the map name followed by the enum member's name.
                if (Valbezo.Game.UserSettings.Instance.GetStoredValue(Valbezo.Game.EEnvDict.ENV_GLOBAL, info.mapName + WaveManager.EMission.E_MISSION_EASY, out wonEasyOnce) && wonEasyOnce)
                {
					// When the ninth entry (counted from 1) is won, the not-yet-available survival
					// panel is shown.
					if( count == 9 )
					{
						NotYetAvailableSurvivalPanel.gameObject.SetActive(true);
					}
                    mapTileOfInfo.CurrentState = UIMapTile.EMapTileState.Finished;
                }
                else
                {
                    mapTileOfInfo.CurrentState = UIMapTile.EMapTileState.Current;
                    break; //skip next levels
                }
            }
            else //mission not found = endless mission
            {
				NotYetAvailableSurvivalPanel.gameObject.SetActive(false);
				SurvivalPanel.gameObject.SetActive(true);
				UpdateRecapPanel( info.mapName, SurvivalPanel );
            }
			count++;
        }
    }

	private void EnableAllMissions( UIMapTile.EMapTileState state ) 
	{		
		UIMapTile[] tiles = GetComponentsInChildren<UIMapTile>();
		foreach (UIMapTile child in tiles)
		{
			child.CurrentState = state;
		}
	}

	private UIMapTile GetTileForMission( string mapName )
	{
		// Searches all child tiles on each call; returns null when no tile has that LevelName.
		return GetComponentsInChildren<UIMapTile>().ToList().Find( o=> o.LevelName == mapName );
	}

    //Get the current selectable mission
    private UIMapTile GetCurrentMissionTile()
    {
        // The first tile in Current state, or null when none is current.
        return GetComponentsInChildren<UIMapTile>().ToList().Where(o => o.CurrentState == UIMapTile.EMapTileState.Current).FirstOrDefault();
    }

	//calculate drag area
	void SetDragBounds()
	{
		UICamera cam = (UICamera)GameObject.FindObjectOfType(typeof(UICamera));
		UIRoot root = (UIRoot)GameObject.FindObjectOfType( typeof( UIRoot ) );
		int height = root.activeHeight;
		float aspectratio = cam.GetComponent<Camera>().aspect;

	
		foreach (UITiledSprite child in GetComponentsInChildren<UITiledSprite>())
		{
			if(child.name == "TiledSprite_MapBg")
			{
				//replace with ratio between 1.333 and 1.77
				float ratio = (aspectratio - 1.333f) / 0.44444f;
				float horizontalRatio = Mathf.Lerp (SizeTilesFor4_3, SizeTilesFor16_9, ratio );	
				child.transform.localScale = new Vector3(horizontalRatio,child.transform.localScale.y,child.transform.localScale.z);
			}
		}
	}

	void EnableScreen()
	{	
		NavigationManager.Instance.AskForBannerChangeState (NavigationManager.EBanner.TopBanner, true );
		NavigationManager.Instance.AskForBannerChangeState (NavigationManager.EBanner.BottomBanner, true );

		// Tile states must be set before CenterOnCurrentMissionAndSelectIt looks for the Current
		// tile.
		ActivateOrNotAllMissionsByDefault ();

		// Hide start panel
		Vector3 pos = StartPanel.transform.localPosition;
		// The panel starts at the hidden edge with outward speed and no pending rewrite, so it
		// stays hidden until a tile is selected.
		pos.x = _startPannelHiddenXPosition;
		StartPanel.transform.localPosition = pos;
		
		_movingStartPannelXSpeed = _movingStartBasePannelXSpeed;
		_startPanelUpdateWhenHiddenAndReapear = false;
		_selectedLevel = null;
		// Allows onStartGame again after coming back to the map.
		_bStartLoading = false;

		//select current mission	
		CenterOnCurrentMissionAndSelectIt ();
	}

	private void CenterOnCurrentMissionAndSelectIt()
	{
		UIMapTile tile = GetCurrentMissionTile();
		// Needs an ArrowInvasion child, which is put on the current tile or hidden when there is
		// none.
		GameObject arrowInvasion = GetComponentInChildren< ArrowInvasion >().gameObject;
		if (tile != null) {
			UIDraggablePanel scrollView = GetComponentInChildren<UIDraggablePanel>();
			
			Vector3 to = tile.transform.position;
			to.z = scrollView.transform.position.z;
			// Scrolls by the negated tile position, keeping the panel's z, then restricts the
			// panel to its bounds.
			scrollView.MoveAbsolute (-to);
			scrollView.RestrictWithinBounds (true);

			arrowInvasion.transform.position = tile.transform.position;
			arrowInvasion.SetActive(true);

			tile.FakePress();				
		} 
		else {
			arrowInvasion.SetActive(false);
		}	
	}

	void onSwitchStartExit()
	{
		Valbezo.Ads.Instance.HideBubbles ();
		_tutoMenuManager.HideTuto( TutoMenuManager.ETuto.E_MAP );
		_tutoMenuManager.HideTuto( TutoMenuManager.ETuto.E_MAP_TO_WEAPON );
		_tutoMenuManager.HideTuto( TutoMenuManager.ETuto.E_BACK_TO_MAP );

		this.facebookButton.gameObject.SetActive (false);
		this.gmgButton.gameObject.SetActive (false);
        this.pocketChangeButton.gameObject.SetActive(false);
	}

    private float timerCount = 0;

	void onSwitchMiddle()
	{
		SetDragBounds ();
		EnableScreen ();

		// Bubbles show at most once per 300 s of real time, so none appear in the first 300 s of
		// the run; each display also logs an analytics event.
		if (GraphConfigManagementBFF.BubbleOnMapScreen) {
            Debug.Log("[Ads] Show interstitial from back ingame : " + (Time.realtimeSinceStartup - timerCount));
            if ((Time.realtimeSinceStartup - timerCount) > DelayBetweenAds)
            {
                timerCount = Time.realtimeSinceStartup;
                Valbezo.Ads.Instance.ShowBubbles();
                Valbezo.Analytics.instance.LogEvent ("BubbleClick", new System.Collections.Generic.Dictionary<string, string>());
            }
        }

		if (!Facebook.Instance.IsEnabled ()) {
			this.facebookButton.gameObject.SetActive (false);
		}

        if (!Valbezo.PocketChange.instance.enabled)
        {
            this.pocketChangeButton.gameObject.SetActive(false);
        }
	}

	void onSwitchFinished()
	{
        // The daily gift popup appears only on the day's first visit and never over a tutorial
        // that is showing.
        if (!dailyGift.AlreadyCameThatDay())
        {
            if( _tutoMenuManager == null || !_tutoMenuManager.IsDisplayingTuto )
			{
           	 	NotificationsManager.AskForPopup(dailyGift, transform.parent.transform);
			}
        }

		Valbezo.Game.UserSettings.Instance.Synchronize();

		// Static event, so its listeners run on every arrival at the map.
		if (SceneIsReady != null) 
		{
			SceneIsReady();
		}

		TopBannerScreenEvents.CheckFacebookName ();

		Valbezo.Ads.Instance.CheckCoinsOnAds (WatchVideo.CallbackToSaveCoins);

        Valbezo.PocketChange.instance.DisplayReward();
	}

	public void SelectMission( UIMapTile tile )
	{
		// A second tap on the selected tile starts the mission instead of selecting it again.
		if ( _selectedLevel == tile  && _selectedLevel != null) 
		{
			onStartGame();
			return;
		}

		// Slide out and rewrite the recap for the new tile at the hidden edge.
		_startPanelUpdateWhenHiddenAndReapear = true;
		_movingStartPannelXSpeed = _movingStartBasePannelXSpeed;

		if (_selectedLevel != null) 
		{
			// Restores the previous tile: CurrentSelected goes back to Current and Selected goes
			// back to Finished.
			if( _selectedLevel.CurrentState == UIMapTile.EMapTileState.CurrentSelected )
			{
				_selectedLevel.CurrentState = UIMapTile.EMapTileState.Current;
			}
			else if( _selectedLevel.CurrentState == UIMapTile.EMapTileState.Selected )
			{
				_selectedLevel.CurrentState = UIMapTile.EMapTileState.Finished;
			}
			else
			{
				Debug.Log("[MapMenuScreen] should not be here..." );
			}
		}

		_selectedLevel = tile;

		// A Current tile becomes CurrentSelected; any other state becomes Selected and turns into
		// Finished when the tile is deselected.
		if( _selectedLevel.CurrentState == UIMapTile.EMapTileState.Current )
		{
			_selectedLevel.CurrentState = UIMapTile.EMapTileState.CurrentSelected;
		}
		else
		{
			_selectedLevel.CurrentState = UIMapTile.EMapTileState.Selected;
		}
	}

	private void UnselectMission()
	{
		// Slides out without a rewrite, so the panel stays hidden.
		_startPanelUpdateWhenHiddenAndReapear = false;
		_movingStartPannelXSpeed = _movingStartBasePannelXSpeed;
		
		if (_selectedLevel != null) 
		{
			if( _selectedLevel.CurrentState == UIMapTile.EMapTileState.CurrentSelected )
			{
				_selectedLevel.CurrentState = UIMapTile.EMapTileState.Current;
			}
			else if( _selectedLevel.CurrentState == UIMapTile.EMapTileState.Selected )
			{
				_selectedLevel.CurrentState = UIMapTile.EMapTileState.Finished;
			}
			else
			{
				Debug.Log("[MapMenuScreen] should not be here..." );
			}
		}
		_selectedLevel = null;
	}

	public void onStartGame()
	{
		// Blocks a second start while the switch to the briefing screen is under way; EnableScreen
		// clears the flag.
		if (_bStartLoading) 
		{
			return;
		}
		// Needs a selected tile; the second tap in SelectMission calls this with one set.
		MissionVariables.Instance.nextMap = _selectedLevel.LevelName;
		
		NavigationManager.LaunchSwitchStatic( GetComponent<UIPanel>(), briefingScreen, ETransitionType.FromBottom );
		_bStartLoading = true;
	}
	
	private void OnEndlessNotYetAvailable()
	{
		string[] param = new string[]{"EndlessRequirementsPopup_Title", "EndlessRequirementsPopup_Desc" };
		NotificationsManager.AskForPopup (_simpleTextPopupPrefab, transform.parent, param);
	}

	private void OnStartEndless()
	{
		if (_bStartLoading) 
		{
			return;
		}

		// Endless mode always uses the last mapInfos entry.
		MissionVariables.Instance.nextMap = StaticGameData.mapInfos.Last().mapName;
		NavigationManager.LaunchSwitchStatic( GetComponent<UIPanel>(), briefingScreen, ETransitionType.FromBottom );
		_bStartLoading = true;

		NavigationManager.SetActiveState (StartPanel.transform, false);
		this.facebookButton.gameObject.SetActive (false);
		this.gmgButton.gameObject.SetActive (false);
        this.pocketChangeButton.gameObject.SetActive(false);
	}

	private void OnGetMoreGameClick()
	{
		Valbezo.GetMoreGames.instance.DisplayGMG ();
		Valbezo.Analytics.instance.LogEvent ("GetMoreGamesClick", new System.Collections.Generic.Dictionary<string, string>());
	}
}
