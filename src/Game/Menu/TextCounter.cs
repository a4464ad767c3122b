/*
 * Animates a label from a start number to a target over a given time at constant speed, advancing
 * once per frame. It can format each value, turns the text green above a threshold, and raises
 * EndTextCounting once the target is reached.
 */
using UnityEngine;

public class TextCounter : MonoBehaviour 
{
	// Delegate
	public delegate void EndTextCountingEvent();
	public event EndTextCountingEvent EndTextCounting;
	
	[SerializeField]
	private UILabel _counterLabel;
	private bool _roll;
	private float _current;
	private int _to;
	private float _speed;
	private int _threshold;
	private Color? _labelColor;

	private IIntegerFormatter _formatter;

	public class TimeFormatter : IIntegerFormatter
	{
		public string Format(int iValue)
		{
			string secondDisplay = (iValue % 60 < 10) ? "0" + (iValue % 60).ToString() : (iValue % 60).ToString();
			// Example: 125 gives "2:" plus "05", that is "2:05".
			return (iValue / 60).ToString() + ":" + secondDisplay;
		}
	}

	public class PercentageFormatter : IIntegerFormatter
	{
		public string Format(int iValue)
		{
			return Mathf.Clamp(iValue, 0, 100).ToString() + " %";
		}
	}

	public interface IIntegerFormatter
	{
		string Format(int iValue);
	}


	// Properties
	public UILabel CounterLabel
	{
    	get { return _counterLabel; }
    	set { _counterLabel = value; }
	}

    // Public interface
    public void StartCounting(int iFrom, int iTo, float time)
    {
        // A threshold of int.MaxValue means the green color is effectively never applied.
        StartCounting(iFrom, iTo, time, int.MaxValue, null);
    }
    public void StartCounting(int iFrom, int iTo, float time, IIntegerFormatter formatter)
    {
        StartCounting(iFrom, iTo, time, int.MaxValue, formatter);
    }
    public void StartCounting(int iFrom, int iTo, float time, int threshold)
    {
        StartCounting(iFrom, iTo, time, threshold, null);
    }
    public void StartCounting(int iFrom, int iTo, float time, int threshold, IIntegerFormatter formatter)
    {
        _formatter = formatter;
        _to = iTo;
        _current = iFrom;
        _roll = true;
		_counterLabel.text = _formatter == null ? iFrom.ToString() : _formatter.Format(iFrom);
		// Only the first color seen is kept, so a label turned green by an earlier run gets its
		// original color back.
		_labelColor = _labelColor ?? _counterLabel.color;
		_counterLabel.color = _labelColor.Value;
	    _threshold = threshold;
	    // Example: counting from 0 to 300 in 2 seconds gives 150 per second. A lower target gives
	    // a negative speed.
	    _speed = (iTo - iFrom)/time;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (_roll)
		{
			_current += Time.deltaTime * _speed;

			_counterLabel.text = _formatter == null ? Mathf.RoundToInt(_current).ToString() : _formatter.Format(Mathf.RoundToInt(_current));

			if (_current > _threshold)
			{
				_counterLabel.color = Color.green;
			}

			// The sign of the speed picks the direction of the end test. The final text is snapped
			// to the target because the float value overshoots it.
			if ((_speed >= 0.0f && _current >= _to) || (_speed < 0.0f && _current <= _to))
			{
                _counterLabel.text = _formatter == null ? _to.ToString() : _formatter.Format(_to);
				_roll = false;
				if (EndTextCounting != null)
				{
					EndTextCounting();
				}
			}
		}
	}
}
