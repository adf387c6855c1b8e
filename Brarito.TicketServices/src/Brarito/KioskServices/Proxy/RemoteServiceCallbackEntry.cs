/*
 * Carries a remote-service callback, the result to pass to it and an optional log message. Invoke
 * runs the callback once, logging the message first, and no exception leaves Invoke.
 */
using System;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Core;

namespace Brarito.KioskServices.Proxy
{
    /// <summary>
    /// Represents a RemoteService-based callback execution.
    /// </summary>
    internal sealed class RemoteServiceCallbackEntry : ICallbackEntry
    {
        public RemoteServiceCallback Callback { get; set; }
        public IRemoteServiceResult Result { get; set; }
        public string Message { get; set; }
        public void Invoke()
        {
            // With no callback there is nothing to run, so Message is not logged either.
            if (Callback == null)
                return;

            try
            {
                if (!String.IsNullOrEmpty(Message))
                    LogHelper.Instance.Log(Message);

                Callback(Result);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("An unhandled exception was raised in SimpleCallback handler.", ex);
            }
        }
    }
}
