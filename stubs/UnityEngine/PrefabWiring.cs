// Part of the engine stand-in (no Unity counterpart): the prefab stand-in. Scenes and prefabs are not
// written here, so when the host makes an object as a scene or prefab would, each serialized reference of
// its scripts that is still null, of type GameObject or a concrete Component, gets a new child GameObject
// named after the field (carrying that component), a few levels deep at most; a string, a list, an array or
// a field of a [Serializable] class still null gets a new empty one, as the serializer gives it.
using System;
using System.Reflection;

namespace UnityEngine
{
    internal static class PrefabWiring
    {
        private const int MaxDepth = 3;
        internal static bool Enabled;
        private static int _depth;

        internal static void Wire(Component component)
        {
            if (!Enabled || _depth >= MaxDepth || component.GetType().Assembly == typeof(Object).Assembly)
            {
                return;
            }
            _depth++;
            try
            {
                foreach (FieldInfo field in SceneCloner.SerializedFields(component.GetType()))
                {
                    Type type = field.FieldType;
                    if (field.GetValue(component) == null && (type == typeof(string) || IsSerializableClass(type)))
                    {
                        // The serializer never leaves a string, a list, an array or a [Serializable] class null in a scene.
                        field.SetValue(component, Blank(type));
                        continue;
                    }
                    // A field hidden from the inspector is set by the game, never by the scene.
                    if (field.GetValue(component) != null || !IsWirable(type) || field.IsDefined(typeof(HideInInspector), false))
                    {
                        continue;
                    }
                    GameObject child = new GameObject(field.Name, component.gameObject._isAsset);
                    child.transform._parent = component.transform;
                    component.transform._children.Add(child.transform);
                    if (type == typeof(GameObject))
                    {
                        field.SetValue(component, child);
                    }
                    else if (type == typeof(Transform))
                    {
                        field.SetValue(component, child.transform);
                    }
                    else
                    {
                        field.SetValue(component, child.AddComponent(type));
                    }
                }
            }
            finally
            {
                _depth--;
            }
        }

        // A new value as the serializer makes it: null for a GameObject, a component or an asset, "" for a
        // string, an empty list or array, a new instance of a class (blank, without an empty constructor) or a struct.
        internal static object Blank(Type type)
        {
            if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                return null;
            }
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            return type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        private static bool IsSerializableClass(Type type)
        {
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)))
            {
                return !type.IsArray || type.GetArrayRank() == 1;
            }
            return type.IsClass && !type.IsAbstract && !type.IsGenericType && type != typeof(string)
                && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        private static bool IsWirable(Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Transform))
            {
                return true;
            }
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
                && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour);
        }
    }
}
