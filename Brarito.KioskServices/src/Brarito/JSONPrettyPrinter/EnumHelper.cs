/*
 * Parses an enum name into a nullable value, giving null instead of throwing.
 */
using System;
using System.Diagnostics;

namespace Brarito.JSONPrettyPrinter
{
    internal static class EnumHelper
    {
        public static T? TryParse<T>(string value, bool ignoreCase) where T : struct
        {
            Debug.Assert(typeof(T).IsEnum);
            T? result;
            // Null or empty text gives null without calling Enum.Parse.
            if (string.IsNullOrEmpty(value))
            {
                result = new T?();
            }
            else
            {
                try
                {
                    // Enum.Parse also accepts numeric text, so "5" parses even when no member has
                    // that value.
                    result = new T?((T)Enum.Parse(typeof(T), value, ignoreCase));
                }
                catch (ArgumentException)
                {
                    result = new T?();
                }
            }
            return result;
        }
    }
}
