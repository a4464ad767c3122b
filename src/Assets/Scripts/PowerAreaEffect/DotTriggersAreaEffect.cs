/*
 * Applies the gameplay effect repeatedly over a burning period. A looping timer starts a detection
 * pass every DotEffectInterval, and each pass hits every Hittable found at ratio 1. A one-shot
 * timer of BurningTime stops the loop and raises the end event. A third timer, set to BurningTime
 * minus 3.5, raises the end feedback. BurningTime and DotEffectInterval must be set before Start,
 * which copies them into the timers. Update drives all three timers and skips them while the game
 * is paused.
 */
using UnityEngine;

public class DotTriggersAreaEffect : PowerAreaEffect
{
    public TriggersAreaDetection areaDetection;

    private float _burningTime = 0f;
    private float _dotEffectInterval = 0f;

    public delegate void FeedbackEventHandler (Vector3 vPos);
    public event FeedbackEventHandler beginFeedback;
    public event FeedbackEventHandler endFeedback;

    private GameplayLoopTimer gameplayLoopTimer = new GameplayLoopTimer();
    private GameplayTimer gameplayTimer = new GameplayTimer();

    [HideInInspector]
    public GameplayTimer timerForFx = new GameplayTimer();

    public float BurningTime
    {
        get { return _burningTime; }
        set { _burningTime = value; }
    }

    public float DotEffectInterval
    {
        get { return _dotEffectInterval; }
        set { _dotEffectInterval = value; }
    }

    void BeginFeedback(Vector3 vPos)
    {
        if (null != beginFeedback)
        {
            beginFeedback(vPos);
        }
    }

    void EndFeedback()
    {
        if (null != endFeedback)
        {
            endFeedback(transform.position);
        }
    }

    void Start()
    {
        InGameScene.PauseEvent += OnPause;
        InGameScene.ResumeEvent += OnResume;
        InGameScene.StartExitInGameSceneEvent += OnStartExitScene;

        gameplayTimer.timerEndedEvent += this.End;
        gameplayLoopTimer.timerEndedEvent += this.Tick;

        timerForFx.timerEndedEvent += this.EndFeedback;

        gameplayLoopTimer.TimerDuration = _dotEffectInterval;
        gameplayTimer.TimerDuration = _burningTime;
        // For example, a BurningTime of 10 gives the effect timer 6.5, while a BurningTime under
        // 3.5 gives it a negative duration.
        timerForFx.TimerDuration = _burningTime - 3.5f;  // A l'envers sinon c'est batard (pas parfait) le feedback s'arrete avant que la detection ne soit faite
    }

    public override void StartAreaEffect()
    {
        if (areaDetection != null && gameplayEffect != null)
        {
            BeginFeedback(transform.position);
            gameplayTimer.ResetTimer();
            timerForFx.ResetTimer();
            gameplayLoopTimer.StartTimer();
        }
    }

    void End()
    {
        gameplayLoopTimer.Stop();
        EndEvent(gameObject);
    }

    void Tick()
    {
        // Each tick opens a new detection pass, and Detect closes it with StopTrigger.
        areaDetection.StartTrigger(Detect);
    }

    protected virtual void Detect(TriggersAreaDetection sender)
    {
        var hittables = areaDetection.Detect();

        foreach (var h in hittables)
        {
            gameplayEffect.DoEffect(h, 1.0f);
        }
        // No end event is raised here; only End raises it, when the burning timer ends.
        areaDetection.StopTrigger();
    }

    void Update()
    {
        if (InGameScene.Paused)
            return;

        gameplayTimer.Update();
        gameplayLoopTimer.Update();
        timerForFx.Update();
    }

    void OnStartExitScene()
    {
        // These are static events, so the handlers are removed here to drop the scene's references
        // to this object.
        InGameScene.PauseEvent -= OnPause;
        InGameScene.ResumeEvent -= OnResume;
        InGameScene.StartExitInGameSceneEvent -= OnStartExitScene;
    }

    public void OnPause()
    {
    }

    public void OnResume()
    {
    }
}
