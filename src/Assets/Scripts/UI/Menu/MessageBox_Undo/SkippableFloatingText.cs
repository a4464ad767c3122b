/*
 * Slides a text banner in, holds it, fades it out and destroys it; MoveOut can cut this short by
 * sliding the banner off the other side. Each stage adds its own NGUI tween whose callWhenFinished
 * names the next method: MoveIn leads to MoveInDone and then Finish, or MoveOut leads to Finish.
 * Those strings must match the method names. Finish destroys the object and notifies
 * NotificationsManager.
 */
using UnityEngine;

public class SkippableFloatingText : MonoBehaviour {

	[SerializeField]
	private UILabel _text;
	[SerializeField]
	private UISprite _background;
	
	[SerializeField]
	private float _moveInDuration = 0.5f;
	[SerializeField]
	private Vector3 _inPosition = new Vector3(-2000, 500, -20);
	
	[SerializeField]
	private float _durationBeforeFade = 2.0f;
	[SerializeField]
	private float _fadeDuration = 0.5f;
	[SerializeField]
	private Vector3 _stayposition = new Vector3(0, 500, -20);

	[SerializeField]
	private float _moveOutDuration = 0.5f;
	[SerializeField]
	private Vector3 _outPosition = new Vector3(2000, 500, -20);
	
	private UITweener _moveInTweener;
	private UITweener _fadeTweener;
	private UITweener _moveOutTweener;

	public void MoveIn(string loc){
		
		// KeyLoc is emptied so the label keeps the raw string passed in.
		_text.KeyLoc = string.Empty;
		_text.text = loc;
		
		InitAndLaunchTweeners();
		
	}
	
	private void InitAndLaunchTweeners(){
		
		TweenPosition moveInTween = gameObject.AddComponent<TweenPosition>();
		moveInTween.from = _inPosition;
		moveInTween.to = _stayposition;
		moveInTween.duration = _moveInDuration;
		moveInTween.eventReceiver = gameObject;
		moveInTween.callWhenFinished = "MoveInDone";
		
		_moveInTweener = moveInTween;
		
	}
	
	private void MoveInDone(){
		
		Destroy(_moveInTweener);
		_moveInTweener = null;
		
		// The fade waits _durationBeforeFade seconds before it starts, so that delay is the time
		// the banner stays on screen.
		TweenAlpha fadeOut = gameObject.AddComponent<TweenAlpha>();
		fadeOut.from = 1.0f;
		fadeOut.to = 0.0f;
		fadeOut.duration = _fadeDuration;
		fadeOut.delay = _durationBeforeFade;
		fadeOut.eventReceiver = gameObject;
		fadeOut.callWhenFinished = "Finish";
		
		// The background fades with the same timing but calls back no method. Only the text's fade
		// leads to Finish.
		if (_background != null) {
			fadeOut = _background.gameObject.AddComponent<TweenAlpha>();
			fadeOut.from = 1.0f;
			fadeOut.to = 0.0f;
			fadeOut.duration = _fadeDuration;
			fadeOut.delay = _durationBeforeFade;
			fadeOut.eventReceiver = _background.gameObject;
		}
		
		// When a background exists, this holds the background's fade, not the text's.
		_fadeTweener = fadeOut;
		
	}

	private void Finish(){
		Destroy(gameObject);
		NotificationsManager.OnFloatingTextFinished();
	}
	
	private void MoveOut(){
		// A second MoveOut call is refused, so two move-out tweens never run together.
		if(_moveOutTweener != null)
		{
			Debug.LogError("[SkippableFloatingText] already moving out");
			return;
		}
		
		if(_moveInTweener != null)
		{
			Destroy(_moveInTweener);
			_moveInTweener = null;
		}
		
		if(_fadeTweener != null)
		{
			// Stops both the stored fade and this object's own TweenAlpha, so the alpha freezes
			// where it is while the banner slides out.
			_fadeTweener._Updating = false;
			GetComponent<TweenAlpha>()._Updating = false;
		}
		
		TweenPosition moveOutTween = gameObject.AddComponent<TweenPosition>();
		// Starts from wherever the banner currently is, so interrupting the move-in still gives a
		// continuous slide.
		moveOutTween.from = transform.localPosition;
		moveOutTween.to = _outPosition;
		moveOutTween.duration = _moveOutDuration;
		moveOutTween.eventReceiver = gameObject;
		moveOutTween.callWhenFinished = "Finish";
		
		_moveOutTweener = moveOutTween;
		
		return;
	}
	
}
