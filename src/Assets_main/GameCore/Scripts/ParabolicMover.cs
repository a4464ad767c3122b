/*
 * Moves its object from the current position to a target along a falling arc. ParabolaTo starts
 * the move, and Update advances it until the finished event fires and the component disables
 * itself.
 */
using UnityEngine;

public class ParabolicMover : MonoBehaviour
{
	float _totalTime;
	float _timeRatio;

	public delegate void hasFinished(GameObject sender);
	public event hasFinished hasFinishedEvent;
	
	void Awake()
	{
		enabled = false;
	}
	
	Vector3 _toPosition = new Vector3();
	Vector3 _fromPosition = new Vector3();

	Vector3 _oldPosition = new Vector3();//debug
	float _gravity = 100.0f;
	bool _bForward;

	public void ParabolaTo(Vector3 toPosition, float gravity, bool bForward)
	{
		enabled = true;

		_timeRatio = 0.0f;
		_toPosition = toPosition;
		_fromPosition = transform.position;
		_oldPosition = transform.position;//debug
		_bForward = bForward;

		_gravity = gravity;

		// Expects the target below the start: a drop of 25 with gravity 100 gives sqrt(0.25) = 0.5
		// seconds.
		_totalTime = Mathf.Sqrt((transform.position - _toPosition).y / _gravity);

	}
	void Update()
	{
		if ( !InGameScene.Paused )
		{
			_timeRatio += Time.deltaTime / _totalTime;
			if (_timeRatio >= 1.0f)
			{
				transform.position = _toPosition;
				
				if(hasFinishedEvent != null)hasFinishedEvent(gameObject);
				enabled = false;
			}else{
				
				Vector3 newPos = ((1.0f - _timeRatio) * _fromPosition) + (_timeRatio * _toPosition);
				// At ratio 1 this gives from.y - gravity * totalTime^2, which equals the target
				// height.
				newPos.y = _fromPosition.y - (_gravity * _timeRatio * _timeRatio * _totalTime * _totalTime);
				transform.position = newPos;
				if (_bForward)
				{
					transform.forward = transform.position - _oldPosition;
				}
				_oldPosition = transform.position;//debug
			}
		}
	}
}
