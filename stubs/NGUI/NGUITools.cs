// Stand-in for NGUI 2.x NGUITools (modified by the studio where noted): helpers to activate objects, add children and widgets, and the UI sound volume (no sound device: nothing is heard).
using UnityEngine;

public static class NGUITools
{
    private static float _soundVolume = 1f;

    // The volume of UI sounds, 0..1, kept.
    public static float soundVolume
    {
        get { return _soundVolume; }
        set { _soundVolume = Mathf.Clamp01(value); }
    }

    // NGUI plays the clip once at soundVolume through an AudioSource by the UI camera; there is no sound
    // device here, so nothing is played and nothing is kept.
    public static void PlaySound(AudioClip clip)
    {
    }

    // Activates or deactivates the object. On activation, if none of an object's children is active, all of
    // them are activated too, and so on down (NGUI 2.x keeps Unity 3's recursive activation this way).
    public static void SetActive(GameObject go, bool state)
    {
        if (go == null)
        {
            return;
        }
        if (state)
        {
            Activate(go.transform);
        }
        else
        {
            go.SetActive(false);
        }
    }

    private static void Activate(Transform t)
    {
        t.gameObject.SetActive(true);
        for (int i = 0; i < t.childCount; i++)
        {
            if (t.GetChild(i).gameObject.activeSelf)
            {
                return;
            }
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Activate(t.GetChild(i));
        }
    }

    // A new empty child at the parent's origin (no rotation, scale one, the parent's layer).
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        Attach(parent, go);
        return go;
    }

    // A clone of the prefab as a child at the parent's origin (no rotation, scale one, the parent's layer).
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        if (go != null)
        {
            Attach(parent, go);
        }
        return go;
    }

    private static void Attach(GameObject parent, GameObject go)
    {
        if (parent == null)
        {
            return;
        }
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    // A new child carrying a new widget of type T, drawn above the widgets already under the parent.
    public static T AddWidget<T>(GameObject go) where T : UIWidget
    {
        int depth = NextDepth(go);
        GameObject child = AddChild(go);
        child.name = typeof(T).Name;
        T widget = child.AddComponent<T>();
        widget.depth = depth;
        return widget;
    }

    // A new child carrying a UISprite of that atlas and sprite name.
    public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
    {
        UISprite sprite = AddWidget<UISprite>(go);
        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
        return sprite;
    }

    private static int NextDepth(GameObject go)
    {
        int depth = -1;
        if (go != null)
        {
            foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
            {
                depth = Mathf.Max(depth, w.depth);
            }
        }
        return depth + 1;
    }
}
