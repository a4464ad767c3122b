/*
 * Shows a popup with a localised title and description, pausing the in-game scene while it is
 * open. Closing through OK or back calls OnFinish and resumes the game only if it was not already
 * paused when the popup appeared.
 */
using UnityEngine;
using Valbezo;

public class SimpleTextPopup : AbstractValbezoPopup {

	public UILabel titleLabel;
	public UILabel descLabel;
	
	private bool _wasPausedBeforeShowPopup;

	private void OnClickOK()
	{
		OnFinish();
		if (InGameScene.IsInGame && !_wasPausedBeforeShowPopup) {
			InGameScene.Resume();
		}
	}
	
	public override void ShowPopup (object[] args)
	{
		if (args == null)
		{
			return;
		}
		
		// Anything other than a title key and a description key leaves the labels untouched and
		// does not pause.
		if(args.Length != 2)
		{
			Debug.Log(@"I need a title and desc key loc");
			return; 
		}
		
		titleLabel.KeyLoc = args[0] as string;
		descLabel.KeyLoc = args[1] as string;

		_wasPausedBeforeShowPopup = InGameScene.IsInGame && InGameScene.Paused;
		if (InGameScene.IsInGame) {
			InGameScene.Pause();
		}
	}

	public override void OnBackActionCalled ()
	{
		OnClickOK ();
	}
}
