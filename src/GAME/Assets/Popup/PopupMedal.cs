/*
 * Shows a medal with a localised title and description, marked earned or not, and on OK can notify
 * a named scene object. ShowPopup expects five args: title key, description key, medal enum name,
 * a "true" or "false" earned flag, and the text that replaces @Objective@. It optionally takes a
 * GameObject name and a method name as well. The OK button is hidden on show, and UpdateSpecific
 * reveals it once _timeBeforeAllowOk seconds have accumulated. OnClickOK, also reached through the
 * back action, finishes the popup and then sends the stored method name to the target, with the
 * popup's GameObject as the argument.
 */
using UnityEngine;

public class PopupMedal : AbstractValbezoPopup
{
	[SerializeField]	UILabel titleLabel;
	[SerializeField]	UILabel descLabel;
	
	[SerializeField]	UISprite	_serviceCross;
	[SerializeField]	UISprite	_serviceCrossBackground;
	[SerializeField]	UISprite	_serviceStar;
	[SerializeField]	UISprite	_serviceStarBackground;
	[SerializeField]	UISprite	_soldierMedal;
	[SerializeField]	UISprite	_soldierMedalBackground;
	[SerializeField]	UISprite	_victoryAura;

	[SerializeField]	GameObject  _buttonOkGameObject;

	[SerializeField]    float _timeBeforeAllowOk = 1.0f;
    float _timeAccu = 0.0f;

    /// <summary>
    /// Looked up by name in ShowPopup when seven args are given; set to null when five are given.
    /// </summary>
    GameObject _target = null;
    string _targetFunctionName = string.Empty;

    void OnClickOK()
    {
        OnFinish();

        if (_target != null)
        {
            // DontRequireReceiver means a target without a matching method is skipped without an
            // error.
            _target.gameObject.SendMessage(_targetFunctionName, this.gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }
	
	public override void	UpdateSpecific()
	{
		_timeAccu += Time.deltaTime;
		
		if (_timeAccu >= _timeBeforeAllowOk)
		{
			_buttonOkGameObject.SetActive(true);
		}
	}

	public override void ShowPopup(object [] args)
	{
		if (args == null) return;
		// Any other arg count only logs, but the OK button is still hidden and the timer reset
		// below.
		if (args.Length != 5 && args.Length != 7)
		{
            Debug.Log("[PopupMedal] I need a title key loc, a description key loc, a medal, a medal status (earned or not) and a string to replace in the description. You can optionally pass a target and a function name.");
		}
		else
		{
			if (titleLabel != null)
			{
				titleLabel.KeyLoc = args[0] as string;
			}
			if (descLabel != null)
			{
				// The key is cleared so the label shows the text built here rather than a
				// localised key.
				descLabel.KeyLoc = string.Empty;
				
				string description = LocManager.GetLocalisation(args[1] as string);
                description = description.Replace("@Objective@", args[4] as string);
				descLabel.text = description;
			}
							
			// bool.Parse accepts "true" or "false" in any letter case, and the medal string must
			// name an EMedal member for Enum.Parse to succeed.
			HideAndDisplayMedals(args[2] as string, bool.Parse(args[3] as string));

            if (args.Length == 7)
            {
                _target = GameObject.Find(args[5] as string);
                _targetFunctionName = args[6] as string;
            }
            else
            {
                _target = null;
            }
		}
		
		if (_buttonOkGameObject != null)
		{
			_buttonOkGameObject.SetActive(false);
			_timeAccu = 0;
		}
	}

	/// <summary>
	/// Hides every medal sprite, then for the given medal shows the medal itself when won or its
	/// background when not won; the victory aura is shown only when won. A medal with no case
	/// leaves all six hidden.
	/// </summary>
	void	HideAndDisplayMedals(string medal, bool won)
	{
		SetActiveIfNotNull(false, _serviceCross);
		SetActiveIfNotNull(false, _serviceCrossBackground);
		SetActiveIfNotNull(false, _serviceStar);
		SetActiveIfNotNull(false, _serviceStarBackground);
		SetActiveIfNotNull(false, _soldierMedal);
		SetActiveIfNotNull(false, _soldierMedalBackground);
		
		SetActiveIfNotNull(won, _victoryAura);
		
		ScoreManager.EMedal eMedal = (ScoreManager.EMedal)System.Enum.Parse(typeof(ScoreManager.EMedal), medal);
		switch (eMedal)
		{
		case ScoreManager.EMedal.E_MEDAL_SERVICE_CROSS:
			SetActiveIfNotNull(won, _serviceCross);
			SetActiveIfNotNull(!won, _serviceCrossBackground);
			break;

		case ScoreManager.EMedal.E_MEDAL_SERVICE_STAR:
			SetActiveIfNotNull(won, _serviceStar);
			SetActiveIfNotNull(!won, _serviceStarBackground);
			break;
			
		case ScoreManager.EMedal.E_MEDAL_SOLDIER_MEDAL:
			SetActiveIfNotNull(won, _soldierMedal);
			SetActiveIfNotNull(!won, _soldierMedalBackground);
			break;
		}
	}
	
	void 		SetActiveIfNotNull(bool active, UISprite sprite)
	{
		if (sprite != null)
		{
			sprite.gameObject.SetActive(active);
		}
	}
		
	public override	void 	OnBackActionCalled()
	{
		OnClickOK();
	}
}
