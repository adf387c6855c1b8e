/*
 * Gives the kiosk engine string-keyed access to a few proxy values and operations. Property reads
 * are routed to the proxy singletons, and method calls are dispatched by name. Unknown names
 * return default(T) or null instead of throwing.
 */
using System;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy;

namespace Brarito.KioskServices.KernelExtension
{
    public class ServiceProxy : IServiceProxy
    {
        public T GetProperty<T>(string name)
        {
            switch (name)
            {
                case "IsOnline":
                    // Casting through Object unboxes the value. T must match the real type, for
                    // example bool, or the cast throws InvalidCastException.
                    return (T)((Object)HealthServicesProxy.Instance.IsOnline);
                case "IsStandAlone":
                    return (T)((Object)StoreServicesProxy.Instance.IsStandAlone);
                case "Url":
                    return (T)((Object)KioskServicesProxy.Instance.Url);
                default:
                    return default(T);
            }
        }

        /// <summary>
        /// Writes are ignored for every name.
        /// </summary>
        public void SetProperty<T>(string name, T value)
        {
        }

        public Object ExecuteMethod(string name, params Object[] parms)
        {
            switch (name)
            {
                case "ExecuteMessage":
                    // Only the first argument is forwarded. An empty parms array throws
                    // IndexOutOfRangeException.
                    return KioskServicesProxy.Instance.ExecuteMessage(parms[0]);
                default:
                    return null;
            }
        }
    }
}
