/*
 * Lets Lua script code authenticate a user through a kernel function. It looks up the
 * authentication and callback services, starts authentication, and wraps each result in a Lua
 * table. That table is queued with the script's callback, so the callback runs through the
 * callback service's queue rather than directly from the authentication call.
 */
using System.Runtime.CompilerServices;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;

namespace Brarito.KioskServices.Kernel
{
    internal static class AuthenticationServicesFunctions
    {
        [KernelFunction(Name = "kernel.authsvcs_authenticateuser")]
        internal static void AuthenticateUser(
          string storeNumber,
          string userName,
          string password,
          bool useLdapAuthentication,
          LuaFunction authenticationCallback)
        {
            IAuthenticationServices authenticationServices = ServiceLocator.Instance.GetService<IAuthenticationServices>();
            // If either service is missing, the call returns without error and the Lua callback is
            // never invoked.
            if (authenticationServices == null)
                return;
            ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
            if (callbackService == null)
                return;
            // The lambda receives the result as r. r.AsTable() becomes the single argument passed
            // to the Lua function.
            authenticationServices.Authenticate(storeNumber, userName, password, useLdapAuthentication, r => callbackService.EnqueueCallback(new ResultCallbackEntry()
            {
                Function = authenticationCallback,
                Parameters = new LuaTable[1]
                {
                    r.AsTable()
                }
            }));
        }
    }
}
