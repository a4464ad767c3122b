// Stand-in for NGUI 2.x UIGrid (modified by the studio where noted): lays children out in cells; here it keeps its cell width.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
}
