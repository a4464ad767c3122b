// Stand-in for UnityEngine.SerializeField (Unity 4 API): a private field the serializer keeps (copied by Instantiate, wired by the prefab stand-in).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
