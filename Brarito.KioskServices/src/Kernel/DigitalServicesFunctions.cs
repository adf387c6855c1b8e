/*
 * Exposes digital-services requests to Lua scripts as kernel functions. Each function looks up the
 * IDigitalServices and ICallbackService instances, wraps an optional Lua callback, and forwards
 * the request. When the service replies, the result is turned into a Lua table with AsTable and
 * queued as a ResultCallbackEntry on the callback service, rather than the Lua function being
 * called directly. If either service is absent, the call returns silently and the callback never
 * runs.
 */
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;

namespace Brarito.KioskServices.Kernel {
  internal static class DigitalServicesFunctions
  {
    #region Methods
    [KernelFunction( Name = "kernel.digitalsvcs_getcustomercredits" )]
    internal static void GetCustomerCredits( string sessionId, LuaFunction callback )
    {
      var service = Core.ServiceLocator.Instance.GetService<IDigitalServices>();
      if ( service == null )
        return;
      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      // Both lookups must succeed before anything is sent, so a missing callback service blocks
      // the request even when the script passed no callback.
      if ( callbackService == null )
        return;
      // This stays null when the script passes no callback, so the service is called with a null
      // completion and no Lua function is queued for the reply.
      RemoteServiceCallback remoteServiceCallback = null;
      if ( callback != null )
        remoteServiceCallback = result => callbackService.EnqueueCallback( new ResultCallbackEntry
        {
          Function = callback,
          Parameters = new LuaTable[1]
          {
            result.AsTable()
          }
        } );
      service.GetCustomerCredits( sessionId, remoteServiceCallback );
    }

    [KernelFunction( Name = "kernel.digitalsvcs_getcustomer" )]
    internal static void GetCustomer( string sessionId, string cardId, LuaFunction callback )
    {
      var service = Core.ServiceLocator.Instance.GetService<IDigitalServices>();
      if ( service == null )
        return;

      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;

      RemoteServiceCallback remoteServiceCallback = null;
      if ( callback != null )
        remoteServiceCallback = result => callbackService.EnqueueCallback( new ResultCallbackEntry
        {
          Function = callback,
          Parameters = new LuaTable[1]
          {
            result.AsTable()
          }
        } );
      service.GetCustomer( sessionId, cardId, remoteServiceCallback );
    }

    [KernelFunction( Name = "kernel.digitalsvcs_createrbifreetrial" )]
    internal static void CreateRBIFreeTrial( string sessionId, string emailAddress, string status, LuaFunction callback )
    {
      var service = Core.ServiceLocator.Instance.GetService<IDigitalServices>();
      if ( service == null )
        return;

      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;

      RemoteServiceCallback remoteServiceCallback = null;
      if ( callback != null )
        remoteServiceCallback = result => callbackService.EnqueueCallback( new ResultCallbackEntry
        {
          Function = callback,
          Parameters = new LuaTable[1]
          {
            result.AsTable()
          }
        } );
      // Parameters reach the service in the order they were received, and status is passed through
      // as a string without checks here.
      service.CreateRBIFreeTrial( sessionId, emailAddress, status, remoteServiceCallback );
    }
    #endregion
  }
}
