// Stand-in for UnityEngine.HideInInspector (Unity 4 API): the field stays serialized, hidden from the inspector.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
