/*
 * A queued callback entry that passes a hardware event's job ID, timestamp and message to a
 * handler, logs each call, and sends handler exceptions to the kernel service or, failing that, to
 * the log.
 */
using Brarito.Core;
using Brarito.HardwareServices.Proxy.ComponentModel;
using Brarito.KioskEngine.ComponentModel;

namespace Brarito.HardwareServices.Proxy
{
    internal class HardwareEventCallback : ICallbackEntry
    {
        public HardwareEventCallback()
        {

        }

        public HardwareEventHandler EventHandler { get; set; }
        public string JobId { get; set; }
        public string Message { get; set; }
        public string TimeStamp { get; set; }

        public void Invoke()
        {
            // With no handler set, Invoke returns at once and logs nothing.
            if (EventHandler == null)
                return;

            try
            {
                LogHelper.Instance.Log("Invoke HardwareEventCallback.EventHandler with: {0}, {1}, {2}", JobId, TimeStamp, Message);
                // The handler receives job ID, timestamp and message in that order, the same order
                // as the log line above.
                EventHandler(JobId, TimeStamp, Message);
            } 
            catch(System.Exception ex)
            {
                var kernel = ServiceLocator.Instance.GetService<IKernelService>();

                var msg = string.Format("HardwareEventCallback for job ID {0}",JobId);
                // The exception is logged only when no kernel service is registered or
                // RaiseDebuggerOrError returns false; otherwise the kernel has taken it.
                if(kernel == null || !kernel.RaiseDebuggerOrError(ex, msg))
                    LogHelper.Instance.Log("An unhandled exception was raised in HardwareEventCallback handler.", ex);
            }
        }
    }
}
