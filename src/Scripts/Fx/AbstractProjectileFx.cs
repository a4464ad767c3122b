/*
 * Adds a hit notification to AbstractFx: a one-shot handler given at start plus a persistent
 * fXHitEvent, both raised when a subclass calls OnHitFxEvent.
 */
using UnityEngine;
using System;


public abstract class AbstractProjectileFx : AbstractFx {
    private System.Action<GameObject> _hitFxConvenienceAtStartDelegate;

    public event System.Action<GameObject> fXHitEvent;

    /// <summary>
    /// The hit handler is stored before the base StartFx stores the end handler and starts the
    /// effect.
    /// </summary>
    public void StartFx(System.Action<GameObject> handlerAtEnd, System.Action<GameObject> handlerAtHit) {
        this._hitFxConvenienceAtStartDelegate = handlerAtHit;
        this.StartFx(handlerAtEnd);
    }

    protected override void OnSceneWillExit() {
        base.OnSceneWillExit();
        this._hitFxConvenienceAtStartDelegate = null;
    }

    protected void OnHitFxEvent() {
        this.RaiseConvenienceAtStartDelegate();
        this.RaiseHitFxEvent();
    }

    /// <summary>
    /// The field is cleared before the call so the handler runs at most once per start, while
    /// fXHitEvent fires on every hit.
    /// </summary>
    private void RaiseConvenienceAtStartDelegate() {
        if (this._hitFxConvenienceAtStartDelegate != null) {
            var d = this._hitFxConvenienceAtStartDelegate;
            this._hitFxConvenienceAtStartDelegate = null;
            d(this.gameObject);
        }
    }

    private void RaiseHitFxEvent() {
        if (fXHitEvent != null) {
            fXHitEvent(this.gameObject);
        }
    }
   
}
