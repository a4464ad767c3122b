/*
 * Timed damage-over-time spot: a looping timer calls the tick callback every tickInterval and a
 * total timer ends the effect after fireEffectDuration. The owner calls Update each frame until it
 * returns true. The optional fx is placed at position and handed back to fxPool through the
 * StartFx callback.
 */
using UnityEngine;

public class FireEffect
{
    public SimpleFx fireFx;

    public delegate void FireEffectHandler(FireEffect sender);
    public Vector3 position;

    FireEffectHandler _tick;
    bool _finished = false;

    GameplayLoopTimer _dotTimer = new GameplayLoopTimer();
    GameplayTimer _totalTimer = new GameplayTimer();

    public FireEffect(SimpleFx fx, Pool fxPool, Vector3 position,float fireEffectDuration, float tickInterval, FireEffectHandler tick)
    {
        fireFx = fx;

        _tick = tick;
        this.position        = position;

        _totalTimer.TimerDuration = fireEffectDuration;
        _dotTimer.TimerDuration = tickInterval;

        _totalTimer.timerEndedEvent += TotalTimerHasEnded;
        _dotTimer.timerEndedEvent += DotTimerHasLooped;

        if (fireFx)
        {
            fireFx.StartFx(fx1 =>
            {
                fxPool.DisposeInstance (fx1);

           
            });

             fireFx.transform.position = position;
        }


        _totalTimer.StartTimer();
        _dotTimer.StartTimer();
    }

    public bool Update()
    {
        // The dot timer updates before the total one, so a tick due in the frame the effect ends
        // still fires.
        _dotTimer.Update();
        _totalTimer.Update();

        return _finished;
    }

    void TotalTimerHasEnded()
    {
        _totalTimer.timerEndedEvent -= TotalTimerHasEnded;
        // With the tick unhooked, later Updates still run the timers but call nothing back.
        _dotTimer.timerEndedEvent -= DotTimerHasLooped;

        if (fireFx)
        {
            fireFx.StopFx();
        }

        _finished = true;
    }

    void DotTimerHasLooped()
    {
        _tick(this);
    }
}
