// Stand-in for NGUI 2.x UIFont (modified by the studio where noted): the bitmap font labels use; here only its type matters.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
