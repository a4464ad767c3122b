/*
 * Yes/no confirmation popup configured by a four-item args array. Both answers close it through
 * OnFinish, and Yes also sends the configured method name to the named GameObject.
 */
using UnityEngine;

public class PopupConfirm : AbstractValbezoPopup
{
	public UILabel 		titleLabel;
	public UILabel 		descLabel;
	public UIButtonMessage	yesButton;
	
	public GameObject _target = null;
	public string	  _targetFunctionName = "";
	
	/// <summary>
	/// The args are a title key, a description key, a target GameObject name and a method name.
	/// Null args leave the popup unchanged, and a wrong count only logs.
	/// </summary>
	public override void ShowPopup(object[] args)
	{
		if (args == null)
			return;
		
		if (args.Length != 4)
			Debug.Log("I need a title, a desc key loc, a target name, and a function target name.");
		else
		{
			if (titleLabel != null)
				titleLabel.KeyLoc = args[0] as string;
			if (descLabel != null)
				descLabel.KeyLoc = args[1] as string;
			
			_target = GameObject.Find(args[2] as string);
			_targetFunctionName = (args[3] as string);
		}
	}
	
	public override void OnBackActionCalled()	{	OnClickNo(); }
	
	void OnClickNo()
	{
		OnFinish();
	}
	
	void OnClickYes()
	{
		OnFinish();
		
		// The target receives this popup's GameObject as the message argument.
		_target.gameObject.SendMessage(_targetFunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
