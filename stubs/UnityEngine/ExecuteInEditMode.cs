// Stand-in for UnityEngine.ExecuteInEditMode (Unity 4 API): no editor here: nothing runs in edit mode.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
