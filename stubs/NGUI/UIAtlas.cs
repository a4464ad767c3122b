// Stand-in for NGUI 2.x UIAtlas (modified by the studio where noted): the texture atlas sprites name; here only its type and name matter.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
