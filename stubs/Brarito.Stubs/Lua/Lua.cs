// Stand-in for the maker's Brarito.Lua library: the Lua table and function types that kernel
// functions take and return.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brarito.Lua
{
    public class LuaTable : IDisposable, IEnumerable
    {
        private readonly Dictionary<object, object> m_values = new Dictionary<object, object>();

        /// <summary>Whole numbers are kept as doubles, as Lua holds them, so 1 and 1.0 are one key.</summary>
        private static object Normalize(object key)
        {
            return key is int || key is long || key is short || key is byte || key is float || key is decimal
                ? Convert.ToDouble(key) : key;
        }

        public object this[object key]
        {
            get
            {
                object value;
                return m_values.TryGetValue(Normalize(key), out value) ? value : null;
            }
            set
            {
                if (value == null)
                    m_values.Remove(Normalize(key));
                else
                    m_values[Normalize(key)] = value;
            }
        }

        public ICollection Keys
        {
            get { return m_values.Keys.ToList(); }
        }

        public ICollection Values
        {
            get { return m_values.Values.ToList(); }
        }

        public int Count
        {
            get { return m_values.Count; }
        }

        /// <summary>The Lua length: the highest n with 1..n all present.</summary>
        public int Length
        {
            get
            {
                var n = 0;
                while (m_values.ContainsKey((double)(n + 1)))
                    n++;
                return n;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_values.ToList().GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class LuaFunction : IDisposable
    {
        private readonly Func<object[], object[]> m_body;

        public LuaFunction(Func<object[], object[]> body)
        {
            m_body = body;
        }

        public object[] Call(params object[] args)
        {
            return m_body(args ?? new object[0]);
        }

        public void Dispose()
        {
        }
    }
}
