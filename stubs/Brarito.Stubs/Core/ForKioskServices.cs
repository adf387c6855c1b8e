// Stand-in for the maker's Brarito.Core library: the log entry levels, nullable type helper and
// pseudo-unique id helper that the kiosk services (004) call.
using System;
using System.Linq;

namespace Brarito.Core
{
    /// <summary>Passed after a log message; LogHelper.Log takes it as a format argument.</summary>
    public enum LogEntryType
    {
        Debug,
        Information,
        Warning,
        Error
    }

    public static class ConversionHelper
    {
        /// <summary>The underlying type of a Nullable&lt;T&gt;, or the type itself.</summary>
        public static Type GetNullableTypeIfWrapped(Type type)
        {
            return Nullable.GetUnderlyingType(type) ?? type;
        }
    }

    public static class IdHelper
    {
        private static readonly Random m_random = new Random();

        /// <summary>A string of the given length drawn at random from the characters given.</summary>
        public static string GeneratePseudoUniqueId(int length, string characters)
        {
            lock (m_random)
                return new string(Enumerable.Range(0, length).Select(i => characters[m_random.Next(characters.Length)]).ToArray());
        }
    }
}
