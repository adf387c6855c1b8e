using System;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.Lua;

namespace Brarito.KioskServices.Kernel
{
    /// <summary>
    /// Queued on the engine's callback service so that a script function is called with its
    /// parameters on the thread that drains the queue.
    /// </summary>
    internal sealed class ResultCallbackEntry : ICallbackEntry
    {
        public LuaFunction Function { get; set; }

        public LuaTable[] Parameters { get; set; }

        public void Invoke()
        {
            if (Function == null)
                return;
            try
            {
                Function.Call(Parameters);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("An unhandled exception was raised in ResultCallbackEntry.", ex);
            }
        }
    }
}
