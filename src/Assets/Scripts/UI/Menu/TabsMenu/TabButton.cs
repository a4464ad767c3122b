/*
 * Holds a tab's state and reports clicks to TabManager, which decides which tab becomes current.
 */
using UnityEngine;

public class TabButton : MonoBehaviour {
    public enum EButtonState
    {
        E_CURRENT,
        E_CLICKABLE,
        E_DISABLED,
        E_NONE,
    }

    /// <summary>
    /// The setter stores the state only; it changes nothing visible by itself.
    /// </summary>
    private EButtonState _state = EButtonState.E_CLICKABLE;

    public EButtonState State
    {
        get { 
            return _state;  }
        set {
            _state = value; 
        }
    }

    public void OnClick()
    {
        TabManager.Instance.SetCurrentTabButton(this);
    }

}
