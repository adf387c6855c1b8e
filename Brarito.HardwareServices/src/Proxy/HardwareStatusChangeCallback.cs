/*
 * Passes one job's ID and new status to the handler it holds when Invoke is called. It logs the
 * call and routes any exception the handler throws to the kernel service.
 */
using Brarito.Core;
using Brarito.HardwareServices.Proxy.ComponentModel;
using Brarito.KioskEngine.ComponentModel;

namespace Brarito.HardwareServices.Proxy
{
    /// <summary>
    /// Carries a job's new status to its script handler.
    /// </summary>
    internal class HardwareStatusChangeCallback : ICallbackEntry
    {
        public HardwareStatusChangeHandler EventHandler { get; set; }
        public string JobId { get; set; }
        public string Status { get; set; }

        public void Invoke()
        {
            // With no handler, nothing is logged or called.
            if (EventHandler == null)
                return;

            try
            {
                LogHelper.Instance.Log("Invoke HardwareStatusChangeCallback.EventHandler with: {0}, {1}", JobId, Status);
                EventHandler(JobId, Status);
            }
            catch (System.Exception ex)
            {
                var kernel = ServiceLocator.Instance.GetService<IKernelService>();
                var msg = string.Format("HardwareStatusChangeCallback for job ID {0}", JobId);
                // The exception is not rethrown. It is only logged when no kernel service is
                // registered or when RaiseDebuggerOrError returns false.
                if (kernel == null || !kernel.RaiseDebuggerOrError(ex, msg))
                    LogHelper.Instance.Log("An unhandled exception was raised in HardwareStatusChangeCallback handler.", ex);
            }
        }
    }
}
