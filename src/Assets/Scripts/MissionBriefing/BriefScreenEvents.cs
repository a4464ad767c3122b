/*
 * Runs the mission briefing screen for the level LevelName picks. When its panel switches in, Init
 * sets the buttons for three cases: in game, the tutorial's fake brief, or from the menu. It shows
 * which of the three medals the level has earned and fills its title, goal, description and easy
 * high score. It also resets the difficulty to easy. The easy and hard tabs swap their sprites and
 * store the chosen difficulty in MissionVariables; hard needs all three medals. Medal clicks open
 * a popup, and onStartGame either resumes the game or loads the level.
 */
using UnityEngine;
using Valbezo;

public class BriefScreenEvents : MonoBehaviour {

    public AbstractValbezoPopup medalPopup;
    public AbstractValbezoPopup simpleTextPopup;

    public GameObject playButton;
    public GameObject surrenderButton;
    public GameObject continueButton;
    public GameObject easyButton;
    public GameObject hardButton;

    public UILabel mapTitle;
    public UILabel highScoreCount;
    public UILabel missionTitle;
    public UILabel missionGoal;
    public UILabel missionDesc;

    private UISlicedSprite _serviceCross;
    private UISlicedSprite _serviceCrossNo;
    private UISlicedSprite _serviceStar;
    private UISlicedSprite _serviceStarNo;
    private UISlicedSprite _soldierMedal;
    private UISlicedSprite _soldierMedalNo;
    private bool _serviceStarWon;
    private bool _serviceCrossWon;
    private bool _soldierMedalWon;

    /// <summary>
    /// Counts the medals SetAlreadyWonMedal found won. Init resets it to zero first, so it ranges
    /// from 0 to 3 and gates OnHardClick.
    /// </summary>
    private int _medalCount;
    /// <summary>
    /// Map data for LevelName, set by Init and read by the medal popups.
    /// </summary>
    private StaticGameData.MapInfo _mapInfo;

    /// <summary>
    /// The next map once MissionVariables exists and is initialised, otherwise the level currently
    /// loaded.
    /// </summary>
    public string LevelName
    {
        get
        {
            return (MissionVariables.Instance != null && MissionVariables.Instance.Init) ? MissionVariables.Instance.nextMap : LoadingSceneManager.CurrentLevelName;
        }
    }

    void onSwitchFinished()
    {
    }

    void onSwitchMiddle()
    {
        Init();
    }

    /// <summary>
    /// True only while a TutoSecondMission tutorial runs and asks for its fake brief; the exact
    /// type comparison leaves out subclasses.
    /// </summary>
    private bool IsInFakeBrief
    {
        get
        {
            return TutoManager.Instance != null && TutoManager.Instance.GetType() == typeof(TutoSecondMission) && ((TutoSecondMission)TutoManager.Instance).DisplayFakeBrief;
        }
    }

    void Init()
    {
        _medalCount = 0;

        // In game, play reads Menu_Continue. Surrender shows unless the tutorial marks the mission
        // as not losable or the wave manager reports it finished.
        if (ValbezoGame.IsInGame() && !IsInFakeBrief)
        {
            playButton.SetActive(true);
            playButton.GetComponentInChildren<UILabel>().KeyLoc = "Menu_Continue";
            surrenderButton.SetActive(((TutoManager.Instance == null || !TutoManager.Instance.MissionIsNotLoosable) && !WaveManager.Instance.MissionIsFinished));
        }
        else if (ValbezoGame.IsInGame() && IsInFakeBrief)
        {
            surrenderButton.SetActive(false);
            playButton.SetActive(true);
            missionTitle.KeyLoc = "Briefing";
            continueButton.SetActive(false);
        }
        else
        {
            // From the menu, the brief tutorial may show, surrender is hidden and the bottom
            // banner is asked to change state with false.
            if (TutoManager.ShouldDisplayTutoMap)
                TutoMenuManager.Instance.DisplayTuto(TutoMenuManager.ETuto.E_BRIEF);
            surrenderButton.SetActive(false);
            playButton.SetActive(true);
            NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, false);
        }

        //read informations
        UISlicedSprite[] sprites = GetComponentsInChildren<UISlicedSprite>();
        // Finds the medal sprites by object name. This must come before the medal loop below,
        // which writes to all six fields.
        for (int i = 0; i < sprites.Length; ++i)
        {
            if (sprites[i].name.Equals("SlicedSprite_ServiceCross"))
            {
                _serviceCross = sprites[i];
                _serviceCross.enabled = false;
            }
            else if (sprites[i].name.Equals("SlicedSprite_ServiceCrossNo"))
            {
                _serviceCrossNo = sprites[i];
                _serviceCrossNo.enabled = true;
            }
            else if (sprites[i].name.Equals("SlicedSprite_ServiceStar"))
            {
                _serviceStar = sprites[i];
                _serviceStar.enabled = false;
            }
            else if (sprites[i].name.Equals("SlicedSprite_ServiceStarNo"))
            {
                _serviceStarNo = sprites[i];
            }
            else if (sprites[i].name.Equals("SlicedSprite_SoldierMedal"))
            {
                _soldierMedal = sprites[i];
                _soldierMedal.enabled = false;
            }
            else if (sprites[i].name.Equals("SlicedSprite_SoldierMedalNo"))
            {
                _soldierMedalNo = sprites[i];
                _soldierMedalNo.enabled = true;
            }
        }

