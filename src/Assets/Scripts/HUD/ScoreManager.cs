/*
 * Tracks the player's score during a mission and turns it into stored progress when the mission
 * ends. During play, global death, crate, war-goody and character events feed the handlers here.
 * Kills add points scaled by a multiplier driven by two GameplayTimers: a kill-streak window, and
 * a grace window that keeps the multiplier after a streak lapses. When WaveManager reports the
 * end, EndMission runs high score, dollar bonus, XP, lifetime totals and medals in turn, then
 * synchronizes UserSettings. Static members read the same stored keys without needing an instance,
 * and getters guarded by LogIfMissionHasNotEnded log an error if read before EndMission.
 */
using UnityEngine;
using System.Collections.Generic;
using Valbezo;
using UserSettings = Valbezo.Game.UserSettings;
using Game = Valbezo.Game;

public class ScoreManager : MonoBehaviour {
	/// <summary>
	/// Restarted on every scoring kill; while it runs, the multiplier follows the current kill
	/// streak.
	/// </summary>
	[SerializeField]
	GameplayTimer	killStreakTimer = new GameplayTimer();

	/// <summary>
	/// Grace window started when the kill-streak window ends, so the multiplier reached is kept for
	/// a while instead of dropping at once to 1.
	/// </summary>
	[SerializeField]
	GameplayTimer	multiplierTimer = new GameplayTimer();

	/// <summary>
	/// Indexed by multiplier minus 2, so entry 0 plays when reaching x2, entry 1 at x3, and so on;
	/// multipliers past the array's end play nothing.
	/// </summary>
	[SerializeField]
	AudioClip[]		_multipliersSounds = new AudioClip[0];

	/// <summary>
	/// Shared by every instance; set in Awake and cleared in OnDestroy, and the static Instance
	/// getter goes through it.
	/// </summary>
	static InGameScene.InGameSceneAccessor _accessor = null;


	bool			useMultiplier = true;

	public delegate void	MultiplierHasChanged(int oldMultiplier, int newMultiplier);
	public event MultiplierHasChanged MultiplierHasChangedEvent;

	/// <summary>
	/// Raised once per scoring death with the points already multiplied and the multiplier that was
	/// applied, before the multiplier is updated for that kill.
	/// </summary>
	public delegate void	PointsHaveBeenEarned(int nbPoints, int currentMultipler, Hittable deadObject);
	public event PointsHaveBeenEarned PointsHaveBeenEarnedEvent;

	public delegate void	DollarsHaveBeenEarned(int nbDollars, Crate sender);
	public event DollarsHaveBeenEarned DollarsHaveBeenEarnedEvent;

	/// <summary>
	/// Kill-streak counts at which the multiplier steps up; MultiplierFromKillStreak walks them in
	/// list order and stops at the first one above the streak.
	/// </summary>
	[SerializeField]
	List<int>				killStreakThresholds = new List<int>();

	/// <summary>
	/// Inspector entry pairing a kill-streak count with the localization id announced when the
	/// streak reaches exactly that count.
	/// </summary>
	[System.Serializable]
	class					KillStreakMention {
		public int					killStreakThreshold;
		public string				localizationId = "locId";
	}
	[SerializeField]
	List<KillStreakMention> killStreakMentions = new List<KillStreakMention>();

	/// <summary>
	/// Filled from killStreakMentions in Awake so SomethingHasDied can look up a mention by streak
	/// count.
	/// </summary>
	Dictionary<int, string> killStreakMentionsByThreshold = new Dictionary<int, string>();

	public delegate void	killStreakMentionHaveBeenEarned(string locId);
	public event killStreakMentionHaveBeenEarned killStreakMentionHaveBeenEarnedEvent;

	public enum		EMedal {
		E_MEDAL_SERVICE_CROSS,
		E_MEDAL_SERVICE_STAR,
		E_MEDAL_SOLDIER_MEDAL
	}

	#region database info

	public static bool	HasEarnedMedal(string levelName, EMedal eMedal) {
		return HasAlreadyEarnedMedal(levelName, eMedal);
	}

