/*
 * Exposes merchant-service and marketing opt-in operations to Lua scripts as kernel functions.
 * Each function first looks up its service and the ICallbackService from ServiceLocator, and
 * returns without doing anything if either is missing. It then wraps the Lua function in a
 * RemoteServiceCallback and starts the remote call. When the result arrives, the wrapper converts
 * it to a Lua table and enqueues a ResultCallbackEntry on the callback service instead of invoking
 * the Lua function directly. The authorize variants convert results with AsTableExtended; the
 * others use AsTable.
 */
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;

namespace Brarito.KioskServices.Kernel
{
    internal static class MerchantServicesFunctions
    {
        [KernelFunction(Name = "kernel.merchsvcs_reconcile")]
        internal static void Reconcile(string sessionId, LuaFunction callback)
        {
            // A missing service ends the call silently, so the Lua side never receives a callback
            // and cannot tell a missing service from a slow one.
            IMerchantServices instance = ServiceLocator.Instance.GetService<IMerchantServices>();
            if (instance == null)
                return;
            ICallbackService service = ServiceLocator.Instance.GetService<ICallbackService>();
            if (service == null)
                return;
            // The callback is optional here. When Lua passes nil, callback1 stays null and
            // Reconcile receives null, so no result entry is ever enqueued.
            RemoteServiceCallback callback1 = (RemoteServiceCallback) null;
            if (callback != null)
                callback1 = (RemoteServiceCallback) (r => service.EnqueueCallback((ICallbackEntry) new ResultCallbackEntry()
                {
                    Function = callback,
                    Parameters = new LuaTable[1]
                    {
            r.AsTable()
                    }
                }));
            instance.Reconcile(sessionId, callback1);
        }

        [KernelFunction(Name = "kernel.merchsvcs_authorize")]
        internal static void Authorize(string sessionId, LuaFunction completeCallback)
        {
            IMerchantServices instance = ServiceLocator.Instance.GetService<IMerchantServices>();
            if (instance == null)
                return;
            ICallbackService service = ServiceLocator.Instance.GetService<ICallbackService>();
            if (service == null)
                return;
            // The wrapper is built whatever completeCallback is, and the result is converted with
            // AsTableExtended rather than the AsTable used by Reconcile.
            RemoteServiceCallback serviceCallback = (RemoteServiceCallback)(r => service.EnqueueCallback((ICallbackEntry)new ResultCallbackEntry()
            {
                Function = completeCallback,
                Parameters = new LuaTable[1]
                {
          r.AsTableExtended()
                }
            }));
            instance.Authorize(sessionId, serviceCallback);
        }

        [KernelFunction(Name = "kernel.merchsvcs_gcauthorize")]
        internal static void GCAuthorize(string sessionId, LuaFunction completeCallback)
        {
            IMerchantServices instance = ServiceLocator.Instance.GetService<IMerchantServices>();
            if (instance == null)
                return;
            ICallbackService service = ServiceLocator.Instance.GetService<ICallbackService>();
            if (service == null)
                return;
            // Same shape as Authorize; only the remote method differs.
            RemoteServiceCallback serviceCallback = (RemoteServiceCallback)(r => service.EnqueueCallback((ICallbackEntry)new ResultCallbackEntry()
            {
                Function = completeCallback,
                Parameters = new LuaTable[1]
                {
          r.AsTableExtended()
                }
            }));
            instance.GCAuthorize(sessionId, serviceCallback);
        }

        [KernelFunction(Name = "kernel.merchsvcs_resvauthorize")]
        internal static void ReservationAuthorize(string sessionId, string referenceNumber, LuaFunction completeCallback)
        {
            IMerchantServices instance = ServiceLocator.Instance.GetService<IMerchantServices>();
            if (instance == null)
                return;
            ICallbackService service = ServiceLocator.Instance.GetService<ICallbackService>();
            if (service == null)
                return;
            RemoteServiceCallback serviceCallback = (RemoteServiceCallback)(r => service.EnqueueCallback((ICallbackEntry)new ResultCallbackEntry()
            {
                Function = completeCallback,
                Parameters = new LuaTable[1]
                {
          r.AsTableExtended()
                }
            }));
            // The reference number arrives from Lua as a string and is parsed here, for example
            // "12345" becomes 12345L. Non-numeric or out-of-range text makes long.Parse throw
            // before the remote call, so no callback is enqueued.
            instance.ReservationAuthorize(sessionId, long.Parse(referenceNumber), serviceCallback);
        }

        [KernelFunction(Name = "kernel.merchsvcs_validatepickup")]
        internal static void ValidatePickup(string sessionId, LuaTable referenceNumbers, LuaFunction completeCallback)
        {
            IMerchantServices instance = ServiceLocator.Instance.GetService<IMerchantServices>();
            if (instance == null)
                return;
            ICallbackService service = ServiceLocator.Instance.GetService<ICallbackService>();
            if (service == null)
                return;
            // Each table value goes through Convert.ToInt64, so both numeric values and numeric
            // strings are accepted, for example a double 3.0 becomes 3. The list order follows the
            // table's Values enumeration.
            var list = new System.Collections.Generic.List<long>();
            foreach (object obj in referenceNumbers.Values)
                list.Add(System.Convert.ToInt64(obj));
            RemoteServiceCallback serviceCallback = (RemoteServiceCallback)(r => service.EnqueueCallback((ICallbackEntry)new ResultCallbackEntry()
            {
                Function = completeCallback,
                Parameters = new LuaTable[1]
                {
          r.AsTable()
                }
            }));
            instance.ValidatePickup(sessionId, list, serviceCallback);
        }

        [KernelFunction(Name = "kernel.merchsvcs_emaillookup")]
        internal static void EmailLookup(string storeNumber, string emailAddress, LuaFunction completeCallback)
        {
            // Unlike the other functions here, this one resolves IMarketingOptinServices and maps
            // the lookup onto SendEmailConfirm.
            IMarketingOptinServices instance = ServiceLocator.Instance.GetService<IMarketingOptinServices>();
            if (instance == null)
                return;
            ICallbackService service = ServiceLocator.Instance.GetService<ICallbackService>();
            if (service == null)
                return;
            RemoteServiceCallback serviceCallback = (RemoteServiceCallback)(r => service.EnqueueCallback((ICallbackEntry)new ResultCallbackEntry()
            {
                Function = completeCallback,
                Parameters = new LuaTable[1]
                {
          r.AsTable()
                }
            }));
            instance.SendEmailConfirm(storeNumber, emailAddress, serviceCallback);
        }
    }
}
