using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valbezo
{
	// Plain stand-in for the game centre (Google Play Games / Game Center): there is none on this player.
	// Unlocked achievements and the best score of each leaderboard are kept here, for this run, never sent;
	// IsAchievementUnlock answers from them. The game centre's screens are not shown. Every call is logged.
	public class AchievementsLeaderboards
	{
		private static AchievementsLeaderboards _instance = null;

		private readonly HashSet<E_ACHIEVEMENTS> _unlockedAchievements = new HashSet<E_ACHIEVEMENTS>();
		private readonly Dictionary<E_LEADERBOARDS, int> _highScores = new Dictionary<E_LEADERBOARDS, int>();

		public static AchievementsLeaderboards instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new AchievementsLeaderboards();
				}
				return _instance;
			}
		}

		public void Initialize()
		{
			Debug.Log("[AchievementsLeaderboards] Initialize: no game centre, achievements and scores are kept here only");
		}

		public void UnlockAchievements(E_ACHIEVEMENTS achievement)
		{
			if (!Enum.IsDefined(typeof(E_ACHIEVEMENTS), achievement))
			{
				Debug.LogWarning("[AchievementsLeaderboards] UnlockAchievements: no achievement " + (int)achievement);
				return;
			}
			if (_unlockedAchievements.Add(achievement))
			{
				Debug.Log("[AchievementsLeaderboards] Achievement unlocked: " + achievement + " (not sent)");
			}
			else
			{
				Debug.Log("[AchievementsLeaderboards] Achievement already unlocked: " + achievement);
			}
		}

		public bool IsAchievementUnlock(E_ACHIEVEMENTS achievement)
		{
			bool unlocked = _unlockedAchievements.Contains(achievement);
			Debug.Log("[AchievementsLeaderboards] IsAchievementUnlock(" + achievement + "): " + unlocked);
			return unlocked;
		}

		// A leaderboard keeps the best score it is given.
		public void SetHighScore(E_LEADERBOARDS leaderboard, int score)
		{
			if (!Enum.IsDefined(typeof(E_LEADERBOARDS), leaderboard))
			{
				Debug.LogWarning("[AchievementsLeaderboards] SetHighScore: no leaderboard " + (int)leaderboard);
				return;
			}
			int best;
			if (!_highScores.TryGetValue(leaderboard, out best) || score > best)
			{
				_highScores[leaderboard] = score;
				best = score;
			}
			Debug.Log("[AchievementsLeaderboards] SetHighScore(" + leaderboard + ", " + score + "): best " + best + " (not sent)");
		}

		public void OpenLeaderboards(E_LEADERBOARDS leaderboard)
		{
			Debug.Log("[AchievementsLeaderboards] OpenLeaderboards(" + leaderboard + "): no game centre, not shown");
		}

		public void OpenAchievements()
		{
			Debug.Log("[AchievementsLeaderboards] OpenAchievements: no game centre, not shown");
		}

		public void OpenGameCenter()
		{
			Debug.Log("[AchievementsLeaderboards] OpenGameCenter: no game centre, not shown");
		}
	}
}
