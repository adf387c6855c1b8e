/*
 * A queued callback entry that reports the outcome of an immediately executed hardware command to
 * a handler, turning the stack and error lists into Lua tables through the kernel service before
 * the call.
 */
using Brarito.Core;
using Brarito.HardwareServices.Proxy.ComponentModel;
using Brarito.KioskEngine.ComponentModel;
using System.Collections.Generic;
namespace Brarito.HardwareServices.Proxy
{
    internal class HardwareImmediateExecutionCallback : ICallbackEntry
    {
        public HardwareImmediateExecutionCallback()
        {
        }

        public HardwareImmediateExecutionHandler EventHandler { get; set; }
        public string Command { get; set; }
        public bool Success { get; set; }
        public Stack<string> Stack { get; set; }
        public List<string> Errors { get; set; }

        public void Invoke()
        {
            try
            {
                LogHelper.Instance.Log("Invoke HardwareImmediateExecutionEventCallBack.EventHandler with: {0}, {1}", Command, Success);
                var kernel = ServiceLocator.Instance.GetService<IKernelService>();
                // With no registered kernel service the lists cannot be converted, so the handler
                // is skipped after the log line.
                if (kernel != null)
                    EventHandler(Command, Success, kernel.ToLuaTable(Stack),kernel.ToLuaTable(Errors));
            }
            catch (System.Exception ex)
            {
                var kernel = ServiceLocator.Instance.GetService<IKernelService>();
                var msg = string.Format("HardwareImmediateExecutionCallback for command: {0}",Command);
                // Handler exceptions go to the kernel first, and they are written to the log only
                // when RaiseDebuggerOrError returns false.
                if (!kernel.RaiseDebuggerOrError(ex, msg))
                    LogHelper.Instance.Log("An unhandled exception was raised in  HardwareImmediateExecutionCallback handler.", ex);
            }
        }
    }
}
