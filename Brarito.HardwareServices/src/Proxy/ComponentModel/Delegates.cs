using Brarito.Lua;

namespace Brarito.HardwareServices.Proxy.ComponentModel
{
    /// <summary>Called with an event a HAL job raised.</summary>
    public delegate void HardwareEventHandler(string jobId, string timeStamp, string message);

    /// <summary>Called with each new status of a HAL job.</summary>
    public delegate void HardwareStatusChangeHandler(string jobId, string status);

    /// <summary>Called when an immediately executed command has run, with the stack it left and its errors.</summary>
    public delegate void HardwareImmediateExecutionHandler(string command, bool success, LuaTable stack, LuaTable errors);

    /// <summary>Called once the HAL scheduler is idle, or runs the job waited for.</summary>
    public delegate void HardwareNotifyIdleHandler(string jobId);
}