	// Retourne le highscore pour ce niveau. ou -1 si pas encore fait
	public static int	HighScore(string levelName, WaveManager.EMission eMission) {
		int highScore;
		// Tutorial results share the easy key, so a tutorial run and an easy run of the same level
		// read one high score.
		eMission = eMission == WaveManager.EMission.E_MISSION_TUTO ? WaveManager.EMission.E_MISSION_EASY : eMission;

		if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, levelName + eMission + "HighScore", out highScore) == false)
			highScore = -1;
		return(highScore);
	}

	// niveaux de missions finies
	public static bool	MissionIsWon(string levelName, WaveManager.EMission eMission) {
		bool victory;

		// The key is the level name followed by the mission enum's name; a missing key counts as
		// not won.
		if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, levelName + eMission, out victory))
			return victory;
		else {
			return false;
		}
	}

	/// <summary>
	/// Lifetime total in seconds, added to by SaveTotalScore at each mission end.
	/// </summary>
	public static float TotalTimePlayed {
		get {
			float time = 0f;

			UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "TotalTimePlayed", out time);

			return time;
		}
	}

	public static int	TotalScore {
		get {
			int	totalScore = 0;

			UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "TotalScore", out totalScore);

			return (totalScore);
		}
	}

	public static int	TotalEnemiesKilled {
		get {
			int totalEnemiesKilled = 0;

			UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "TotalEnemiesKilled", out totalEnemiesKilled);

			return (totalEnemiesKilled);
		}
	}
	#endregion

	/// <summary>
	/// Releases the scene accessor and clears the static reference, after which Instance returns
	/// null.
	/// </summary>
	void		OnDestroy() {
		_accessor.DismissAccessor();
		_accessor = null;
	}


	/// <summary>
	/// Returns null until an Awake has registered an accessor, and again after OnDestroy.
	/// </summary>
	public static ScoreManager	Instance {
		get {
			return(_accessor == null ? null : _accessor.InGameSceneInstance.ScoreManagerInstance);
		}
	}

	/// <summary>
	/// Registers this component with the in-game scene so Instance can find it, then subscribes to
	/// the global events that drive scoring; OnStartExitScene removes these subscriptions.
	/// </summary>
	void		Awake() {
		_accessor = InGameScene.GetInGameSceneAccessor();
		_accessor.InGameSceneInstance.ScoreManagerInstance = this;

		foreach (KillStreakMention killStreakMention in killStreakMentions) {
			// Dictionary.Add throws if two mentions share a threshold, so each threshold must
			// appear once in the inspector list.
			killStreakMentionsByThreshold.Add(killStreakMention.killStreakThreshold, killStreakMention.localizationId);
		}

		Hittable.onHittableDiedGlobalEvent += SomethingHasDied;

		killStreakTimer.timerEndedEvent += KillStreakTimerHasEnded;
		multiplierTimer.timerEndedEvent += MultiplierTimerHasEnded;

		Crate.RewardHasBeenEarnedEvent+= EarnDollars;

		WaveManager.MissionHasReallyFinishedEarlyEvent += EndMission;
		WaveManager.ContinueHasBeenUsedEvent += ContinueHasBeenUsed;
		WaveManager.MissionHasBeenSurrendered += MissionHasBeenSurrendered;

		Character.SomethingHappenToAnyCharacter += HandleCharacterSomethingHappenToAnyCharacter;

		WarGoodiesManager.WarGoodyHasBeenEarned += HandleWarGoodyHasBeenEarned;

		WaveManager.SceneIsReadyEvent += HandleSceneIsReady;

		InGameScene.StartExitInGameSceneEvent += OnStartExitScene;
		// Both timers start idle, so the multiplier stays at 1 until the first scoring kill starts
		// the kill-streak window.
		multiplierTimer.Stop();
		killStreakTimer.Stop();
	}

	/// <summary>
	/// Keeps only the last war goody reported during the mission, for the end-of-mission screens.
	/// </summary>
	void		HandleWarGoodyHasBeenEarned(int collectionIndex, int warGoodyIndex) {
		_hasEarnedWarGoodyInThisMission = true;
		_warGoodyCollectionIndex = collectionIndex;
		_warGoodyIndex = warGoodyIndex;
	}

	/// <summary>
	/// Mission time restarts from zero once the scene is ready, and the handler unsubscribes
	/// itself, so only the first ready event resets it.
	/// </summary>
	void		HandleSceneIsReady() {
		_missionTime = 0f;
		WaveManager.SceneIsReadyEvent -= HandleSceneIsReady;
	}

	/// <summary>
	/// Counts deaths of any Character, per character type under a key such as total + type name +
	/// Killed. The same count feeds the service cross medal and the lifetime enemy total.
	/// </summary>
	void		HandleCharacterSomethingHappenToAnyCharacter(GameObject character, Character.ECharacterEventType eEventType) {
		if (eEventType == Character.ECharacterEventType.E_EVENT_DEATH) {
			Character myCharacter = character.GetComponent<Character>();
			int	  totalEnemyKilled;
			string characterKey = "total" + myCharacter.characterType.ToString() + "Killed";

			if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, characterKey, out totalEnemyKilled)) {
				UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, characterKey, totalEnemyKilled + 1);
			}
			else {
				UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, characterKey, 1);
			}

			_nbKilledThisMission++;
		}
	}

	/// <summary>
	/// Unsubscribes everything Awake subscribed except SceneIsReadyEvent, which HandleSceneIsReady
	/// removes itself.
	/// </summary>
	void		OnStartExitScene() {

		Hittable.onHittableDiedGlobalEvent -= SomethingHasDied;

		killStreakTimer.timerEndedEvent -= KillStreakTimerHasEnded;
		multiplierTimer.timerEndedEvent -= MultiplierTimerHasEnded;

		Crate.RewardHasBeenEarnedEvent -= EarnDollars;

		WaveManager.MissionHasReallyFinishedEarlyEvent -= EndMission;
		WaveManager.ContinueHasBeenUsedEvent -= ContinueHasBeenUsed;
		WaveManager.MissionHasBeenSurrendered -= MissionHasBeenSurrendered;

		InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;

		Character.SomethingHappenToAnyCharacter -= HandleCharacterSomethingHappenToAnyCharacter;

		WarGoodiesManager.WarGoodyHasBeenEarned -= HandleWarGoodyHasBeenEarned;
	}

	/// <summary>
	/// Timers and mission time freeze while the game is paused; mission time also stops once
	/// WaveManager reports the mission finished.
	/// </summary>
	void		Update() {
		if (InGameScene.Paused == false) {
			killStreakTimer.Update();
			multiplierTimer.Update();
			if (WaveManager.Instance.MissionIsFinished == false) {
				_missionTime += Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// Crates also report other reward types; only dollar rewards are counted and announced here.
	/// </summary>
	void		EarnDollars(Crate sender, CratePattern.ERewardType eRewardType, int amount) {
		if (eRewardType == CratePattern.ERewardType.REWARD_TYPE_DOLLARS) {
			GiveMoneyInCrates(amount);
			if (DollarsHaveBeenEarnedEvent != null)
				DollarsHaveBeenEarnedEvent(amount, sender);
		}
	}

	public int NbDollarsEarnedThisMission{
		get { return _nbDollarsInCrate; }
	}

	/// <summary>
	/// Set by GiveMoneyInBonus during EndMission, so it reads 0 before then.
	/// </summary>
	public int NbBonusDollarsEarnedThisMission{
		get {
			LogIfMissionHasNotEnded("NbBonusDollarsEarnedThisMission");
			return _nbBonusDollars; }
	}

	/// <summary>
	/// Adds the money to the shop's currency item, to this mission's crate total and to the
	/// lifetime MoneyEarnsInCrates counter, which starts at 0 when not yet stored.
	/// </summary>
	void	GiveMoneyInCrates(int amount) {
		Valbezo.ShopItem	money = Valbezo.Shop.Instance.GetShopItem(Valbezo.Shop.Instance.MoneyName);

		money.Give(amount, false);

		_nbDollarsInCrate	+= amount;

		int	moneyEarnsInCrates;

		if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "MoneyEarnsInCrates", out moneyEarnsInCrates) == false)
			moneyEarnsInCrates = 0;

		UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, "MoneyEarnsInCrates", moneyEarnsInCrates + amount);
	}

	void				ContinueHasBeenUsed() {
		_nbUsedContinues++;
	}

	void				MissionHasBeenSurrendered() {
		_missionHasBeenSurrendered	= true;
	}

	/// <summary>
	/// Adds this mission's time, points and kill count to the lifetime totals. EndMission calls it
	/// after points were doubled on victory, so the doubled score is what gets added.
	/// </summary>
	void	SaveTotalScore() {
		float totalTimePlayed = 0f;

		UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "TotalTimePlayed", out totalTimePlayed);

		totalTimePlayed	+= _missionTime;

		UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, "TotalTimePlayed", totalTimePlayed);

		int	totalScore = 0;

		UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "TotalScore", out totalScore);

		totalScore	+= _nbPoints;

		UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, "TotalScore", totalScore);

		int	totalEnemiesKilled = 0;

		UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "TotalEnemiesKilled", out totalEnemiesKilled);

		totalEnemiesKilled	+= _nbKilledThisMission;

		UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, "TotalEnemiesKilled", totalEnemiesKilled);
	}

	/// <summary>
	/// Runs the end-of-mission steps in a fixed order: victory bookkeeping, times, high score,
	/// dollar bonus, analytics, XP, lifetime totals, medals, then one Synchronize. Every step after
	/// the doubling reads the doubled score.
	/// </summary>
	void				EndMission(bool bVictory, WaveManager.MissionDescription missionDescription) {
		int	xpAdditionnalBonus = 0;
		_hasProcessEndMission = true;

		bool	firstWin = false;
		string	levelName = LoadingSceneManager.CurrentLevelName;

		// See if the end mission is Victory or not...
		if (bVictory) {
			// Victory doubles the whole mission score before anything is stored; for example, 1500
			// points become 3000 for the high score, the dollar bonus, XP and medals.
			_nbPoints *= 2;

			WaveManager.EMission eMission = missionDescription.missionType == WaveManager.EMission.E_MISSION_TUTO ? WaveManager.EMission.E_MISSION_EASY : missionDescription.missionType;

			bool alreadyWon;
			// First win means this level and mission type were not yet stored as won; tutorial
			// missions use the easy key.
			if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, levelName + eMission, out alreadyWon) == false || alreadyWon == false) {
				firstWin = true;
			}
			else {
				firstWin = false;
			}

			bool	success;

			// The extra XP for a first win depends on the easy result only. Because it is checked
			// before the win is stored below, a first easy win still gets it.
			if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, levelName + WaveManager.EMission.E_MISSION_EASY, out success) == false || success == false) {
				xpAdditionnalBonus = StaticGameData.mapInfoByMapName[levelName].additionalXpAtFirstWin;
			}

			// Stored before the hard-win count below, so the level just won is included in that
			// count.
			UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, levelName + eMission, true);

			if (eMission == WaveManager.EMission.E_MISSION_HARD) {
				int success_count = 0;

				// Counts maps with a stored hard win across all maps, and unlocks the achievement
				// once the count reaches the threshold in StaticGameData.
				foreach (StaticGameData.MapInfo info in StaticGameData.mapInfos) {
					string key = info.mapName;
					bool win = false;
					if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, key + WaveManager.EMission.E_MISSION_HARD, out win) == true && win == true) {
						success_count++;
					}
				}

				if (success_count >= StaticGameData.achievement12number && AchievementsLeaderboards.instance != null) {
					AchievementsLeaderboards.instance.UnlockAchievements(E_ACHIEVEMENTS.E_ACHIEVEMENT_12);
				}
			}
		}

		CheckTimes(levelName, missionDescription);

		CheckHighScore(levelName, missionDescription);

		int earnDollarsBonus	= GiveMoneyInBonus(_nbPoints, missionDescription.missionType);

		// Analytics uses the mission's bonus plus crate dollars and the map's position in
		// StaticGameData.mapInfos.
		FlurryMissionEvents(missionDescription.missionType == WaveManager.EMission.E_MISSION_HARD, earnDollarsBonus + NbDollarsEarnedThisMission, NbPoints, _nbUsedContinues, bVictory, _missionHasBeenSurrendered, firstWin, System.Array.FindIndex(StaticGameData.mapInfos, (mapInfo) => mapInfo.mapName.Equals(levelName)));

		// A loss in a tutorial flagged as not losable gives no XP; the previous level info is
		// still filled so the result screen has data.
		if (TutoManager.Instance != null && TutoManager.Instance.MissionIsNotLoosable && !bVictory) {
			_nbXpEarned = 0;
			_hasBeenPromotedThisMission	= false;
			_previousLevelInfo = GetCurrentLevelInfo();
		}
		else {
			ProcessXp(missionDescription.missionType, xpAdditionnalBonus);
		}

		SaveTotalScore();

		CheckMedals(bVictory, levelName, missionDescription);

		// One Synchronize after all the writes above.
		UserSettings.Instance.Synchronize();
	}

	/// <summary>
	/// Keeps the largest mission time per level and mission type, using 0 when none is stored, and
	/// counts how many times the mission has ended.
	/// </summary>
	void				CheckTimes(string levelName, WaveManager.MissionDescription missionDescription) {
		string	key = levelName + missionDescription.missionType.ToString() + "BestTime";

		float	bestTime;

		if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, key, out bestTime) == false)
			bestTime = 0f;
		if (_missionTime > bestTime)
			UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, key, _missionTime);

		string	tpKey = levelName + missionDescription.missionType.ToString() + "TimesPlayed";

		int 	times;

		if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, tpKey, out times) == false)
			times = 0;
		UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, tpKey, times + 1);
	}

	/// <summary>
	/// Stores a new per-level high score and adds only the improvement to the category's running
	/// total, which is also sent to the leaderboard. For example, a stored 500 and a new 800 store
	/// 800 and add 300; with nothing stored, all 800 is added.
	/// </summary>
	void				CheckHighScore(string levelName, WaveManager.MissionDescription missionDescription) {
		string	key				= levelName + (missionDescription.missionType == WaveManager.EMission.E_MISSION_TUTO ? WaveManager.EMission.E_MISSION_EASY : missionDescription.missionType).ToString() + "HighScore";
		int		scoreBeforeEnd	= 0;

		// When a score is stored, _highScoreInThisMission keeps that previous value even if it is
		// beaten; only the first-time branch sets it to the current points.
		if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, key, out _highScoreInThisMission)) {
			if (_highScoreInThisMission < _nbPoints) {
				UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, key, _nbPoints);
				_isHighScore = true;
				scoreBeforeEnd = _nbPoints - _highScoreInThisMission;
			}
		}
		else {
			_highScoreInThisMission = _nbPoints;
			_isHighScore = true;
			scoreBeforeEnd = _nbPoints;
			UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, key, _nbPoints);
		}

		// check if its a highscore
		if (_isHighScore) {
			string			scoreType;
			E_LEADERBOARDS	leaderboardType;

			// Endless levels are detected by the level name and all go to the survival category,
			// whatever the mission type.
			if (levelName.Contains("Endless") || levelName.Contains("endless")) {
				scoreType		= "HighScoreSurvival";
				leaderboardType	= E_LEADERBOARDS.E_LEADERBOARD_SURVIVAL;
			}
			else {
				if (missionDescription.missionType == WaveManager.EMission.E_MISSION_EASY ||
					missionDescription.missionType == WaveManager.EMission.E_MISSION_TUTO) {
					scoreType		= "HighScoreCampaignEasy";
					leaderboardType	= E_LEADERBOARDS.E_LEADERBOARD_CAMPAIGN_EASY;
				}
				else if (missionDescription.missionType == WaveManager.EMission.E_MISSION_HARD) {
					scoreType		= "HighScoreCampaignHard";
					leaderboardType	= E_LEADERBOARDS.E_LEADERBOARD_CAMPAIGN_HARD;
				}
				else {
					// The new high score is already stored by now; only the category total and
					// leaderboard are skipped.
					Debug.LogError("Unknown mission type...");
					return;
				}
			}

			int	totalScore;

			if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, scoreType, out totalScore) == false)
				totalScore = 0;

			UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, scoreType, totalScore + scoreBeforeEnd);

			if (AchievementsLeaderboards.instance != null)
				AchievementsLeaderboards.instance.SetHighScore(leaderboardType, totalScore + scoreBeforeEnd);
		}
	}

	/// <summary>
	/// Loads the medals already stored for this level, then awards any newly met ones. A medal
	/// earned earlier is never awarded again, so the just-earned flags mark only this mission's new
	/// medals.
	/// </summary>
	void				CheckMedals(bool bVictory, string levelName, WaveManager.MissionDescription missionDescription) {
		_hasEarnedServiceCross	= HasAlreadyEarnedMedal(levelName, EMedal.E_MEDAL_SERVICE_CROSS);
		_hasEarnedServiceStar	= HasAlreadyEarnedMedal(levelName, EMedal.E_MEDAL_SERVICE_STAR);
		_hasEarnedSoldierMedal	= HasAlreadyEarnedMedal(levelName, EMedal.E_MEDAL_SOLDIER_MEDAL);

		_hasJustEarnedServiceCross	= false;
		_hasJustEarnedServiceStar	= false;
		_hasJustEarnedSoldierMedal	= false;

		if (_hasEarnedServiceCross == false && _nbKilledThisMission >= StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].serviceCrossAmount) {
			_hasJustEarnedServiceCross	= true;
			_hasEarnedServiceCross	= true;
			GiveMedal(levelName, EMedal.E_MEDAL_SERVICE_CROSS);
		}

		// Compared with the doubled score on victory.
		if (_hasEarnedServiceStar == false && _nbPoints >= StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].serviceStarAmount) {
			_hasJustEarnedServiceStar	= true;
			_hasEarnedServiceStar	= true;
			GiveMedal(levelName, EMedal.E_MEDAL_SERVICE_STAR);
		}

		// Endless levels award this medal for time survived, in minutes against
		// soldierMedalAmount. Other levels need a victory with the bunker having lost at most
		// soldierMedalAmount hit points, e.g. max 100 and amount 20 need at least 80 left.
		if (_hasEarnedSoldierMedal == false) {
			HittableProperties bunkerProperties = Bunker.Instance.hitPointProperties;
			if (levelName.Contains("Endless") || levelName.Contains("endless")) {
				if (_missionTime / 60 >= StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].soldierMedalAmount) {
					_hasJustEarnedSoldierMedal = true;
					_hasEarnedSoldierMedal = true;
					GiveMedal(levelName, EMedal.E_MEDAL_SOLDIER_MEDAL);
				}
			}
			else {
				if (bVictory && bunkerProperties.hitPoint >= bunkerProperties.maxHitPoint - StaticGameData.mapInfoByMapName[LoadingSceneManager.CurrentLevelName].soldierMedalAmount) {
					_hasJustEarnedSoldierMedal = true;
					_hasEarnedSoldierMedal = true;
					GiveMedal(levelName, EMedal.E_MEDAL_SOLDIER_MEDAL);
				}
			}
		}
	}

	/// <summary>
	/// Converts points to dollars with the hard or easy factor, rounding down; for a factor of 0.1,
	/// 1234 points give 123. Every non-hard type uses the easy factor. Gives the money and adds it
	/// to the lifetime MoneyEarnsInBonus counter.
	/// </summary>
	int					GiveMoneyInBonus(int nbPoints, WaveManager.EMission eMission) {
		Valbezo.ShopItem	money;
		float factor	= eMission == WaveManager.EMission.E_MISSION_HARD ? StaticGameData.scoreToDollarBonusFactorHard : StaticGameData.scoreToDollarBonusFactorEasy;

		_nbBonusDollars = Mathf.FloorToInt(nbPoints * factor);

		money = Valbezo.Shop.Instance.GetShopItem(Valbezo.Shop.Instance.MoneyName);

		money.Give(_nbBonusDollars, false);

		int	moneyEarnsInBonus;

		if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "MoneyEarnsInBonus", out moneyEarnsInBonus) == false)
			moneyEarnsInBonus = 0;

		UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, "MoneyEarnsInBonus", moneyEarnsInBonus + _nbBonusDollars);

		return _nbBonusDollars;
	}

	/// <summary>
	/// Takes the level info before giving XP so the change can be compared afterwards. The stored
	/// result is what GiveXp actually granted, which can be less than the computed amount.
	/// </summary>
	void				ProcessXp(WaveManager.EMission missionType, int additionalXp) {
		_previousLevelInfo = GetCurrentLevelInfo();

		float factor	= missionType == WaveManager.EMission.E_MISSION_HARD ? StaticGameData.scoreToXpFactorHard : StaticGameData.scoreToXpFactorEasy;

		_nbXpEarned = Mathf.FloorToInt(_nbPoints * factor);

		_nbXpEarned = GiveXp(_nbXpEarned + additionalXp, true);

		LevelInfo	current = GetCurrentLevelInfo();

		// GiveXp raises the level index by at most one per call, so at most one level's gifts are
		// given here.
		if (current.levelIndex > _previousLevelInfo.levelIndex) {
			_hasBeenPromotedThisMission = true;
			StaticGameData.levels[current.levelIndex].ThisLevelHasBeenReached(current.levelIndex);
		}
	}

	/// <summary>
	/// Medal keys are the level name followed by the medal's enum name; a missing key means not
	/// earned.
	/// </summary>
	static bool				HasAlreadyEarnedMedal(string levelName, EMedal eMedal) {
		bool	success;
		string	key = levelName + eMedal.ToString();

		if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, key, out success))
			return success;
		return false;
	}

	void				GiveMedal(string levelName, EMedal eMedal) {
		string	key = levelName + eMedal.ToString();

		UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, key, true);
	}

	static void			FlurryMissionEvents(bool hard, int totalMoneyOverMission, int score, int nbUseOfContinues, bool victory, bool surrendered, bool firstWin, int levelIndex) {
		// Builds a key such as winEliteMission3 for a hard victory on the third map, or
		// loseRookieMission1 for a lost non-hard mission on the first map.
		string eventKey         = (victory ? "win" : "lose") + (hard ? "Elite" : "Rookie") + "Mission" + (levelIndex + 1).ToString();
		Dictionary<string, string> parameters    = new Dictionary<string, string>();

		parameters.Add("Score", score.ToString());
		parameters.Add("CurrencyWon", totalMoneyOverMission.ToString());
		parameters.Add("NumberOfContinuesUsed", nbUseOfContinues.ToString());
		if (victory) {
			parameters.Add("FirstTimeWin", firstWin.ToString());
		}
		else {
			parameters.Add("Surrendered", surrendered.ToString());
		}

		Analytics.instance.LogEvent(eventKey, parameters);
	}

	#region private functions

	/// <summary>
	/// Only logs; the guarded getters still return whatever value they hold.
	/// </summary>
	void	LogIfMissionHasNotEnded(string sGetter) {
		if (_hasProcessEndMission == false) {
			Debug.LogError(sGetter + " should not be accessed before end mission has been processed!!!");
		}
	}

	/// <summary>
	/// Recomputes the multiplier from the timers and streak, plays a sound when it rises to x2 or
	/// more, and raises MultiplierHasChangedEvent whenever it differs from before.
	/// </summary>
	void			UpdateCurrentMultiplier() {

		if (useMultiplier) {

			int	oldMultiplicator = _currentMultiplicator;

			// During the grace window, the multiplier only changes when the new streak matches or
			// beats it, and the grace window then stops so the streak rules apply again.
			if (multiplierTimer.inTimer) {
				int	superMultiplier = MultiplierFromKillStreak();

				if (superMultiplier >= _currentMultiplicator) {
					_currentMultiplicator = superMultiplier;
					multiplierTimer.Stop();
				}
			}
			else {
				if (killStreakTimer.inTimer) {
					_currentMultiplicator = MultiplierFromKillStreak();
				}
				else {
					_currentMultiplicator = 1;
				}
			}

			// For example, going from x2 to x3 plays _multipliersSounds[1]; with three clips,
			// reaching x5 plays nothing because 5 - 2 is past the last index.
			if (_currentMultiplicator > oldMultiplicator &&
				 _currentMultiplicator >= 2 &&
				 _currentMultiplicator - 2 < _multipliersSounds.Length) {
				CameraController cameraController = CameraController.Instance;
				AudioSource overrideSource = AudioManager.Instance.PlaySoundAtPos(_multipliersSounds[_currentMultiplicator - 2], cameraController.transform.position);
				if (overrideSource != null) {
					// The sound follows the camera after it starts.
					overrideSource.transform.parent = cameraController.transform;
				}
			
			}

			if (_currentMultiplicator != oldMultiplicator && MultiplierHasChangedEvent != null) {
				MultiplierHasChangedEvent(oldMultiplicator, _currentMultiplicator);
			}
		}
	}

	/// <summary>
	/// Counts thresholds from the start of the list up to the first one above the streak, then adds
	/// 1. With thresholds 3, 6, 10 a streak of 7 gives 3 and a streak of 2 gives 1; an empty list
	/// gives 1.
	/// </summary>
	int				MultiplierFromKillStreak() {
		int	multiplier = 0;

		for (; multiplier < killStreakThresholds.Count ; multiplier++) {
			if (killStreakThresholds[multiplier] > _currentKillStreak)
				break;
		}

		return(multiplier + 1);
	}

	#region CALLBACK

	/// <summary>
	/// Hittables not marked as participating in the score add no points, streak or multiplier
	/// change.
	/// </summary>
	void				SomethingHasDied(Hittable deadHittable) {
		if (deadHittable.scoreProperties.participateInScore == true) {
			// Uses the multiplier in force before this kill; a 50-point target at x2 gives 100
			// even if this kill raises the multiplier.
			int nbPointsGiven = _currentMultiplicator * deadHittable.scoreProperties.numberOfPoint;
			_nbPoints += nbPointsGiven;

			// Each scoring kill restarts the streak window, so the streak runs as long as kills
			// keep coming before it ends.
			killStreakTimer.ResetTimer();

			_currentKillStreak++;

			if (killStreakMentionsByThreshold.ContainsKey(_currentKillStreak) && killStreakMentionHaveBeenEarnedEvent != null) {
				killStreakMentionHaveBeenEarnedEvent(killStreakMentionsByThreshold[_currentKillStreak]);
			}

			if (PointsHaveBeenEarnedEvent != null)
				PointsHaveBeenEarnedEvent(nbPointsGiven, _currentMultiplicator, deadHittable);

			UpdateCurrentMultiplier();
		}
	}

	/// <summary>
	/// Starts the grace window only if it is not already running, so a later lapse does not extend
	/// it. The streak restarts from 0 while the multiplier is kept.
	/// </summary>
	void				KillStreakTimerHasEnded() {
		if (multiplierTimer.inTimer == false) {
			multiplierTimer.ResetTimer();
		}

		_currentKillStreak = 0;
	}

	/// <summary>
	/// Recomputes the multiplier once the grace window ends; with neither timer running it falls
	/// back to 1.
	/// </summary>
	void				MultiplierTimerHasEnded() {
		UpdateCurrentMultiplier();
	}
	#endregion
	#endregion

	#region public functions
	int		_currentMultiplicator	= 1;

	int		_currentKillStreak		= 0;

	float	_missionTime			= 0f;

	public float			MissionTime {
		get { return(_missionTime); }
	}

	int		_nbPoints				= 0;
	public int				NbPoints {
		get { return(_nbPoints); }
	}

	/// <summary>
	/// -1 until CheckHighScore runs.
	/// </summary>
	int		_highScoreInThisMission	= -1;
	public int				HighScoreForThisMission {
		get {
			LogIfMissionHasNotEnded("HighScoreForThisMission");
			return(_highScoreInThisMission);
		}
	}

	bool	_isHighScore			= false;
	public bool				IsHighScore {
		get {
			LogIfMissionHasNotEnded("IsHighScore");
			return(_isHighScore);
		}
	}

	int		_nbDollarsInCrate		= 0;

	int		_nbBonusDollars			= 0;

	int		_nbXpEarned				= 0;
	public int				NbXpEarned {
		get {
			LogIfMissionHasNotEnded("NbXpEarned");
			return(_nbXpEarned);
		}
	}

	int		_nbUsedContinues		= 0;
	bool	_missionHasBeenSurrendered	= false;

	int		_nbKilledThisMission	= 0;
	public int				NbKilledThisMission {
		get { return(_nbKilledThisMission); }
	}

	LevelInfo _previousLevelInfo;
	public LevelInfo		PreviousLevelInfo {
		get { return _previousLevelInfo; }
		set { _previousLevelInfo = value; }
	}

	/// <summary>
	/// Includes medals earned on earlier runs of this level, as loaded by CheckMedals.
	/// </summary>
	public bool				IsMedalEarned(EMedal eMedal) {
		LogIfMissionHasNotEnded("IsMedalEarned");
		switch (eMedal) {
		case EMedal.E_MEDAL_SERVICE_CROSS:
			return(_hasEarnedServiceCross);
		case EMedal.E_MEDAL_SERVICE_STAR:
			return(_hasEarnedServiceStar);
		case EMedal.E_MEDAL_SOLDIER_MEDAL:
			return(_hasEarnedSoldierMedal);
		default:
			break;
		}
		return(false);
	}

	public bool				IsMedalEarnedThisMission(EMedal eMedal) {
		LogIfMissionHasNotEnded("IsMedalEarnedThisMission");
		switch (eMedal) {
		case EMedal.E_MEDAL_SERVICE_CROSS:
			return(_hasJustEarnedServiceCross);
		case EMedal.E_MEDAL_SERVICE_STAR:
			return(_hasJustEarnedServiceStar);
		case EMedal.E_MEDAL_SOLDIER_MEDAL:
			return(_hasJustEarnedSoldierMedal);
		default:
			break;
		}
		return(false);
	}

	bool					_hasEarnedServiceCross		= false;
	bool					_hasEarnedServiceStar		= false;
	bool					_hasEarnedSoldierMedal		= false;

	bool					_hasJustEarnedServiceCross		= false;
	bool					_hasJustEarnedServiceStar		= false;
	bool					_hasJustEarnedSoldierMedal		= false;
	
	bool					_hasProcessEndMission		= false;
	bool					_hasBeenPromotedThisMission	= false;
	public bool				HasBeenPromotedThisMission {
		get {
			LogIfMissionHasNotEnded("HasBeenPromotedThisMission");
			return(_hasBeenPromotedThisMission);
		}
	}

	bool					_hasEarnedWarGoodyInThisMission	= false;
	int						_warGoodyCollectionIndex	= -1;
	int						_warGoodyIndex				= -1;
	public bool				HasEarnedWarGoodyInThisMission {
		get { return(_hasEarnedWarGoodyInThisMission); }
	}

	public int				CurrentMultiplier {
		get { return(_currentMultiplicator); }
	}

	/// <summary>
	/// Fraction of the streak window still left, 1 right after a kill and nearing 0 as it runs out;
	/// 0 during the grace window or with no streak.
	/// </summary>
	public float			KillStreakRatio {
		get {
			if (multiplierTimer.inTimer == true)
				return(0f);
			if (killStreakTimer.inTimer == true) {
				return(1f - killStreakTimer.timerRatio);
			}
			return(0f);
		}
	}

	/// <summary>
	/// While the streak window runs with a multiplier above 1 the bar shows full; during the grace
	/// window it shows the grace time left.
	/// </summary>
	public float			MultiplierRatio {
		get {
			if (multiplierTimer.inTimer == true && _currentMultiplicator > 1) {
				return(1f - multiplierTimer.timerRatio);
			}
			if (killStreakTimer.inTimer == true && _currentMultiplicator > 1) {
				return 1f;
			}
			return(0f);
		}
	}

	public int				WonWarGoodyCollectionIndex {
		get { return(_warGoodyCollectionIndex); }
	}

	public int				WonWarGoodyIndex {
		get { return(_warGoodyIndex); }
	}

	#region "static info exposed"
	/// <summary>
	/// Once every map is won on easy, the index equals the map count and is clamped to the last
	/// map.
	/// </summary>
	public static string	CurrentMissionName() {
		return(StaticGameData.mapInfos[Mathf.Min(CurrentMissionIndex(), StaticGameData.mapInfos.Length - 1)].mapName);
	}

	public static int		CurrentMissionNumber() {
		return(CurrentMissionIndex() + 1);
	}

	/// <summary>
	/// Gives XP within the current level. Reaching the threshold moves up one level: with clamping,
	/// only the amount needed counts and the level XP resets to 0. For example, 80 of 100 plus 50
	/// gives 20 and starts the next level at 0. At the last level, crossing gives nothing and
	/// stores nothing.
	/// </summary>
	static int GiveXp(int amount, bool clampAtNextLevel) {
		int currentXp = TotalXp;
		LevelInfo current = GetCurrentLevelInfo();
		int deltaXp = 0;
		
		if (current.nextLevelXp <= currentXp + amount) {
			if (LevelIndex >= StaticGameData.levels.Length - 1) {
				deltaXp = 0;
			}
			else {
				deltaXp = clampAtNextLevel ? current.nextLevelXp - currentXp : amount;
				// Without clamping, the overflow is carried into the next level: 80 of 100 plus 50
				// starts it at 30.
				TotalXp = clampAtNextLevel ? 0 : amount + currentXp - current.nextLevelXp;
				LevelIndex = Mathf.Min(StaticGameData.levels.Length - 1, LevelIndex + 1);

			}
		}
		else {
			deltaXp = amount;
			TotalXp = amount + currentXp;
		}
		
		return deltaXp;
	}

	/// <summary>
	/// Builds a fresh snapshot from the stored level index and XP each time; later changes to
	/// storage do not update an earlier snapshot.
	/// </summary>
	public static LevelInfo GetCurrentLevelInfo() {
		LevelInfo result = new LevelInfo();
		Level currentLevel = StaticGameData.levels[LevelIndex];

		result.currentXp = TotalXp;
		result.levelIndex = LevelIndex;
		result.nextLevelXp = currentLevel.xpThreshold;
		result.keyLoc = currentLevel.levelKeyLoc;
		result.spriteName = currentLevel.levelSpriteName;

		return result;
	}
	
	public static int GetCurrentLevel() {
		return LevelIndex + 1;
	}

	/// <summary>
	/// XP earned inside the current level, not lifetime XP, since GiveXp resets or reduces it on
	/// each level-up.
	/// </summary>
	static public int TotalXp {
		get {
			int totalXp;

			if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "totalXp", out totalXp))
				return totalXp;
			return 0;
		}
		private set {
			UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, "totalXp", value);
		}
	}

	/// <summary>
	/// Stored under the same key that Level.ThisLevelHasBeenReached writes.
	/// </summary>
	static public int LevelIndex {
		get {
			int levelIndex;
			
			if (UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, "playerLevelIndex", out levelIndex))
				return levelIndex;
			return 0;
		}
		private set {
			UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, "playerLevelIndex", value);
		}
	}
	#endregion
	#endregion

	/// <summary>
	/// Counts leading maps in StaticGameData.mapInfos with a stored easy win, stopping at the first
	/// map not won, so a later won map after an unwon one is not counted.
	/// </summary>
	static int		CurrentMissionIndex() {
		int missionIndex = 0;

		foreach (StaticGameData.MapInfo info in StaticGameData.mapInfos) {
			bool success = false;

			if ( UserSettings.Instance.GetStoredValue(Game.EEnvDict.ENV_GLOBAL, info.mapName + WaveManager.EMission.E_MISSION_EASY, out success) == false || success == false) {
				break;
			}

			missionIndex++;
		}

		return(missionIndex);
	}

	#region LEVEL

	// Public class API
	public class LevelInfo {
		public string keyLoc;
		public string spriteName;
		public int nextLevelXp;
		public int currentXp;

		public int levelIndex;

		public override string ToString() {
			return ("[LevelInfo] : " + keyLoc + " currentXp = " + currentXp + " progression = " + Progression);
		}

		public int CurrentLevelDeltaXp {
			get {
				return nextLevelXp;
			}
		}

		/// <summary>
		/// Ratio of level XP to the level threshold, clamped to 0..1; e.g. 30 of 120 gives 0.25,
		/// and a threshold of 0 or less counts as complete.
		/// </summary>
		public float Progression {
			get {
				if (CurrentLevelDeltaXp <= 0)
					return 1;
				return Mathf.Clamp01((float)currentXp / (float)nextLevelXp);
			}
		}

		public int CurrentXpInLevel {
			get { return currentXp; }
		}
	}

	// Static class API
	public class Level {
		public string levelKeyLoc;
		public string levelSpriteName;
		public int xpThreshold;
		KeyValuePair<string, int>[] _shopGifts = new KeyValuePair<string, int>[0];

		/// <summary>
		/// Copies the gift pairs into an array owned by this level.
		/// </summary>
		public Level(string name, string spriteName, int upToXp, params KeyValuePair<string, int>[] shopItemGifts) {
			levelKeyLoc = name;
			levelSpriteName = spriteName;
			xpThreshold = upToXp;
			_shopGifts = new KeyValuePair<string, int>[shopItemGifts.Length];
			for (int i = 0 ; i < shopItemGifts.Length ; i++) {
				_shopGifts[i] = new KeyValuePair<string, int>(shopItemGifts[i].Key, shopItemGifts[i].Value);
			}
		}

		/// <summary>
		/// Stores the level index and gives each gift to its shop item; an unknown item logs an
		/// error and the remaining gifts are still given.
		/// </summary>
		public void ThisLevelHasBeenReached(int levelIndex) {
			UserSettings.Instance.SetStoredValue(Game.EEnvDict.ENV_GLOBAL, "playerLevelIndex", levelIndex);

			foreach (KeyValuePair<string, int> kv in _shopGifts) {
				Valbezo.ShopItem shopItem = Valbezo.Shop.Instance.GetShopItem(kv.Key);

				if (shopItem != null) {
					shopItem.Give(kv.Value, false);
				}
				else {
					Debug.LogError("[Level-Up] Unknown shop item for gift : " + kv.Value);
				}
			}
		}
	}
	#endregion
}
