/*
 * Lets the player share a rank promotion on Facebook, with a localised caption naming the rank
 * from _rankKeyLoc. The object hides itself on enable when there is no valid Facebook session. A
 * share click requests the post dialog, logs a "Posts" analytics event and unlocks an achievement
 * when the achievements service exists.
 */
using System;
using UnityEngine;
using Valbezo;
using System.Collections.Generic;

public class SharePromotion : MonoBehaviour {
	
	#region Serialized Data
	[SerializeField]
	private string _rankKeyLoc = string.Empty;
	#endregion

	private void OnEnable()
	{
		if (!Facebook.Instance.IsSessionValid())
		{
			gameObject.SetActive(false);
		}
	}
	
	private void OnShareClick()
	{
        string caption = LocManager.GetLocalisation ("Facebook_PromotionFeed_Caption");
        string rankName = LocManager.GetLocalisation(_rankKeyLoc);
        // The localised caption carries an @RankName@ placeholder that is replaced by the
        // localised rank name.
        caption = caption.Replace("@RankName@", rankName);


        Facebook.Instance.ShowPostMessageDialogWithOptions(LocManager.GetLocalisation("Facebook_PromotionFeed_LinkAddress"),
			LocManager.GetLocalisation ("Facebook_PromotionFeed_LinkName"),
			LocManager.GetLocalisation ("Facebook_PromotionFeed_ImageAddress"),
			caption);
		
        // The event is logged as soon as the dialog is requested, without waiting for any result
        // from it.
        Dictionary<string, string> paramEvent = new Dictionary<string, string>();
        paramEvent.Add("Category", "Promotion");
        // This is the 1-based position of the current level in mapInfos. A level that is not
        // listed gives FindIndex -1, which becomes "0".
        paramEvent.Add("PlayedMission", (Array.FindIndex(StaticGameData.mapInfos, (info) => info.mapName == LoadingSceneManager.CurrentLevelName) + 1).ToString());
        paramEvent.Add("CurrentMission", ScoreManager.CurrentMissionNumber().ToString());
        paramEvent.Add("XPLevel", ScoreManager.GetCurrentLevel().ToString());
        Analytics.instance.LogEvent("Posts", paramEvent);

        if (AchievementsLeaderboards.instance != null)
        {
            AchievementsLeaderboards.instance.UnlockAchievements(Valbezo.E_ACHIEVEMENTS.E_ACHIEVEMENT_03);
        }
	}
}
