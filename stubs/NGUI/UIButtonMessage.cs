// Stand-in for NGUI 2.x UIButtonMessage (modified by the studio where noted): on a tap (OnClick) sends functionName, with this object as argument, to the target object.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    // Typed Object so that the prefab stand-in does not give it a placeholder child: null means this object.
    [SerializeField]
    private Object _target;

    public string functionName;

    // The object told; this object when none is set.
    public GameObject target
    {
        get { return _target as GameObject; }
        set { _target = value; }
    }

    private void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(functionName))
        {
            return;
        }
        GameObject receiver = target != null ? target : gameObject;
        receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
