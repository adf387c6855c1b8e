// Stand-in for the maker's Brarito.Core library: the sequence and size helpers that hardware services (003) calls.
using System;
using System.Collections.Generic;

namespace Brarito.Core
{
    public static class HardwareExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        /// <summary>A byte count as 512 bytes, 1.5 KB or 2.0 MB.</summary>
        public static string FormatAsByteSize(this int bytes)
        {
            if (bytes < 1024)
                return bytes + " bytes";
            return bytes < 1024 * 1024 ? string.Format("{0:0.0} KB", bytes / 1024.0) : string.Format("{0:0.0} MB", bytes / (1024.0 * 1024));
        }
    }
}
