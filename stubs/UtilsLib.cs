// Stand-in for the console platform's PRIRORA.UtilsLib: the singleton holder, the enumerable and
// enum helpers and the assigner function locations that the module uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// One instance of T for the whole process.
    /// </summary>
    public class Singleton<T> where T : new()
    {
        public static T Instance { get; private set; } = new T();

        internal static void Reset() => Instance = new T();
    }

    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// The [Description] text of the enum member with this value, taken from any alias that has
        /// one, else the member's name.
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => Equals(field.GetValue(null), value))
                .Select(field => field.GetCustomAttribute<DescriptionAttribute>()?.Description)
                .FirstOrDefault(description => description != null) ?? value.ToString();
        }
    }

    public enum AssignerFunctionLocation
    {
        Resident,
        Remote,
        Surface
    }
}
