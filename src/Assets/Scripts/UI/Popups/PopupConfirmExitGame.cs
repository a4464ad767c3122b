/*
 * Quit confirmation popup: Yes quits the application. No or Escape closes the popup and sends the
 * method name from args[3] to the GameObject named in args[2], which is how NavigationManager
 * learns the player declined.
 */
using UnityEngine;

public class PopupConfirmExitGame : AbstractValbezoPopup
{
	public UILabel 		titleLabel;
	public UILabel 		descLabel;
	
	public GameObject _target = null;
	public string	  _targetYesFunctionName = "";
	public string	  _targetNoFunctionName = "";
	
	/// <summary>
	/// Expects a title key, a description key, a target name and the No method name. Null args
	/// leave the fields unchanged, and a wrong count only logs.
	/// </summary>
	public override void ShowPopup(object[] args)
	{
		if (args == null)
			return;
		
		if (args.Length != 4)
			Debug.Log("I need a title, a desc key loc, a target name and a no function target name.");
		else
		{
			titleLabel.KeyLoc = args[0] as string;
			descLabel.KeyLoc = args[1] as string;
			
			_target = GameObject.Find(args[2] as string);
			_targetNoFunctionName = (args[3] as string);
		}
	}
	
	public override void OnBackActionCalled()			{ OnClickNo(); 	}
	
	void OnClickNo()
	{
		OnFinish();
		
		_target.gameObject.SendMessage(_targetNoFunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Quits directly, without calling OnFinish or messaging the target.
	/// </summary>
	void OnClickYes()
	{
		Debug.Log("[Menu] we quit");
		Application.Quit();
	}
}