        // Asks ScoreManager about each medal of LevelName in turn; each medal won raises
        // _medalCount.
        foreach(ScoreManager.EMedal medal in System.Enum.GetValues(typeof(ScoreManager.EMedal)))
            SetAlreadyWonMedal(medal, ScoreManager.HasEarnedMedal(LevelName, medal));

        mapTitle.KeyLoc = LevelName + "_Title";
        missionDesc.KeyLoc = LevelName + "_Desc";
        missionGoal.KeyLoc = LevelName + "_Goal";

        // A high score of zero or less shows as ---. The easy tab is drawn on at depth 121 and the
        // hard tab off at depth 1, which is the state SwitchTab expects.
        int highScore = ScoreManager.HighScore(LevelName, WaveManager.EMission.E_MISSION_EASY);
        highScoreCount.text = (highScore > 0) ? highScore.ToString() : "---";
        MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_EASY;
        if (easyButton.GetComponentInChildren<UISprite>() != null)
        {
            easyButton.GetComponentInChildren<UISprite>().spriteName = "BriefingMenu_TabOn";
            easyButton.GetComponentInChildren<UISprite>().depth = 121;
        }
        if (hardButton.GetComponentInChildren<UISprite>() != null)
        {
            hardButton.GetComponentInChildren<UISprite>().spriteName = "BriefingMenu_TabOff";
            hardButton.GetComponentInChildren<UISprite>().depth = 1;
        }
        
        // An unknown level name is logged and falls back to the first map info, so the medal
        // popups still get amounts.
        if(!StaticGameData.mapInfoByMapName.ContainsKey(LevelName))
        {
            Debug.LogError("Unknown Level name in brief screen \"" + LevelName + "\"");
            _mapInfo = StaticGameData.mapInfos[0];
        }
        else
        {
            _mapInfo = StaticGameData.mapInfoByMapName[LevelName];
        }

