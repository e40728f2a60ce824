using System;
using System.Linq;

namespace CommandLib
{
    // ReSharper disable once InconsistentNaming
    public static class TypEx
    {
        /// <summary>
        /// Check, if this Type derives from baseType
        /// </summary>
        /// <param name="type">Derived type</param>
        /// <param name="baseType">Base type</param>
        /// <returns>True if type derives from basetype, in other case returns false </returns>
        public static bool InheritsFrom(this Type type, Type baseType)
        {
            if (type == null)
                return false;
            // A null base type is matched only by interfaces and object itself.
            if (baseType == null)
                return (type.IsInterface || type == typeof(object));

            if (baseType.IsInterface)
                return type.GetInterfaces().Contains(baseType);

            // The loop checks each ancestor's BaseType, never tp itself, so a class does not count
            // as inheriting from itself.
            for (var tp = type; tp != null; tp = tp.BaseType)
                if (tp.BaseType == baseType)
                    return true;

            return false;
        }
    }
}
