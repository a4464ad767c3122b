/*
 * Adds a StopFx entry point to AbstractFx, with a one-shot handler passed at stop that runs on the
 * next end-of-effect.
 */
using UnityEngine;
using System;

public abstract class AbstractStoppableFx : AbstractFx {
    #region abstract functions

    public abstract void StopFx();

    #endregion

    private Action<GameObject> _endFxConvenienceAtStopDelegate;

    public void StopFx(System.Action<GameObject> handler) {
        this._endFxConvenienceAtStopDelegate = handler;
        this.StopFx();
    }

    protected override void OnSceneWillExit() {
        base.OnSceneWillExit();
        this._endFxConvenienceAtStopDelegate = null;
    }

    /// <summary>
    /// The stop handler runs before the start handler and fXEndEvent.
    /// </summary>
    protected override void OnEndFxEvent() {
        this.RaiseConvenienceAtStopDelegate();
        base.OnEndFxEvent();
    }

    private void RaiseConvenienceAtStopDelegate() {
        if (this._endFxConvenienceAtStopDelegate != null) {
            var d = this._endFxConvenienceAtStopDelegate;
            this._endFxConvenienceAtStopDelegate = null;
            d(this.gameObject);
        }
    }

}
