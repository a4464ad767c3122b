// Stand-in for NGUI 2.x UIRoot (modified by the studio where noted): the top of the UI; its height in virtual pixels is a fixed manualHeight of 720.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;

    // NGUI works it out from its scaling settings and the screen; here it is manualHeight.
    public int activeHeight
    {
        get { return manualHeight; }
    }
}
