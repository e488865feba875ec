/*
 * Converts between enum values and their declared names: Name throws for a value with no defined
 * member, and Read parses a name back through Enum.Parse.
 */
using System;

namespace DaldaNix
{
    internal static class AutomationChoices
    {
        internal static string Name<T>(T value) where T : struct, Enum
        {
            return Enum.GetName(typeof(T), value) ?? throw new ArgumentOutOfRangeException(nameof(value), value, "Choose a defined " + typeof(T).Name + ".");
        }

        internal static T Read<T>(string value) where T : struct, Enum
        {
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}
