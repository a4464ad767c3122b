// Stand-in for UnityEngine.Object (Unity 4 API): names, destruction at the end of the frame (a destroyed
// object compares equal to null), scene queries, DontDestroyOnLoad and Instantiate (see SceneCloner).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        // Every object alive, scene or asset, for Resources.FindObjectsOfTypeAll.
        internal static readonly HashSet<Object> _allObjects = new HashSet<Object>();

        private string _name = "";
        internal bool _destroyed;

        public Object()
        {
            _allObjects.Add(this);
        }

        public virtual string name
        {
            get { return _name; }
            set { _name = value ?? ""; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return IsNull(this);
            }
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public static Object Instantiate(Object original)
        {
            return SceneCloner.Clone(original);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            PlayerLoop.QueueDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            PlayerLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null)
            {
                go._dontDestroyOnLoad = true;
            }
        }

        // As Unity does, the newest active object of the type.
        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[found.Length - 1] : null;
        }

        // Objects of the loaded scene whose GameObject is active, in creation order.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in PlayerLoop.SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                // A GameObject that matches the type itself, as with typeof(Object), has its
                // components skipped, so typeof(Object) yields GameObjects only; Unity would
                // return their components as well.
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                    continue;
                }
                foreach (Component c in go._components)
                {
                    if (!IsNull(c) && type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
            }
            return ToTypedArray(found, type);
        }

        public static Object[] FindSceneObjectsOfType(Type type)
        {
            return FindObjectsOfType(type);
        }

        internal static Object[] ToTypedArray(List<Object> found, Type type)
        {
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                array.SetValue(found[i], i);
            }
            return (Object[])array;
        }
    }
}