        // In game both difficulty tabs are hidden.
        if (ValbezoGame.IsInGame())
        {
            hardButton.gameObject.SetActive(false);
            easyButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Counts the medal when it is won, and shows either its won or its not-won sprite. Values
    /// other than the three known medals are ignored. It needs the sprites that Init found.
    /// </summary>
    public void SetAlreadyWonMedal(ScoreManager.EMedal medal, bool won)
    {
        switch (medal)
        {
            case ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS:
                if(won)
                {
						_medalCount++;
                }
                _serviceCrossWon = won;
                _serviceCross.enabled = won;
                _serviceCrossNo.enabled = !won;
                break;
            case ScoreManager.EMedal.E_MEDAL_SERVICE_STAR:
                if(won)
                {
						_medalCount++;
                }
                _serviceStarWon = won;
                _serviceStar.enabled = won;
                _serviceStarNo.enabled = !won;
                break;
            case ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL:
                 if(won)
                 {
						_medalCount++;
                 }
                 _soldierMedalWon = won;
                 _soldierMedal.enabled = won;
                 _soldierMedalNo.enabled = !won;
                 break;
            default:
                break;
        }
    }

    /// <summary>
    /// Swaps sprite name and depth between the two tabs. Since it only toggles, callers return
    /// early when the chosen difficulty is already set; otherwise the tabs would fall out of step
    /// with nextMission.
    /// </summary>
    private void SwitchTab()
    {
        string sprite = easyButton.GetComponentInChildren<UISprite>().spriteName;
        int depth = easyButton.GetComponentInChildren<UISprite>().depth;
        easyButton.GetComponentInChildren<UISprite>().spriteName = hardButton.GetComponentInChildren<UISprite>().spriteName;
        easyButton.GetComponentInChildren<UISprite>().depth = hardButton.GetComponentInChildren<UISprite>().depth;
        hardButton.GetComponentInChildren<UISprite>().spriteName = sprite;
        hardButton.GetComponentInChildren<UISprite>().depth = depth;
    }
    
    /// <summary>
    /// Does nothing when easy is already selected; otherwise it shows the easy high score and marks
    /// easy as chosen.
    /// </summary>
    public void OnEasyClick()
    {
        if (MissionVariables.Instance.nextMission == WaveManager.EMission.E_MISSION_EASY)
            return;
        
        int highScore = ScoreManager.HighScore(LevelName, WaveManager.EMission.E_MISSION_EASY);
        highScoreCount.text = (highScore > 0) ? highScore.ToString() : "---";
        MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_EASY;
        SwitchTab();
    }

    public void OnHardClick()
    {
				// Hard needs all three medals. With fewer, a requirements popup is asked for
				// unless another popup is showing, and the difficulty stays as it is.
				if(_medalCount < 3)
				{
					if (!NotificationsManager.DisplayingPopup)
					{
						string[] param = new string[] { "HardRequirementsPopup_Title", "HardRequirementsPopup_Desc" };
						NotificationsManager.AskForPopup(simpleTextPopup, transform.parent.transform, param);
					}
					    return;
				}

        if (MissionVariables.Instance.nextMission == WaveManager.EMission.E_MISSION_HARD)
            return;

        int highScore = ScoreManager.HighScore(LevelName, WaveManager.EMission.E_MISSION_HARD);
        highScoreCount.text = (highScore > 0) ? highScore.ToString() : "---";
        MissionVariables.Instance.nextMission = WaveManager.EMission.E_MISSION_HARD;
        SwitchTab();
    }

    /// <summary>
    /// The popup parameters are, in order, title key, description key, medal name, True or False
    /// for whether LevelName has earned it, and the amount from the map info.
    /// </summary>
    public void OnServiceCrossClick()
    {
        string[] param = new string[5];
        param[0] = "MedalEnemies_Title";
        param[1] = "MedalEnemies_Description";
        param[2] = ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS.ToString();
        param[3] = ScoreManager.HasEarnedMedal(LevelName, ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS).ToString();
        param[4] = _mapInfo.serviceCrossAmount.ToString();
        NotificationsManager.AskForPopup(medalPopup, transform.parent.transform, param);
    }

    public void OnServiceStarClick()
    {
        string[] param = new string[5];
        param[0] = "MedalScore_Title";
        param[1] = "MedalScore_Description";
        param[2] = ScoreManager.EMedal.E_MEDAL_SERVICE_STAR.ToString();
        param[3] = ScoreManager.HasEarnedMedal(LevelName, ScoreManager.EMedal.E_MEDAL_SERVICE_STAR).ToString();
        param[4] = _mapInfo.serviceStarAmount.ToString();
        NotificationsManager.AskForPopup(medalPopup, transform.parent.transform, param);
    }

    public void OnSoldierMedalClick()
    {
        // Levels whose name contains Endless or endless show the map's amount directly. Others
        // show floor((1000 - amount) * 0.1): an amount of 750 gives 25.
        bool endless = LevelName.Contains("Endless") || LevelName.Contains("endless");
        string[] param = new string[5];
        param[0] = "MedalBunker_Title";
        param[1] = endless ? "MedalBunker_Description_Survival" : "MedalBunker_Description";
        param[2] = ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL.ToString();
        param[3] = ScoreManager.HasEarnedMedal(LevelName, ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL).ToString();
        param[4] = endless ? _mapInfo.soldierMedalAmount.ToString() : Mathf.FloorToInt((1000 - _mapInfo.soldierMedalAmount) * 0.1f).ToString();
        NotificationsManager.AskForPopup(medalPopup, transform.parent.transform, param);
    }

    /// <summary>
    /// In game the panel switches away from the top, and the fake brief switches away to the right.
    /// Otherwise the level is loaded, after the brief tutorial is hidden if the tutorial map is
    /// showing.
    /// </summary>
    public void onStartGame()
    {
        if (ValbezoGame.IsInGame() && !IsInFakeBrief)
        {
            NavigationManager.LaunchSwitchStatic(gameObject.GetComponent<UIPanel>(), null, ETransitionType.FromTop);
        }
        else if (IsInFakeBrief)
        {
            NavigationManager.LaunchSwitchStatic(gameObject.GetComponent<UIPanel>(), null, ETransitionType.FromRight);
        }
        else if (TutoManager.ShouldDisplayTutoMap)
        {
            TutoMenuManager.Instance.HideTuto(TutoMenuManager.ETuto.E_BRIEF);
            LoadingSceneManager.StartLoadingLevel(LevelName);
        }
        else
        {
            LoadingSceneManager.StartLoadingLevel(LevelName);
        }    
    }

    /// <summary>
    /// Only hides the brief tutorial, and only when the tutorial map is showing.
    /// </summary>
    private void OnBackClick()
    {
        if(TutoManager.ShouldDisplayTutoMap)
            TutoMenuManager.Instance.HideTuto(TutoMenuManager.ETuto.E_BRIEF);
    }
}
