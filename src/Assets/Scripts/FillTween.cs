/*
 * Moves a UIFilledSprite's fillAmount toward a target at the constant rate set by StartFilling,
 * and stops once Update sees the target reached or passed.
 */
using UnityEngine;

public class FillTween : MonoBehaviour {

	private bool run = false;
	private UIFilledSprite _sprite = null;
	private float _to = 0;
	private float _speed = 1;

	// Use this for initialization
	void Start () {
	
	}

	public void StartFilling(float fFrom, float fTo, float time)
	{
		_sprite = GetComponent<UIFilledSprite> ();
		// The rate per second comes from range and duration: 0 to 1 over 2 s gives 0.5. fFrom only
		// sets the rate; fillAmount is not reset to it.
		_speed = (fTo - fFrom) / time;
		_to = fTo;
		run = true;
	}
	
	// Update is called once per frame
	void Update () {
		if (run) {
			_sprite.fillAmount += Time.deltaTime * _speed;
			if(_speed >= 0 ? _sprite.fillAmount >= _to : _sprite.fillAmount <= _to) {
				run = false;
			}
		}
	}
}
