/*
 * Applies the gameplay effect once to every Hittable in the area. It starts detection with Detect
 * as the callback, hits each Hittable found at ratio 1, stops detection and raises the end event.
 */
using UnityEngine;

public class DirectTriggersAreaEffect : PowerAreaEffect
{
    public TriggersAreaDetection areaDetection;

    public override void StartAreaEffect()
    {
        if(areaDetection != null && gameplayEffect != null)
        {
            areaDetection.StartTrigger(Detect);
        }
    }

    protected virtual void Detect(TriggersAreaDetection sender)
    {
        var hittables = areaDetection.Detect();

        foreach(var h in hittables)
        {
            gameplayEffect.DoEffect(h, 1.0f);
        }
        areaDetection.StopTrigger();
        EndEvent(gameObject);
    }
}
