/*
 * Base for area effects that apply gameplayEffect. Subclasses start the effect and call EndEvent
 * with their GameObject when they finish.
 */
using UnityEngine;

public abstract class PowerAreaEffect : MonoBehaviour
{
    public PowerGameplayEffect gameplayEffect;

    public delegate void EndedEventHandler(GameObject go);
    public event EndedEventHandler end;
    
    public void EndEvent(GameObject go)
    {
        if (end != null)
        {
            end(go);
        }
    }

	public abstract void StartAreaEffect();
    public virtual void StopAreaEffect() { }
}
