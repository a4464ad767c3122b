namespace Valbezo
{
	// In the profile screen's order; the debug console (TestGameCenter SetHighScore N) counts them from 0.
	public enum E_LEADERBOARDS
	{
		E_LEADERBOARD_CAMPAIGN_EASY,
		E_LEADERBOARD_CAMPAIGN_HARD,
		E_LEADERBOARD_SURVIVAL
	}
}
