// Stand-in for Brarito.REDS.Framework.Core: the Lua date table conversion that hardware services (003) calls.
using System;
using Brarito.Lua;

namespace Brarito.REDS.Framework.Core
{
    public static class LuaTableExtensions
    {
        /// <summary>
        /// Reads a Lua date table (year, month, day, hour, min, sec, as os.date("*t") gives); null when
        /// there is no table or it holds no year.
        /// </summary>
        public static DateTime? ToDateTime(this LuaTable table)
        {
            if (table == null || table["year"] == null)
                return null;
            Func<string, int, int> part = (key, missing) => table[key] == null ? missing : Convert.ToInt32(table[key]);
            return new DateTime(part("year", 1), part("month", 1), part("day", 1), part("hour", 0), part("min", 0), part("sec", 0));
        }
    }
}
