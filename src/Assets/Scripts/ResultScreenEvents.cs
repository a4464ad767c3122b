/*
 * Drives the end-of-mission result screen: on first use it finds its child labels, buttons and
 * sprites by their object names, then shows the victory or defeat look, counts the bunker, enemy
 * and score figures up one after another and finally reveals the money won. Other code sets the
 * counts, goals and medal and war-goody flags through the public members, and calls setWinState
 * before StartMenuAnimation. Each count ends by calling the next step, either directly or through
 * a medal or reward pop-up. The pop-up is given this object's name and the name of the method to
 * resume with. The just-won flags pick both the handler added at the end of a count and the
 * handler the next step removes, so they must stay unchanged while the chain runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Valbezo;
using Valbezo.Game;

/// <summary>
/// Component on the result screen root. Its fields are empty until Start has run, so members that
/// touch labels or sprites need Start (or setWinState, which calls it) to have run first.
/// </summary>
public class ResultScreenEvents : MonoBehaviour {

    #region pop-up list
    /// <summary>
    /// An array of level up pop-ups. Needs to hold one element fewer than the number of levels.
    /// </summary>
    [SerializeField] private AbstractValbezoPopup[] _levelUpPopups = { };
    /// <summary>
    /// Warn pop-ups when a war goody is won.
    /// </summary>
    [SerializeField] private AbstractValbezoPopup[] _warGoodiesPopup = { };
    /// <summary>
    /// A slot for all medal based pop-ups.
    /// </summary>
    [SerializeField] private AbstractValbezoPopup _medalPopup;
    /// <summary>
    /// A slot for any new medal pop-up.
    /// </summary>
    [SerializeField] private AbstractValbezoPopup _newMedalPopup;
    /// <summary>
    /// The DedeLaBraise pop-up prefab
    /// </summary>
    [SerializeField] private AbstractValbezoPopup _dedeLaBraisePopup;
    #endregion

    /// <summary>
    /// The service star medal.
    /// </summary>
    public BoxCollider serviceStarButton;

    /// <summary>
    /// The service cross medal.
    /// </summary>
    public BoxCollider serviceCrossButton;

    /// <summary>
    /// The soldier medal.
    /// </summary>
    public BoxCollider soldierMedalButton;

    /// <summary>
    /// Played on victory
    /// </summary>
    [SerializeField]
    private AudioClip _victoryAudioClip;
    /// <summary>
    /// Played on defeat
    /// </summary>
    [SerializeField]
    private AudioClip _defeatAudioClip;

    //title
    private UILabel _bunkerStatusTitleLabel;

    //score : the players' performance
    private UILabel _bunkerStatusCountLabel;
    private UILabel _enemiesCountLabel;
    private UILabel _scoreCountLabel;
    private UILabel _missionTitle;
    /// <summary>
    /// Raw end values that the counters animate towards; they only reach the labels through the
    /// TextCounter calls in the counting chain.
    /// </summary>
    private int _bunkerStatusCount;
    private int _enemiesCount;
    private int _scoreCount;

    //high score
    private UILabel _highScoreTitleLabel;
    private UILabel _highScoreCountLabel;

    //time
    private UILabel _timeTitleV;
    private UILabel _timeCountV;
    private UILabel _timeTitleD;
    private UILabel _timeCountD;

    //goal : the goal to reach
    private UILabel _bunkerStatusGoalLabel;
    private int _bunkerStatusGoal;
    private UILabel _enemiesGoalLabel;
    private int _enemiesGoal;
    private UILabel _scoreGoalLabel;
    private int _scoreGoal;

    //gold
    private UILabel _moneyWonLabel;
    private int _moneyWon;

    //difficulty
    private UILabel _missionDifficulty;

    //buttons
    private UIButton _actionButton;
    private UIButton _navigationButton;
    private UIButton _shareButton;

    //sprites
    private UISprite _resultState;
    private UISprite _scoreBackGround;
    private UISprite _serviceCross;
    private UISprite _dollars;
    private UISprite _serviceCrossNo;
    private UISprite _serviceStar;
    private UISprite _serviceStarNo;
    private UISprite _soldierMedal;
    private UISprite _soldierMedalNo;
    private UISprite _backgroundTitleScore;
    private UISprite _backgroundTitleEnemies;
    private UISprite _backgroundTitleBunkerStatus;
    private UISprite _coquarde;


    //flags
    private bool _ready = false;
    /// <summary>
    /// Together with _ready this makes Start run once, whether Unity calls it or setWinState calls
    /// it early.
    /// </summary>
    private bool _alreadyinit = false;
    private bool _win = false;
    private bool _serviceStarWon = false;
    private bool _serviceCrossWon = false;
    private bool _soldierMedalWon = false;
    private bool _justWonServiceStar = false;
    private bool _justWonServiceCross = false;
    private bool _justWonSoldierMedal = false;
    /// <summary>
    /// Set by FinishedAnimation; until then Update leaves the three medal colliders as they are.
    /// </summary>
    private bool _animationIsFinished = false;
    /// <summary>
    /// Makes a defeat retry load the level only once, even if the action button is pressed again
    /// while loading.
    /// </summary>
    private bool _retry = false;

    private TopBannerScreenEvents _topBanner;

    private bool _isHighScore = false;

    /// <summary>
    /// Filled by SetWarGoodyEarned. The collection index selects which entry of _warGoodiesPopup is
    /// shown.
    /// </summary>
    private bool _justWonWarGoody = false;
    private int _wonWarGoodyCollectionIndex;
    private int _wonWarGoodyIndex;

    //conf
    public float countingTime = 2.0f;

    /// <summary>
    /// Color of title backgrounds at victory.
    /// </summary>
    [SerializeField] private Color _victoryColor = Color.blue;
    /// <summary>
    /// Color of title backgrounds at defeat.
    /// </summary>
    [SerializeField] private Color _defeatColor = Color.red;

    /// <summary>
    /// -1 means no high score yet; Start then shows "--" instead of a number.
    /// </summary>
    private int _highScoreCount = -1;

    public UILabel MissionTitle {
        get { return _missionTitle; }
        set { _missionTitle = value; }
    }

    public UIButton ShareButton {
        get { return _shareButton; }
        set { _shareButton = value; }
    }

    public UILabel MissionDifficulty {
        get { return _missionDifficulty; }
        set { _missionDifficulty = value; }
    }


    public int BunkerStatusCount {
        get { return _bunkerStatusCount; }
        set { _bunkerStatusCount = value; }
    }
    public int BunkerStatusGoal {
        get { return _bunkerStatusGoal; }
        // Needs Start to have bound _bunkerStatusGoalLabel. Clearing KeyLoc stops localisation
        // from writing its own text over the number written here.
        set
        {
            _bunkerStatusGoalLabel.KeyLoc = string.Empty; //Loc removal as it would conflict with textCount afterwards

            // Endless goals are in seconds and shown as whole minutes. Integer division drops the
            // rest, so 150 shows "2:00". Other missions show a percentage, so 80 shows "80%".
            if (IsEndless) {
                _bunkerStatusGoalLabel.text = (value / 60).ToString() + ":00";
                _bunkerStatusGoal = value;
            }
            else {
                _bunkerStatusGoalLabel.text = value.ToString() + "%";
                _bunkerStatusGoal = value;
            }
        }
    }

    public int EnemiesGoal {
        get { return _enemiesGoal; }
        set
        {
            _enemiesGoalLabel.text = value.ToString();
            _enemiesGoal = value;
        }
    }
    public int ScoreGoal {
        get { return _scoreGoal; }
        set
        {
            _scoreGoalLabel.text = value.ToString();
            _scoreGoal = value;
        }
    }

    public UISprite ResultState {
        get { return _resultState; }
        set { _resultState = value; }
    }

    public int EnemiesCount {
        get { return _enemiesCount; }
        set { _enemiesCount = value; }
    }

    /// <summary>
    /// Sets the high score value.
    /// </summary>
    /// <value>The high score.</value>
    public int HighScoreCount {
        get { return _highScoreCount; }
        // Can be set before Start: the label is still null then, so only the value is kept, and
        // Start writes it into the label when it finds it.
        set {
            if (_highScoreCountLabel != null) {
                _highScoreCountLabel.text = value.ToString();
            }
            _highScoreCount = value;
        }
    }


    /// <summary>
    /// Sets whether the score is a high score or not
    /// </summary>
    /// <value><c>true</c> if this instance is high score; otherwise, <c>false</c>.</value>
    public bool isHighScore {
        // Unlike HighScoreCount, this writes to the label without a null check, so it needs Start
        // to have run. Before that, only the stored flag would be read by Start.
        set
        {
            if (value) {
                _highScoreTitleLabel.KeyLoc = "Menu_NewHighScore";
            }
            else {
                _highScoreTitleLabel.KeyLoc = "Menu_HighScore";
            }

            _isHighScore = value;
        }
    }

    public int MoneyWon {
        get { return _moneyWon; }
        set { _moneyWon = value; }
    }

    public int ScoreCount {
        set { _scoreCount = value; }
    }

    /// <summary>
    /// Writes both the victory and the defeat time labels, so whichever one setWinState leaves
    /// active already has the text.
    /// </summary>
    public string TimeCount {
        set
        {
            _timeCountV.text = value;
            _timeCountD.text = value;
        }
    }

    /// <summary>
    /// May run twice, once from Unity and once from setWinState; the early return keeps the second
    /// call from binding children and resetting flags again.
    /// </summary>
    void Start() {
        if (_alreadyinit) {
            return;
        }

        // One pop-up per level after the first, since the first level can't be reached by
        // promotion. With 10 levels, 9 pop-ups are expected; anything else is only logged.
        if (StaticGameData.levels.Length - 1 != _levelUpPopups.Length) {
            Debug.LogError("[ResultScreenEvents] The number of level-up popups is not good : There is " + StaticGameData.levels.Length + " levels and there is " + _levelUpPopups.Length + " popups, there should be " + (StaticGameData.levels.Length - 1));
        }

        // Children are matched by exact object name. Renaming one in the scene leaves its field
        // null, and later use of that field then throws. The count labels are blanked so the
        // counters start from empty text.
        UILabel[] labels = GetComponentsInChildren<UILabel>();
        for (int i = 0; i < labels.Length; i++) {
            if (labels[i].name.Equals("Label_EnemiesCount")) {
                _enemiesCountLabel = labels[i];
                _enemiesCountLabel.text = string.Empty;
            }
            else if (labels[i].name.Equals("Label_TimeTitleV")) {
                _timeTitleV = labels[i];
            }
            else if (labels[i].name.Equals("Label_TimeCountV")) {
                _timeCountV = labels[i];
            }
            else if (labels[i].name.Equals("Label_TimeTitleD")) {
                _timeTitleD = labels[i];
            }
            else if (labels[i].name.Equals("Label_TimeCountD")) {
                _timeCountD = labels[i];
            }
            else if (labels[i].name.Equals("Label_ScoreCount")) {
                _scoreCountLabel = labels[i];
                _scoreCountLabel.text = string.Empty;
            }
            else if (labels[i].name.Equals("Label_HighScoreCount")) {
                _highScoreCountLabel = labels[i];
                
                // Shows a value that HighScoreCount stored before the label existed.
                _highScoreCountLabel.text = _highScoreCount < 0 ? "--" : _highScoreCount.ToString();
                

            }else if (labels[i].name.Equals("Label_HighScoreTitle")) {
                _highScoreTitleLabel = labels[i];
                // Applies an isHighScore value set before the label was bound.
                if (_isHighScore) {
                    _highScoreTitleLabel.KeyLoc = "Menu_NewHighScore";
                }
                else {
                    _highScoreTitleLabel.KeyLoc = "Menu_HighScore";
                }
            }else if (labels[i].name.Equals("Label_MoneyWon")) {
                _moneyWonLabel = labels[i];
                _moneyWonLabel.text = string.Empty;
            }
                else if (labels[i].name.Equals("Label_Difficulty")) {
                _missionDifficulty = labels[i];

            }
            else if (labels[i].name.Equals("Label_BunkerStatusTitle")) {
                _bunkerStatusTitleLabel = labels[i];
                _bunkerStatusTitleLabel.text = string.Empty;
            }
            else if (labels[i].name.Equals("Label_BunkerStatusCount")) {
                _bunkerStatusCountLabel = labels[i];
                _bunkerStatusCountLabel.text = string.Empty;
            }
            else if (labels[i].name.Equals("Label_BunkerStatusGoal")) {
                _bunkerStatusGoalLabel = labels[i];
            }
            else if (labels[i].name.Equals("Label_EnemiesGoal")) {
                _enemiesGoalLabel = labels[i];
            }
            else if (labels[i].name.Equals("Label_ScoreGoal")) {
                _scoreGoalLabel = labels[i];
            }
            else if (labels[i].name.Equals("Label_MissionTitle")) {
                _missionTitle = labels[i];
            }
            else {
            }
        }


        // Separate ifs rather than else-if; each button name is still checked against all three.
        UIButton[] buttons = GetComponentsInChildren<UIButton>();
        for (int i = 0; i < buttons.Length; i++) {
            if (buttons[i].name.Equals("Button_Action")) {
                _actionButton = buttons[i];
            }
            if (buttons[i].name.Equals("Button_Navigation")) {
                _navigationButton = buttons[i];
            }
            if (buttons[i].name.Equals("Button_ShareScore")) {
                _shareButton = buttons[i];
            }
        }

        //gather the good sprites and init colors if needed
        UISprite[] sprites = GetComponentsInChildren<UISprite>();
        // Medal sprites come in pairs, won and not won, and only one of each pair is turned on,
        // based on flags that SetAlreadyWonMedal may have set earlier.
        for (int i = 0; i < sprites.Length; i++) {
            if (sprites[i].name.Equals("Sprite_Coquarde")) {
                _coquarde = sprites[i];
            }
            else if (sprites[i].name.Equals("Sprite_ResultState")) {
                _resultState = sprites[i];
            }
            else if (sprites[i].name.Equals("SlicedSprite_ScoreBackground")) {
                _scoreBackGround = sprites[i];
            }
            else if (sprites[i].name.Equals("SlicedSprite_Dollar")) {
                _dollars = sprites[i];
            }
            else if (sprites[i].name.Equals("SlicedSprite_ServiceCross")) {
                _serviceCross = sprites[i];
                _serviceCross.enabled = _serviceCrossWon;
            }
            else if (sprites[i].name.Equals("SlicedSprite_ServiceCrossNo")) {
                _serviceCrossNo = sprites[i];
                _serviceCrossNo.enabled = !_serviceCrossWon;
            }
            else if (sprites[i].name.Equals("SlicedSprite_ServiceStar")) {
                _serviceStar = sprites[i];
                _serviceStar.enabled = _serviceStarWon;
            }
            else if (sprites[i].name.Equals("SlicedSprite_ServiceStarNo")) {
                _serviceStarNo = sprites[i];
                _serviceStarNo.enabled = !_serviceStarWon;
            }
            else if (sprites[i].name.Equals("SlicedSprite_SoldierMedal")) {
                _soldierMedal = sprites[i];
                _soldierMedal.enabled = _soldierMedalWon;
            }
            else if (sprites[i].name.Equals("SlicedSprite_SoldierMedalNo")) {
                _soldierMedalNo = sprites[i];
                _soldierMedalNo.enabled = !_soldierMedalWon;
            }
            else if (sprites[i].name.Equals("SlicedSprite_BackgroundTitleBunkerStatus")) {
                _backgroundTitleBunkerStatus = sprites[i];
            }
            else if (sprites[i].name.Equals("SlicedSprite_BackgroundTitleEnemies")) {
                _backgroundTitleEnemies = sprites[i];
            }
            else if (sprites[i].name.Equals("SlicedSprite_BackgroundTitleScore")) {
                _backgroundTitleScore = sprites[i];
            }
            else {
            }
        }


        // Buttons stay off until the counting chain and the XP animation finish. The just-won
        // flags are cleared here, so JustWonMedal calls only take effect if they are made after
        // Start.
        EnableButtons(false);
        _justWonServiceStar = false;
        _justWonServiceCross = false;
        _justWonSoldierMedal = false;
        _animationIsFinished = false;
        _ready = true;
        _alreadyinit = true;

        //fill up various stat info regarding xp and toplevel

        _topBanner = TopBannerScreenEvents.Instance;
        // Passes the level info from before this mission to the top banner.
        _topBanner.ManageXp(ScoreManager.Instance.PreviousLevelInfo);
    }

    /// <summary>
    /// Runs Start first if needed, because every branch below uses the bound children. Victory
    /// hides the navigation button, shows the cockade and the victory time labels, and relabels the
    /// action button as Play. Defeat shows the defeat time labels and relabels it as Retry.
    /// </summary>
    public void setWinState(bool victory)
    {
        _win = victory;

        if (!_ready) {
            Start();
        }


        if (victory) {

            if (AudioManager.Instance != null) {
                AudioManager.Instance.PlaySoundAtPos(_victoryAudioClip, transform.position);
            }

            _navigationButton.gameObject.SetActive(false);
            _scoreBackGround.spriteName = "ResultMenu_VictoryBg";
            _resultState.spriteName = "ResultMenu_Victory";
            
            _backgroundTitleBunkerStatus.color = _victoryColor;
            _backgroundTitleEnemies.color = _victoryColor;
            _backgroundTitleScore.color = _victoryColor;
            
            _timeCountV.gameObject.SetActive(true);
            _timeTitleV.gameObject.SetActive(true);
            _timeCountD.gameObject.SetActive(false);
            _timeTitleD.gameObject.SetActive(false);
            
            
            _coquarde.gameObject.SetActive(true);

            _actionButton.GetComponentInChildren<UILabel>().KeyLoc = "Menu_Play";
        }

        else {
            if (AudioManager.Instance != null) {
                AudioManager.Instance.PlaySoundAtPos(_defeatAudioClip, transform.position);
            }

            // In a tutorial mission that can't be lost, the navigation button stays hidden even on
            // defeat.
            if (TutoManager.Instance != null && TutoManager.Instance.MissionIsNotLoosable) {
                _navigationButton.gameObject.SetActive(false);
            } else {
                _navigationButton.gameObject.SetActive(true);
            }

            _actionButton.GetComponentInChildren<UILabel>().KeyLoc = "Menu_Retry";
            _scoreBackGround.spriteName = "ResultMenu_DefeatBg";
            _resultState.spriteName = "ResultMenu_Defeat";
            
            _backgroundTitleBunkerStatus.color = _defeatColor;
            _backgroundTitleEnemies.color = _defeatColor;
            _backgroundTitleScore.color = _defeatColor;
            
            _coquarde.gameObject.SetActive(false);
            
            
            _timeCountV.gameObject.SetActive(false);
            _timeTitleV.gameObject.SetActive(false);
            _timeCountD.gameObject.SetActive(true);
            _timeTitleD.gameObject.SetActive(true);

            // Only set on defeat. On victory the bunker title keeps the empty text Start gave it.
            _bunkerStatusTitleLabel.KeyLoc = IsEndless ? "ResultMenu_Bunker_Endless" : "ResultMenu_Bunker";
        }

    }

    #region Callbacks

    /// <summary>
    /// Case-sensitive: only level names containing "Endless" count. The medal pop-ups below also
    /// accept "endless".
    /// </summary>
    private bool IsEndless {
        get {
            return LoadingSceneManager.CurrentLevelName.Contains("Endless");
        }
    }

    /// <summary>
    /// Called at the end of the animations. The share button shows only for a high score while a
    /// Facebook session is valid.
    /// </summary>
    public void ActOnShareButton() {
        if (ScoreManager.Instance.IsHighScore && Facebook.Instance.IsSessionValid()) {
            _shareButton.gameObject.SetActive(true);
        } else {
            _shareButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only records the flag. It decides later whether a count stops to show that medal's pop-up.
    /// Any other enum value is ignored.
    /// </summary>
    public void JustWonMedal(ScoreManager.EMedal medal, bool won) {
        switch (medal)
        {
            case ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS:
                _justWonServiceCross = won;
                break;
            case ScoreManager.EMedal.E_MEDAL_SERVICE_STAR:
                _justWonServiceStar = won;
                break;
            case ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL:
                _justWonSoldierMedal = won;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the flag and switches the won and not-won sprites at once. The sprites must already be
    /// bound by Start. The flag also decides whether Update enables the matching medal collider.
    /// </summary>
    public void SetAlreadyWonMedal(ScoreManager.EMedal medal, bool won) {
        switch (medal)
        {
            case ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS:
                _serviceCrossWon = won;
                _serviceCross.enabled = won;
                _serviceCrossNo.enabled = !won;
                break;
            case ScoreManager.EMedal.E_MEDAL_SERVICE_STAR:
                _serviceStarWon = won;
                _serviceStar.enabled = won;
                _serviceStarNo.enabled = !won;
                break;
            case ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL:
                _soldierMedalWon = won;
                _soldierMedal.enabled = won;
                _soldierMedalNo.enabled = !won;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only stores the values. StartMenuAnimation reads them to decide whether the war goody pop-up
    /// comes before the counting.
    /// </summary>
    public void SetWarGoodyEarned(bool won, int collectionIndex, int warGoodyIndex) {
        _justWonWarGoody = won;
        _wonWarGoodyCollectionIndex = collectionIndex;
        _wonWarGoodyIndex = warGoodyIndex;
    }

    /// <summary>
    /// Launches the end of game menu after potential "you won war goody popup".
    /// Then it starts from the right start, chaining wave count check then enemy, then score and start menu.
    /// </summary>
    public void StartMenuAnimation() {

        // Order of steps: tutorial flamethrower pop-up (victory only), then war goody pop-up, then
        // the counts. If the flamethrower shop item is already owned, the pop-up is skipped and
        // its OK step runs directly.
        if (_win && TutoDedeLaBraise.DedeLaBraise) {
            if (!Valbezo.Shop.Instance.GetShopItem("PowerFlamethrower").IsOwned)
                DisplayDedeLaBraisePopup();
            else
                OnDedeLaBraisePopupOkClick();
        }
        else if (_justWonWarGoody) {
            DisplayWarGoodyPopup();
        }
        else {
            StartCountingBunkerStatus();
        }
    }

    void DisplayDedeLaBraisePopup() {
        // create the popup
        string[] popupParameter = {"MedalBunker_Title", "MedalBunker_Description_Survival",ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL.ToString(),"false", "42",gameObject.name, "OnDedeLaBraisePopupOkClick"};
        // The fourth to seventh parameters are "false", "42", this object's name and the method to
        // resume with.
        NotificationsManager.AskForPopup(_dedeLaBraisePopup, transform.parent.transform, popupParameter);
    }

    /// <summary>
    /// Logs the tutorial event, then continues with the war goody pop-up or goes straight to
    /// counting.
    /// </summary>
    void OnDedeLaBraisePopupOkClick() {

        Valbezo.Analytics.instance.LogEvent("tutorialFlamethrowerComplete", new Dictionary<string, string>());
        if (_justWonWarGoody) {
            DisplayWarGoodyPopup();
        }
        else {
            StartCountingBunkerStatus();
        }
    }

    void DisplayWarGoodyPopup() {
        string[] parameters = { _wonWarGoodyCollectionIndex.ToString(), _wonWarGoodyIndex.ToString(), gameObject.name, "OnWarGoodyPopupOkClick" };
        // Throws if the collection index is outside _warGoodiesPopup.
        NotificationsManager.AskForPopup(_warGoodiesPopup[_wonWarGoodyCollectionIndex], transform.parent.transform, parameters);

    }

    void OnWarGoodyPopupOkClick() {
        EnableButtons(false);
        StartCountingBunkerStatus();
    }

    /// <summary>
    /// Counts the bunker figure from 0 in countingTime seconds, formatted as time in endless mode
    /// and as a percentage otherwise.
    /// </summary>
    void StartCountingBunkerStatus() {
        TextCounter textCounter = _bunkerStatusCountLabel.GetComponent<TextCounter>();
        // int.MaxValue is passed as the counter goal unless the soldier medal was just won, in
        // which case the bunker goal is passed.
        int counterGoal = int.MaxValue;
        // The handler added here is removed again in StartCountingEnemies, which checks the same
        // flag to know which one to remove.
        if (_justWonSoldierMedal) {
            textCounter.EndTextCounting += DisplaySoldierMedalWonPopup;
            counterGoal = BunkerStatusGoal;
        }
        else {
            textCounter.EndTextCounting += StartCountingEnemies;
        }
        if(IsEndless)
            textCounter.StartCounting(0, _bunkerStatusCount, countingTime, counterGoal, new TextCounter.TimeFormatter());
        else
            textCounter.StartCounting(0, _bunkerStatusCount, countingTime, counterGoal, new TextCounter.PercentageFormatter());
    }

    void DisplaySoldierMedalWonPopup() {
        string currentLevel = LoadingSceneManager.CurrentLevelName;
        // The amount text differs by mode. Endless shows soldierMedalAmount as is. Other missions
        // show floor((1000 − amount) × 0.1), so an amount of 250 gives 75.
        bool endless = currentLevel.Contains("Endless") || currentLevel.Contains("endless");
        string amount = endless ? 
            StaticGameData.mapInfoByMapName[currentLevel].soldierMedalAmount.ToString() : 
            Mathf.FloorToInt((1000 - StaticGameData.mapInfoByMapName[currentLevel].soldierMedalAmount) * 0.1f).ToString();
        // The fourth parameter tells the pop-up whether the medal was already earned for this
        // level. The last two name this object and the method to resume with.
        string[] parameters = {
            "MedalBunker_Title",
            endless ? "MedalBunker_Description_Survival" : "MedalBunker_Description",
            ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL.ToString(),
            ScoreManager.HasEarnedMedal(currentLevel, ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL).ToString(),
            amount,
            gameObject.name,
            "OnSoldierMedalPopupOkClick"
        };
        NotificationsManager.AskForPopup(_newMedalPopup, transform.parent.transform, parameters);

    }

    void OnSoldierMedalPopupOkClick() {
        EnableButtons(false);
        StartCountingEnemies();
    }

    /// <summary>
    /// Removes the bunker counter's end handler so a later count on that label doesn't restart this
    /// chain, then counts enemies the same way.
    /// </summary>
    void StartCountingEnemies() {
        TextCounter bunkerCachedTextCounter = _bunkerStatusCountLabel.GetComponent<TextCounter>();
        if (_justWonSoldierMedal) {
            bunkerCachedTextCounter.EndTextCounting -= DisplaySoldierMedalWonPopup;
        } else {
            bunkerCachedTextCounter.EndTextCounting -= StartCountingEnemies;
        }

        TextCounter textCounter = _enemiesCountLabel.GetComponent<TextCounter>();
        int counterGoal = int.MaxValue;
        if (_justWonServiceCross) {
            textCounter.EndTextCounting += DisplayServiceCrossWonPopup;
            counterGoal = EnemiesGoal;
        } else {
            textCounter.EndTextCounting += StartCountingScore;
        }
        // Enemy counts use the counter's default formatting.
        textCounter.StartCounting(0, _enemiesCount, countingTime, counterGoal);
    }

    /// <summary>
    /// Builds the same kind of parameters as the soldier medal pop-up, with the enemy medal's texts
    /// and serviceCrossAmount.
    /// </summary>
    void DisplayServiceCrossWonPopup() {
        string currentLevel = LoadingSceneManager.CurrentLevelName;
        string[] parameters = {
            "MedalEnemies_Title",
            "MedalEnemies_Description",
            ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS.ToString(),
            ScoreManager.HasEarnedMedal(currentLevel, ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS).ToString(),
            StaticGameData.mapInfoByMapName[currentLevel].serviceCrossAmount.ToString(),
            gameObject.name,
            "OnServiceCrosslPopupOkClick"
        };
        NotificationsManager.AskForPopup(_newMedalPopup, transform.parent.transform, parameters);

    }

    void OnServiceCrosslPopupOkClick() {
        EnableButtons(false);
        StartCountingScore();
    }

    /// <summary>
    /// Removes the enemy counter's end handler, then counts the score. If the service star was just
    /// won, it stops on that medal's pop-up; otherwise it goes straight to the money.
    /// </summary>
    void StartCountingScore() {
        TextCounter enemiesTextCounter = _enemiesCountLabel.GetComponent<TextCounter>();
        if (_justWonServiceCross) {
            enemiesTextCounter.EndTextCounting -= DisplayServiceCrossWonPopup;
        } else {
            enemiesTextCounter.EndTextCounting -= StartCountingScore;
        }
        
        TextCounter textCounter = _scoreCountLabel.GetComponent<TextCounter>();
        int counterGoal = int.MaxValue;
        if (_justWonServiceStar) {
            textCounter.EndTextCounting += DisplayServiceStarWonPopup;
            counterGoal = ScoreGoal;
        } else {
            textCounter.EndTextCounting += DisplayMoneyWon;
        }
        // The counter goal is ScoreGoal only when the service star was just won, otherwise
        // int.MaxValue.
        textCounter.StartCounting(0, _scoreCount, countingTime, counterGoal);
    }

    /// <summary>
    /// Resume point named in the service star pop-up. It keeps the buttons off and moves on to the
    /// money display.
    /// </summary>
    void OnServiceStarlPopupOkClick() {
        EnableButtons(false);
        DisplayMoneyWon();
    }

   /// <summary>
   /// Same parameter layout as the other just-won pop-ups, using serviceStarAmount and the score
   /// texts.
   /// </summary>
   void DisplayServiceStarWonPopup() {
        string currentLevel = LoadingSceneManager.CurrentLevelName;
        string[] parameters = {
            "MedalScore_Title",
            "MedalScore_Description",
            ScoreManager.EMedal.E_MEDAL_SERVICE_STAR.ToString(),
            ScoreManager.HasEarnedMedal(currentLevel, ScoreManager.EMedal.E_MEDAL_SERVICE_STAR).ToString(),
            StaticGameData.mapInfoByMapName[currentLevel].serviceStarAmount.ToString(),
            gameObject.name,
            "OnServiceStarlPopupOkClick"
        };
        NotificationsManager.AskForPopup(_newMedalPopup, transform.parent.transform, parameters);

    }


    /// <summary>
    /// Click handler for a medal already on the screen. It opens the plain medal pop-up with five
    /// parameters and no callback, so the counting chain is not affected.
    /// </summary>
    public void OnServiceCrossClick() {
        string currentLevel = LoadingSceneManager.CurrentLevelName;
        string[] parameters = { "MedalEnemies_Title", "MedalEnemies_Description", ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS.ToString(), ScoreManager.HasEarnedMedal(currentLevel,ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS).ToString(), StaticGameData.mapInfoByMapName[currentLevel].serviceCrossAmount.ToString() };
        NotificationsManager.AskForPopup(_medalPopup, transform.parent.transform, parameters);
    }
    public void OnServiceStarClick() {
        string currentLevel = LoadingSceneManager.CurrentLevelName;
        string[] parameters = {
            "MedalScore_Title",
            "MedalScore_Description",
            ScoreManager.EMedal.E_MEDAL_SERVICE_STAR.ToString(),
            ScoreManager.HasEarnedMedal(currentLevel, ScoreManager.EMedal.E_MEDAL_SERVICE_STAR).ToString(),
            StaticGameData.mapInfoByMapName[currentLevel].serviceStarAmount.ToString()
        };
        NotificationsManager.AskForPopup(_medalPopup, transform.parent.transform, parameters);
    }

    /// <summary>
    /// Builds the soldier medal amount the same way as DisplaySoldierMedalWonPopup, so both pop-ups
    /// show the same number.
    /// </summary>
    public void OnSoldierMedalClick() {
        string currentLevel = LoadingSceneManager.CurrentLevelName;
        bool endless = currentLevel.Contains("Endless") || currentLevel.Contains("endless");
        string[] parameters = {
            "MedalBunker_Title",
            endless ? "MedalBunker_Description_Survival" : "MedalBunker_Description",
            ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL.ToString(),
            ScoreManager.HasEarnedMedal(currentLevel, ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL).ToString(),
            (endless ? StaticGameData.mapInfoByMapName[currentLevel].soldierMedalAmount.ToString() : Mathf.FloorToInt((1000 - StaticGameData.mapInfoByMapName[currentLevel].soldierMedalAmount) * 0.1f).ToString())
        };
        NotificationsManager.AskForPopup(_medalPopup, transform.parent.transform, parameters);
    }
    #endregion
    /// <summary>
    /// Last step of the counting chain. It removes the score counter's handler, writes the amount
    /// with a leading "+" and plays the scale and alpha tweens forward on the label and the dollar
    /// sprite.
    /// </summary>
    void DisplayMoneyWon() {
        TextCounter textCounter = _scoreCountLabel.GetComponent<TextCounter>();
        if (_justWonServiceStar) {
            textCounter.EndTextCounting -= DisplayServiceStarWonPopup;
        } else {
            textCounter.EndTextCounting -= DisplayMoneyWon;
        }
        _moneyWonLabel.text = "+" + _moneyWon.ToString();
        // _Updating is set on all four tweens before any of them is played.
        _moneyWonLabel.GetComponent<TweenScale>()._Updating = true;
        _moneyWonLabel.GetComponent<TweenAlpha>()._Updating = true;

        _dollars.GetComponent<TweenScale>()._Updating = true;
        _dollars.GetComponent<TweenAlpha>()._Updating = true;


        _moneyWonLabel.GetComponent<TweenScale>().Play(true);
        _moneyWonLabel.GetComponent<TweenAlpha>().Play(true);
        _dollars.GetComponent<TweenScale>().Play(true);
        _dollars.GetComponent<TweenAlpha>().Play(true);
    }

    /// <summary>
    /// Starts the top banner XP animation and subscribes to its end event.
    /// FinishedTopBannerXpAnimation removes the subscription again.
    /// </summary>
    void AnimateTopBannerXp() {
        _topBanner.DisplayXPAnimation();
        _topBanner.XpAnimationFinished += FinishedTopBannerXpAnimation;
    }


    /// <summary>
    /// Toggles every child collider, every child UIButton, the sprites under each button and the
    /// first label under each button, so disabled buttons are hidden as well as unclickable.
    /// </summary>
    void EnableButtons(bool enable) {
        foreach (Collider c in GetComponentsInChildren<Collider>()) {
            c.enabled = enable;
        }

        // UpdateColor is called with the new state and true, so each button's tint follows its
        // enabled state.
        foreach (UIButton b in GetComponentsInChildren<UIButton>()) {
            b.isEnabled = enable;
            b.UpdateColor(enable, true);

            foreach (UISprite s in b.GetComponentsInChildren<UISprite>()) {
                s.enabled = enable;
            }
            if (b.GetComponentInChildren<UILabel>()) {
                b.GetComponentInChildren<UILabel>().enabled = enable;
            }
        }
    }

    /// <summary>
    /// Unsubscribes first so a later XP animation doesn't call this again, then turns the buttons
    /// back on and, after a promotion, shows the pop-up for the new level.
    /// </summary>
    void FinishedTopBannerXpAnimation() {
        _topBanner.XpAnimationFinished -= FinishedTopBannerXpAnimation;
        FinishedAnimation();


        if (ScoreManager.Instance.HasBeenPromotedThisMission) {
            string[] parameters = { "Promoted", "CongratsPRomotion" }; //the first param is the title, the 2nd is the loc of the desc
            // Pop-up index is levelIndex − 1, because the first level has none: level index 3
            // opens _levelUpPopups[2]. This assumes a level index of at least 1.
            NotificationsManager.AskForPopup(_levelUpPopups[ScoreManager.GetCurrentLevelInfo().levelIndex - 1], transform.parent.transform, parameters);
        }
    }

    /// <summary>
    /// End state of the screen: buttons usable, share button shown or hidden, and Update allowed to
    /// manage the medal colliders.
    /// </summary>
    void FinishedAnimation() {
        EnableButtons(true);
        ActOnShareButton();
        _animationIsFinished = true;
    }

    /// <summary>
    /// Each frame after the animations, a medal collider is on only if that medal was already won,
    /// so only won medals open their pop-up.
    /// </summary>
    void Update() {
        if (_animationIsFinished) {
            if (_serviceCrossWon) {
                serviceCrossButton.enabled = true;
            } else {
                serviceCrossButton.enabled = false;
            }
            if (_serviceStarWon) {
                serviceStarButton.enabled = true;
            } else {
                serviceStarButton.enabled = false;
            }
            if (_soldierMedalWon) {
                soldierMedalButton.enabled = true;
            } else {
                soldierMedalButton.enabled = false;
            }
        }
    }

    void OnShareScoreClick() {
        string caption = LocManager.GetLocalisation("Facebook_ScoreFeed_Caption");
        string currentMission = LocManager.GetLocalisation(LoadingSceneManager.CurrentLevelName + "_Title");
        caption = caption.Replace("@Score@", _scoreCount.ToString());

        caption = caption.Replace("@MissionName@", currentMission);

        Facebook.Instance.ShowPostMessageDialogWithOptions(
            LocManager.GetLocalisation("Facebook_ScoreFeed_LinkAddress"),
            LocManager.GetLocalisation("Facebook_ScoreFeed_LinkName"),
            LocManager.GetLocalisation("Facebook_ScoreFeed_ImageAddress"),
            caption
            );

        Dictionary<string,string> facebookParams = new Dictionary<string, string>();
        facebookParams.Add("Category", "HighScore");
        // One-based position of the current level in mapInfos. A level missing from the list gives
        // FindIndex −1, which is logged as "0".
        facebookParams.Add("PlayedMission", (Array.FindIndex(StaticGameData.mapInfos, info => info.mapName == LoadingSceneManager.CurrentLevelName) + 1).ToString());
        facebookParams.Add("CurrentMission", ScoreManager.CurrentMissionNumber().ToString());
        facebookParams.Add("XPLevel", ScoreManager.GetCurrentLevel().ToString());
        Valbezo.Analytics.instance.LogEvent("Posts", facebookParams);
    }

    /// <summary>
    /// On victory it hands navigation to the tutorial system if present, otherwise loads the main
    /// menu. On defeat it reloads the current level, with the same mission type, once only.
    /// </summary>
    void OnActionClick() {

        if (_win) {
     
            if (TutoManager.Instance!=null) { //if in tuto system, navigation is sent to it
                
                TutoManager.Instance.ResultScreenAction();
            }
            else {
                LoadingSceneManager.StartLoadingLevel("MainMenu");
            }
        }
        else { //Retry
            //allows to replay the right thing

            if (!_retry) {
                // The mission type is stored before the reload so the reloaded level plays the
                // same kind of mission.
                MissionVariables.Instance.nextMission = WaveManager.Instance.CurrentMissionType;
                LoadingSceneManager.StartLoadingLevel(LoadingSceneManager.CurrentLevelName);
                _retry = true;

            }

        }
        // Runs on every click, including repeated retry clicks that load nothing.
        UserSettings.Instance.Synchronize();
    }

    /// <summary>
    /// Same navigation as the victory path of OnActionClick, but it doesn't synchronise user
    /// settings.
    /// </summary>
    void ToMenuClick() {
        if(TutoManager.Instance!=null){ //if in tuto system, navigation is sent to it
            TutoManager.Instance.ResultScreenAction();
        }else{
            LoadingSceneManager.StartLoadingLevel("MainMenu");
        }
    }
}
