// Stand-in for the kiosk engine's component model: kernel extensions and kernel functions.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Brarito.KioskEngine.ComponentModel
{
    public interface IKernelExtensionHost : IDisposable
    {
        IKernelExtension Extension { get; set; }
        ErrorList PreLoad();
        ErrorList Load();
        ErrorList Reset();
        ErrorList Activate();
        ErrorList Deactivate();
        bool CanSwitch(out ErrorList errors);
        void HandleHostCrash(Exception e);
    }

    public interface IKernelExtension
    {
        string Name { get; }
        string Version { get; }
        IKernelExtensionHost Host { get; }
    }

    public interface IKernelExtensionService
    {
        IEnumerable<IKernelExtension> Extensions { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class KernelFunctionAttribute : Attribute
    {
        public string Name { get; set; }
    }

    public interface IKernelFunctionRegistryService
    {
        /// <summary>Registers every [KernelFunction] method of the assembly under the group name.</summary>
        void RegisterKernelFunctions(Assembly assembly, string group);
    }

    public interface IKernelService
    {
        object NewTable();
        Brarito.Lua.LuaTable ToLuaTable(object value);
        bool RaiseDebuggerOrError(Exception e, string message);
    }
}
