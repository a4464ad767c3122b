using UnityEngine;

/// <summary>
/// The popup of one war goody collection: shows the goody just won (its sprite, named after it, lit as the war
/// goodies screen lights an owned one) and how many goodies of the collection are owned. Its args are the
/// collection index, the goody index, the name of the object to answer (or null) and the function to call on OK.
/// </summary>
public class WarGoodyPopup : AbstractValbezoPopup
{
	[SerializeField]	UISprite	_warGoodySprite;
	[SerializeField]	UILabel		_countLabel;

	GameObject _target = null;
	string _targetFunctionName = string.Empty;

	void OnClickOK()
	{
		OnFinish();

		if (_target != null)
		{
			_target.SendMessage(_targetFunctionName, SendMessageOptions.DontRequireReceiver);
		}
	}

	public override void ShowPopup(object[] args)
	{
		if (args == null || args.Length != 4)
		{
			Debug.Log("[WarGoodyPopup] I need a collection index, a war goody index, the name of the object to answer (or null) and its function name.");
			return;
		}

		WarGoodiesManager.WarGoodyCollection collection = WarGoodiesManager.Instance.GetWarGoodyCollection(int.Parse(args[0] as string));
		if (_warGoodySprite != null)
		{
			_warGoodySprite.spriteName = collection.GetWarGoody(int.Parse(args[1] as string)).Name;
			_warGoodySprite.color = Color.white;
		}
		if (_countLabel != null)
		{
			_countLabel.KeyLoc = string.Empty;
			_countLabel.text = collection.NbPossesedWarGoodies + "/" + collection.NbWarGoodies;
		}

		string targetName = args[2] as string;
		_target = targetName == null ? null : GameObject.Find(targetName);
		_targetFunctionName = args[3] as string;
	}

	public override void OnBackActionCalled()
	{
		OnClickOK();
	}
}
