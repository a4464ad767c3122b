/*
 * Holds the profile screen's handlers. onSwitchMiddle destroys each object in _deactivateOnAndroid
 * and moves the stats button to _statsPosition, and onSwitchFinished asks for the bottom banner.
 * The remaining handlers open achievements or one of three leaderboards.
 */
using UnityEngine;

public class ProfileScreen : MonoBehaviour
{
	[SerializeField] GameObject _statsButton;
	[SerializeField] System.Collections.Generic.List<GameObject> _deactivateOnAndroid;
	[SerializeField] Vector3 _statsPosition = Vector3.zero;

	void		onSwitchMiddle()
	{
		foreach(GameObject go in _deactivateOnAndroid)
		{
			Destroy(go);
		}
		
		_statsButton.transform.localPosition = _statsPosition;
	}

	void		onSwitchFinished()
	{
		NavigationManager.Instance.AskForBannerChangeState(NavigationManager.EBanner.BottomBanner, true);
	}

	void 		OnOpenAchievements()
	{
		Valbezo.AchievementsLeaderboards.instance.OpenAchievements();
	}

	void		OnOpenLeaderboardCampaign()
	{
		// Campaign maps to the easy leaderboard and Elite to the hard one.
		Valbezo.AchievementsLeaderboards.instance.OpenLeaderboards(Valbezo.E_LEADERBOARDS.E_LEADERBOARD_CAMPAIGN_EASY);
	}
	
	void		OnOpenLeaderboardElite()
	{
		Valbezo.AchievementsLeaderboards.instance.OpenLeaderboards(Valbezo.E_LEADERBOARDS.E_LEADERBOARD_CAMPAIGN_HARD);
	}
	
	void		OnOpenLeaderboardSurvival()
	{
		Valbezo.AchievementsLeaderboards.instance.OpenLeaderboards(Valbezo.E_LEADERBOARDS.E_LEADERBOARD_SURVIVAL);
	}
}
