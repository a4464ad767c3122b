// Stand-in for NGUI 2.x UISlider (modified by the studio where noted): keeps a value in 0..1, snapped to numberOfSteps, and tells its receiver when it changes (no drag input here).
using UnityEngine;

public class UISlider : IgnoreTimeScale
{
    // Told functionName (with the new value) when the value changes.
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";
    // More than 1: the value snaps to that many evenly spaced steps from 0 to 1.
    public int numberOfSteps;

    [SerializeField]
    private float _rawValue = 1f;

    public float sliderValue
    {
        get { return Snap(_rawValue); }
        set
        {
            float before = sliderValue;
            _rawValue = Mathf.Clamp01(value);
            float after = sliderValue;
            if (after != before && eventReceiver != null && !string.IsNullOrEmpty(functionName))
            {
                eventReceiver.SendMessage(functionName, after, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    private float Snap(float value)
    {
        if (numberOfSteps > 1)
        {
            float steps = numberOfSteps - 1;
            return Mathf.RoundToInt(value * steps) / steps;
        }
        return value;
    }
}
