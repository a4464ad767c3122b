/*
 * Shows a tutorial popup that pauses the game scene while open and hides OK until
 * _timeBeforeAllowOk seconds have passed. OnClickOK, also reached through the back action, resumes
 * the scene only if ShowPopup found it unpaused, then tells TutoManager that the popup is gone.
 */
using UnityEngine;

public class PopupTuto : AbstractValbezoPopup
{	
	bool	_wasPausedBeforeShowPopup;
	
	[SerializeField]	UIButton _buttonOk;

	[SerializeField]    float _timeBeforeAllowOk = 1.0f;
	float _timeAccu = 0.0f;
	bool	_bClosePopupCalled = false;

	void OnClickOK()
	{
		_bClosePopupCalled = true;
		OnFinish();
		if (InGameScene.IsInGame == true && _wasPausedBeforeShowPopup == false)
		{
			InGameScene.Resume();
		}
		if (TutoManager.Instance != null)
		{
			TutoManager.Instance.PopupHasDisapeared();
		}
	}

	/// <summary>
	/// Once closing starts, the timer stops and the button is no longer turned back on.
	/// </summary>
	public override void UpdateSpecific()
	{
		if (_bClosePopupCalled == false)
		{
			_timeAccu += Time.deltaTime;
			
			if (_timeAccu >= _timeBeforeAllowOk)
			{
				_buttonOk.gameObject.SetActive(true);
			}
		}
	}

	public override void ShowPopup(object [] args)
	{
		_bClosePopupCalled = false;
		_wasPausedBeforeShowPopup = (InGameScene.IsInGame && InGameScene.Paused);
		if (InGameScene.IsInGame == true)
		{
			InGameScene.Pause();
		}

		if (_buttonOk != null)
		{
			_buttonOk.gameObject.SetActive(false);
			_timeAccu = 0;
		}
	}

	public override	void 	OnBackActionCalled()
	{
		OnClickOK();
	}
}
