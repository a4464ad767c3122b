using UnityEngine;

/// <summary>
/// Moves its GameObject in a straight line to a position at a constant speed, in units per second of game time (it
/// holds still while the game is paused), then says so through hasFinishedEvent. The air-support planes fly with it.
/// </summary>
public class SimpleMover : MonoBehaviour
{
    public delegate void hasFinished(GameObject sender);
    public event hasFinished hasFinishedEvent;

    private Vector3 _toPosition;
    private float _speed;

    void Awake()
    {
        enabled = false;
    }

    /// <summary>
    /// Starts moving from where the object stands to toPosition at speed units per second.
    /// </summary>
    public void MoveTo(Vector3 toPosition, float speed)
    {
        _toPosition = toPosition;
        _speed = speed;
        enabled = true;

        if (_speed <= 0f)
        {
            Debug.LogWarning("[SimpleMover] " + name + " cannot move at speed " + speed + ": it jumps to its destination.");
            Arrive();
        }
    }

    void Update()
    {
        if (InGameScene.Paused)
        {
            return;
        }

        Vector3 toDestination = _toPosition - transform.position;
        float distance = toDestination.magnitude;
        float step = _speed * Time.deltaTime;
        if (step >= distance)
        {
            Arrive();
        }
        else
        {
            transform.position += toDestination * (step / distance);
        }
    }

    private void Arrive()
    {
        transform.position = _toPosition;
        enabled = false;

        if (hasFinishedEvent != null)
        {
            hasFinishedEvent(gameObject);
        }
    }
}
