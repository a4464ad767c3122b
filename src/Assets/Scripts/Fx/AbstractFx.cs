using System;
using UnityEngine;

/// <summary>
/// Base for effects; subclasses call OnEndFxEvent when the effect finishes.
/// </summary>
public abstract class AbstractFx : MonoBehaviour {
    #region abstract functions
    public abstract void StartFx();
    #endregion

    private System.Action<GameObject> _endFxConvenienceAtStartDelegate;

    #region events
    public event System.Action<GameObject> fXEndEvent;
    #endregion

    /// <summary>
    /// This version of start Fx has a convenience callback called
    /// once when the fx ends.
    /// Its handler is given the game object of the fx.
    /// </summary>
    public void StartFx(System.Action<GameObject> handler) {
        // One-shot handler; a later StartFx call replaces it if it has not fired.
        this._endFxConvenienceAtStartDelegate = handler;
        this.StartFx();
    }

    /// <summary>
    /// Drops a pending handler so it never fires after the scene exits.
    /// </summary>
    protected virtual void OnSceneWillExit() {
        this._endFxConvenienceAtStartDelegate = null;
    }

    /// <summary>
    /// The one-shot handler runs before fXEndEvent subscribers.
    /// </summary>
    protected virtual void OnEndFxEvent() {
        this.RaiseConvenienceAtStartDelegate();
        this.RaiseEndFxEvent();
    }

    private void RaiseConvenienceAtStartDelegate() {
        if (this._endFxConvenienceAtStartDelegate != null) {
            var d = this._endFxConvenienceAtStartDelegate;
            // Cleared before invoking so the handler can restart the fx with a new handler.
            this._endFxConvenienceAtStartDelegate = null;
            d(this.gameObject);
        }
    }

    private void RaiseEndFxEvent() {
        if (fXEndEvent != null) {
            fXEndEvent(this.gameObject);
        }
    }
}
