/*
 * Pairs a RemoteServiceCallback with the result it should receive and an optional log message. The
 * proxy workers hand the entry to ICallbackService, and the callback runs when that service calls
 * Invoke.
 */
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Core;
using System;

namespace Brarito.KioskServices.Proxy
{
    internal sealed class RemoteServiceCallbackEntry : ICallbackEntry
    {
        public RemoteServiceCallback Callback
        {
            get;
            set;
        }

        public IRemoteServiceResult Result
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// A null Callback makes Invoke do nothing. Exceptions from the callback are logged and not
        /// rethrown, so they do not reach whoever calls Invoke.
        /// </summary>
        public void Invoke()
        {
            if (Callback == null)
                return;
            try
            {
                if (!string.IsNullOrEmpty(Message))
                    LogHelper.Instance.Log(this.Message);
                this.Callback(this.Result);
            }
            catch (Exception ex)
            {
                Brarito.Core.LogHelper.Instance.Log("An unhandled exception was raised in SimpleCallback handler.", ex);
            }
        }
    }
}
