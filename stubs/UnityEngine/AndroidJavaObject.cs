// Stand-in for UnityEngine.AndroidJavaObject (Unity 4 API): there is no Java VM on this player; a call
// is logged and answers nothing: an empty Java object stand-in where one is asked for, else the type's default.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string _className;

        public AndroidJavaObject(string className)
        {
            _className = className;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("[AndroidJava] no Java VM: " + _className + "." + methodName + " not called");
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(_className + "." + methodName);
            }
            return default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            Call<object>(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Call<T>(methodName, args);
        }

        public void Dispose()
        {
        }
    }
}
