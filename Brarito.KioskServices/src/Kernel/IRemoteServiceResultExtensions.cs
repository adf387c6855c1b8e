using System.Collections;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;

namespace Brarito.KioskServices.Kernel
{
    /// <summary>
    /// Hands a remote service result to a script as a Lua table: success, execution_time (ms),
    /// errors ({code, description, details}), instructions ({type, parameters}) and properties.
    /// </summary>
    internal static class IRemoteServiceResultExtensions
    {
        /// <summary>Property values go into the table as they are.</summary>
        public static LuaTable AsTable(this IRemoteServiceResult result)
        {
            return ToTable(result, false);
        }

        /// <summary>Like AsTable, but dictionary property values become nested tables too.</summary>
        public static LuaTable AsTableExtended(this IRemoteServiceResult result)
        {
            return ToTable(result, true);
        }

        private static LuaTable ToTable(IRemoteServiceResult result, bool extended)
        {
            var table = new LuaTable();
            table["success"] = result.Success;
            table["execution_time"] = result.ExecutionTime.TotalMilliseconds;
            var errors = new LuaTable();
            foreach (var error in result.Errors)
                errors[errors.Length + 1] = new LuaTable { ["code"] = error.Code, ["description"] = error.Description, ["details"] = error.Details };
            table["errors"] = errors;
            var instructions = new LuaTable();
            foreach (var instruction in result.Instructions)
                instructions[instructions.Length + 1] = new LuaTable { ["type"] = instruction.Type.ToString(), ["parameters"] = ToTable((IDictionary)instruction.Parameters) };
            table["instructions"] = instructions;
            var properties = new LuaTable();
            foreach (var property in result.Properties)
                properties[property.Key] = extended && property.Value is IDictionary ? ToTable((IDictionary)property.Value) : property.Value;
            table["properties"] = properties;
            return table;
        }

        private static LuaTable ToTable(IDictionary dictionary)
        {
            var table = new LuaTable();
            foreach (DictionaryEntry entry in dictionary)
                table[entry.Key] = entry.Value is IDictionary ? ToTable((IDictionary)entry.Value) : entry.Value;
            return table;
        }
    }
}
