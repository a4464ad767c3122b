// Part of the engine stand-in (no Unity counterpart): finds and calls a script's method by name, as Unity
// does for its messages (Awake, Update, SendMessage...): any access level, declared on the class or a base.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            MethodInfo method;
            if (_cache.TryGetValue((type, name), out method))
            {
                return method;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    {
                        method = m;
                        break;
                    }
                }
                if (method != null)
                {
                    break;
                }
            }
            _cache[(type, name)] = method;
            return method;
        }

        internal static bool Has(object target, string name)
        {
            return Find(target.GetType(), name) != null;
        }

        // Calls the method if the script has it; an exception is logged as Unity logs it, and the game goes on.
        internal static bool Call(object target, string name, object value)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
            {
                return false;
            }
            Run(target, method, value);
            return true;
        }

        internal static object Invoke(object target, string name, object value)
        {
            MethodInfo method = Find(target.GetType(), name);
            return method == null ? null : Run(target, method, value);
        }

        private static object Run(object target, MethodInfo method, object value)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = null;
            if (parameters.Length == 1)
            {
                Type p = parameters[0].ParameterType;
                if (value == null && p.IsValueType)
                {
                    value = Activator.CreateInstance(p);
                }
                args = new[] { value };
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
            catch (ArgumentException e)
            {
                Debug.LogError("Failed to call function " + method.Name + " of class " + target.GetType().Name + ": " + e.Message);
            }
            return null;
        }

        internal static void LogException(Exception e)
        {
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }
    }
}
