using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of points laid out in the scene: each child of this GameObject is a point, placed and moved in the editor
/// like any object. The points are given in world space, in the order of the children (the spots of a destination
/// zone, the aimed positions of the tutorial air drop).
/// </summary>
public class EditablePointArray : MonoBehaviour, IEnumerable<Vector3>
{
    // Whether a child that is an object of its own (it carries components besides its Transform, or children of
    // its own) counts as a point too; when false only the bare points do.
    public bool GameObjectChildren = true;

    public Vector3[] points
    {
        get
        {
            List<Vector3> found = new List<Vector3>();
            for (int i = 0; i < transform.childCount; ++i)
            {
                Transform child = transform.GetChild(i);
                if (GameObjectChildren || IsBarePoint(child))
                {
                    found.Add(child.position);
                }
            }
            return found.ToArray();
        }
    }

    public int Count
    {
        get { return points.Length; }
    }

    public IEnumerator<Vector3> GetEnumerator()
    {
        return ((IEnumerable<Vector3>)points).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private static bool IsBarePoint(Transform child)
    {
        return child.childCount == 0 && child.GetComponents<Component>().Length == 1;
    }
}
