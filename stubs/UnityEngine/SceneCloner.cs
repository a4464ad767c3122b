// Part of the engine stand-in (no Unity counterpart): Object.Instantiate. A GameObject tree is cloned into
// the scene with new objects and components; serialized field values are copied as Unity's serializer would,
// references inside the cloned tree pointing at the clones; then the clones wake (Awake, OnEnable).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SceneCloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxNesting = 7;

        internal static Object Clone(Object original)
        {
            if (Object.IsNull(original))
            {
                // A null original logs this message and returns null in this stub, unlike Unity's
                // Instantiate, which throws an ArgumentException with the same message.
                Debug.LogError("The Object you want to instantiate is null.");
                return null;
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component == null)
            {
                return CloneAsset(original);
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(go ?? component.gameObject, map);
            root.name = original.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            if (root.activeInHierarchy)
            {
                List<Component> all = new List<Component>();
                root.CollectInChildren(typeof(MonoBehaviour), false, all);
                foreach (Component c in all)
                {
                    if (!c._destroyed && c.gameObject.activeInHierarchy)
                    {
                        PlayerLoop.Activate(c);
                    }
                }
            }
            return go != null ? root : (Object)map[component];
        }

        private static GameObject CloneTree(GameObject original, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(original.name, false);
            go._activeSelf = original._activeSelf;
            go.layer = original.layer;
            go.isStatic = original.isStatic;
            go.transform.localPosition = original.transform.localPosition;
            go.transform.localRotation = original.transform.localRotation;
            go.transform.localScale = original.transform.localScale;
            map[original] = go;
            map[original.transform] = go.transform;
            foreach (Component c in original._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                if (c is Behaviour)
                {
                    ((Behaviour)copy)._enabled = ((Behaviour)c)._enabled;
                }
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in original.transform._children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform._parent = go.transform;
                go.transform._children.Add(childCopy.transform);
            }
            return go;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // The fields Unity's serializer keeps: public ones not marked [NonSerialized], and [SerializeField] ones.
        // The engine's own types keep all their state fields.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in t.GetFields(InstanceFields))
                {
                    if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    {
                        continue;
                    }
                    if (engineType || (field.IsPublic && !field.IsDefined(typeof(NonSerializedAttribute), false)) || field.IsDefined(typeof(SerializeField), false))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(object);
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int nesting)
        {
            foreach (FieldInfo field in SerializedFields(source.GetType()))
            {
                object value;
                if (TryCopyValue(field.GetValue(source), field.FieldType, map, nesting, out value))
                {
                    field.SetValue(target, value);
                }
            }
        }

        // A value as the serializer would copy it; false for what it does not keep (delegates, dictionaries...).
        private static bool TryCopyValue(object value, Type type, Dictionary<object, object> map, int nesting, out object copy)
        {
            copy = null;
            if (typeof(Delegate).IsAssignableFrom(type) || nesting > MaxNesting)
            {
                return false;
            }
            if (value == null)
            {
                return true;
            }
            if (value is Object)
            {
                object mapped;
                copy = map.TryGetValue(value, out mapped) ? mapped : value;
                return true;
            }
            Type actual = value.GetType();
            if (actual.IsValueType || value is string)
            {
                copy = value;
                return true;
            }
            if (value is Array)
            {
                Array source = (Array)value;
                Type element = actual.GetElementType();
                Array array = Array.CreateInstance(element, source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object item;
                    if (TryCopyValue(source.GetValue(i), element, map, nesting + 1, out item))
                    {
                        array.SetValue(item, i);
                    }
                }
                copy = array;
                return true;
            }
            if (actual.IsGenericType && actual.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = actual.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(actual);
                foreach (object item in (IList)value)
                {
                    object itemCopy;
                    TryCopyValue(item, element, map, nesting + 1, out itemCopy);
                    list.Add(itemCopy);
                }
                copy = list;
                return true;
            }
            if (actual.IsDefined(typeof(SerializableAttribute), false) && !actual.IsGenericType)
            {
                // Constructed as the serializer does, so fields it does not keep get their initial values.
                copy = actual.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(actual, true)
                    : RuntimeHelpers.GetUninitializedObject(actual);
                CopyFields(value, copy, map, nesting + 1);
                return true;
            }
            return false;
        }
    }
}
