/*
 * Shows the dollar popup, choosing between an in-app purchase section and a no-purchase section
 * from the build's application type, and pauses the game scene while it is open. ShowPopup records
 * whether the scene was already paused, so OnExit, reached through the back action, resumes it
 * only when this popup did the pausing.
 */
using UnityEngine;


public class PopupDollar : AbstractValbezoPopup
{
	bool	_wasPausedBeforeShowPopup;
	[SerializeField]	GameObject _inAppGameObject;
	[SerializeField]	GameObject _noInAppGameObject;
	
	public override void ShowPopup(object[] args)
	{
		// The build counts as demo unless its config sets the application type to "premium"; if
		// the variable is missing, the demo branch is kept.
		bool isDemo = true;
		if (BuildConfigVariables.Instance.ContainsVariable("valbezo.application.type") == true)
		{
			isDemo = !BuildConfigVariables.Instance["valbezo.application.type"].Equals("premium");
		}
		
		if (_inAppGameObject != null)
		{
			_inAppGameObject.SetActive(isDemo);
		}
		if (_noInAppGameObject != null)
		{
			_noInAppGameObject.SetActive(!isDemo);
		}
		
		if (isDemo == true)
		{
			// Purchase items are set up only in demo builds, where the in-app section is the one
			// shown.
			DollarPurchaseItem[] dollarPurchaseItems = GetComponentsInChildren<DollarPurchaseItem>();
			foreach (DollarPurchaseItem dollarPurchaseItem in dollarPurchaseItems)
			{
				dollarPurchaseItem.Init();
			}
		}
		
		_wasPausedBeforeShowPopup = (InGameScene.IsInGame && InGameScene.Paused);
		if (InGameScene.IsInGame == true)
		{
			InGameScene.Pause();
		}
	}
	
	void	OnExit()
	{
		OnFinish();
		if (InGameScene.IsInGame == true && _wasPausedBeforeShowPopup == false)
		{
			InGameScene.Resume();
		}
	}

	public override void OnBackActionCalled()
	{
		OnExit();
	}
}
