/*
 * Gives Lua scripts access to the health service: pinging, alerts, audit events, statistics, the
 * online flag, the queue depth and a table of installed software versions. Each function resolves
 * its service through ServiceLocator on every call and does nothing, or returns a neutral value,
 * when the service is missing. The alert and audit overloads all funnel into two private helpers.
 * These stamp the current local time and, when given a Lua callback, queue the reply as a
 * ResultCallbackEntry on the callback service.
 */
using System;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;
using Brarito.REDS.Framework;

namespace Brarito.KioskServices.Kernel {
  internal static class HealthServicesFunctions
  {
    #region Methods
    [KernelFunction( Name = "kernel.healthsvcs_ping" )]
    internal static void Ping( string storeNumber )
    {
      var service = ServiceLocator.Instance.GetService<IHealthServices>();
      if ( service == null )
        return;
      service.Ping( storeNumber );
    }

    [KernelFunction( Name = "kernel.healthsvcs_sendalert" )]
    internal static void SendAlert( string storeNumber, string alertType, string message )
    {
      // The numbered kernel names map to overloads by arity, and this one passes null for both
      // subType and callback.
      InnerSendAlert( storeNumber, alertType, null, message, null );
    }

    [KernelFunction( Name = "kernel.healthsvcs_sendalert2" )]
    internal static void SendAlert( string storeNumber, string alertType, string subType, string message )
    {
      InnerSendAlert( storeNumber, alertType, subType, message, null );
    }

    [KernelFunction( Name = "kernel.healthsvcs_sendalert3" )]
    internal static void SendAlert( string storeNumber, string alertType, string subType, string message, LuaFunction callback )
    {
      InnerSendAlert( storeNumber, alertType, subType, message, callback );
    }

    [KernelFunction( Name = "kernel.healthsvcs_sendauditevent" )]
    internal static void SendAuditEvent( string storeNumber, string eventType, string userName, string source, string message )
    {
      // Passes no callback, so no Lua function is queued when the service replies.
      InnerSendAuditEvent( storeNumber, eventType, userName, source, message, null );
    }

    [KernelFunction( Name = "kernel.healthsvcs_sendauditevent2" )]
    internal static void SendAuditEvent( String storeNumber, String eventType, String userName, String source, String message, LuaFunction callback )
    {
      InnerSendAuditEvent( storeNumber, eventType, userName, source, message, callback );
    }

    [KernelFunction( Name = "kernel.healthsvcs_enqueuestatistic" )]
    internal static void EnqueueStatistic( string name, string value )
    {
      var service = ServiceLocator.Instance.GetService<IHealthServices>();
      if ( service == null )
        return;
      // Both name and value are forwarded unchanged as strings.
      service.EnqueueStatistic( name, value );
    }

    [KernelFunction( Name = "kernel.healthsvcs_isonline" )]
    internal static bool IsOnline()
    {
      var service = ServiceLocator.Instance.GetService<IHealthServices>();
      // Reports false when no health service is registered, so scripts cannot tell offline from
      // absent.
      return service != null && service.IsOnline;
    }

    [KernelFunction( Name = "kernel.healthsvcs_takeoffline" )]
    internal static void TakeOffline()
    {
      var service = ServiceLocator.Instance.GetService<IHealthServices>();
      if ( service == null )
        return;
      // Setting the service's IsOnline property is the only action, and both TakeOffline and
      // BringOnline do nothing without a service.
      service.IsOnline = false;
    }

    [KernelFunction( Name = "kernel.healthsvcs_bringonline" )]
    internal static void BringOnline()
    {
      var service = ServiceLocator.Instance.GetService<IHealthServices>();
      if ( service == null )
        return;
      service.IsOnline = true;
    }

    [KernelFunction( Name = "kernel.healthsvcs_queuedepth" )]
    internal static int QueueDepth()
    {
      var service = ServiceLocator.Instance.GetService<IQueueService>();
      // Returns 0 when the queue service is missing, the same value an empty queue gives.
      if ( service == null )
        return 0;
      int output;
      service.GetDepth( out output );
      return output;
    }

    [KernelFunction( Name = "kernel.getsoftwareversions" )]
    internal static LuaTable GetSoftwareVersions()
    {
      var kernel = ServiceLocator.Instance.GetService<IKernelService>();
      // The table is created through the kernel so the script receives a Lua table whose keys are
      // display labels.
      var table = ( LuaTable ) kernel.NewTable();
      var macroService = ServiceLocator.Instance.GetService<IMacroService>();
      if ( macroService != null )
      {
        // The engine version is stored as whatever the macro lookup returns, while the two HAL
        // entries fall back to "Not Found" when the lookup gives null.
        table["Kiosk Engine"] = macroService["EngineVersion"];
        table["Hal Service"] = macroService["HALServiceVersion"] ?? "Not Found";
        table["Hal Client"] = macroService["HALVersion"] ?? "Not Found";
      }
      var extensionService = ServiceLocator.Instance.GetService<IKernelExtensionService>();
      if ( extensionService != null )
      {
        foreach ( var kernelExtension in extensionService.Extensions )
          table["[Extension] " + kernelExtension.Name] = kernelExtension.Version;
      }
      var bundleService = ServiceLocator.Instance.GetService<IResourceBundleService>();
      if ( bundleService != null )
      {
        foreach ( var bundleSpecifier in bundleService.Bundles )
        {
          // Example: a bundle whose Type prints as X and whose Name is Y gives the key "[X bundle]
          // Y".
          var key = "[" + bundleSpecifier.Type.ToString() + " bundle] " + bundleSpecifier.Name;
          table[key] = bundleSpecifier.Version.ToString();
        }
      }
      return table;
    }

    private static void InnerSendAlert( string storeNumber, string alertType, string subType, string message, LuaFunction callback )
    {
      var service = ServiceLocator.Instance.GetService<IHealthServices>();
      if ( service == null )
        return;

      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;

      // This is left null when no Lua callback is given, so the alert is still sent but nothing is
      // queued for the reply.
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

      // The timestamp is taken here with DateTime.Now, the local time when this helper runs, not a
      // time supplied by the script.
      service.SendAlert( storeNumber, alertType, subType, message, DateTime.Now, remoteServiceCallback );
    }

    private static void InnerSendAuditEvent( string storeNumber, string eventType, string userName, string source, string message, LuaFunction callback )
    {
      IHealthServices service = ServiceLocator.Instance.GetService<IHealthServices>();
      if ( service == null )
      {
        return;
      }

      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;

      RemoteServiceCallback remoteServiceCallback = null;
      if ( callback != null )
        remoteServiceCallback = result => callbackService.EnqueueCallback( new ResultCallbackEntry
        {
          Function = callback,
          Parameters = new LuaTable[]
          { 
            result.AsTable()
          }
        } );

      // The service takes message before source, while this method receives source before message.
      service.SendAuditEvent( storeNumber, eventType, DateTime.Now, userName, message, source, remoteServiceCallback );
    }
    #endregion
  }
}
