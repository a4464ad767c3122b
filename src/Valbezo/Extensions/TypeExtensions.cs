using System;

namespace Valbezo.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True when the type is T or a class derived from it.
        /// </summary>
        public static bool IsDerivedFromType<T>(this Type type)
        {
            return typeof(T).IsAssignableFrom(type);
        }
    }
}
