/*
 * Exposes store-service operations to Lua scripts as kernel functions. The three pending-list
 * functions start an asynchronous request on the store service. Their completion handlers turn the
 * result into a Lua table, swap the typed C# list under "properties" for a 1-based Lua array of
 * entry tables, and queue the script callback through the callback service. The remaining
 * functions are synchronous wrappers that return false or null, or do nothing, when the store
 * service is not registered. The initial-sync change callback is registered and cleared under the
 * same key string, so the two functions are meant to be used as a pair.
 */
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;
using System.Collections.Generic;

namespace Brarito.KioskServices.Kernel
{
  internal static class StoreServicesFunctions
  {
    [KernelFunction(Name = "kernel.storesvcs_getpendingstates")]
    internal static void GetPendingStates(LuaFunction completeCallback)
    {
      // If the store service is not registered, the function returns without invoking
      // completeCallback, so the script never receives a result.
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service == null)
        return;
      service.GetPendingStates(r =>
      {
        IKernelService kernelService = ServiceLocator.Instance.GetService<IKernelService>();
        LuaTable table = r.AsTable();
        // Lua arrays start at 1, so with three states the entries land at list[1], list[2] and
        // list[3].
        int index = 1;
        LuaTable list = (LuaTable) kernelService.NewTable();
        // The cast expects "states" in the result properties to hold a List<IState>; a missing key
        // or a different type throws inside the completion handler.
        foreach (IState state in (List<IState>) r.Properties["states"])
        {
          LuaTable entry = (LuaTable) kernelService.NewTable();
          entry["id"] = state.Id;
          entry["name"] = state.Name;
          list[index++] = entry;
        }
        ((LuaTable) table["properties"])["states"] = list;
        // The converted table, now holding the Lua array under properties.states, is queued as the
        // callback's single argument rather than passed in a direct call; with no callback service
        // registered the result is dropped.
        ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
        if (callbackService == null)
          return;
        callbackService.EnqueueCallback(new ResultCallbackEntry()
        {
          Function = completeCallback,
          Parameters = new LuaTable[1]{ table }
        });
      });
    }

    [KernelFunction(Name = "kernel.storesvcs_getpendingbanners")]
    internal static void GetPendingBanners(int stateId, LuaFunction completeCallback)
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service == null)
        return;
      service.GetPendingBanners(stateId, r =>
      {
        IKernelService kernelService = ServiceLocator.Instance.GetService<IKernelService>();
        LuaTable table = r.AsTable();
        int index = 1;
        LuaTable list = (LuaTable) kernelService.NewTable();
        // Same conversion as for states, reading a List<IBanner> from the "banners" property and
        // copying only id and name.
        foreach (IBanner banner in (List<IBanner>) r.Properties["banners"])
        {
          LuaTable entry = (LuaTable) kernelService.NewTable();
          entry["id"] = banner.Id;
          entry["name"] = banner.Name;
          list[index++] = entry;
        }
        ((LuaTable) table["properties"])["banners"] = list;
        ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
        if (callbackService == null)
          return;
        callbackService.EnqueueCallback(new ResultCallbackEntry()
        {
          Function = completeCallback,
          Parameters = new LuaTable[1]{ table }
        });
      });
    }

    [KernelFunction(Name = "kernel.storesvcs_getpendingstores")]
    internal static void GetPendingStores(int bannerId, int stateId, LuaFunction completeCallback)
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service == null)
        return;
      service.GetPendingStores(bannerId, stateId, r =>
      {
        IKernelService kernelService = ServiceLocator.Instance.GetService<IKernelService>();
        LuaTable table = r.AsTable();
        int index = 1;
        LuaTable list = (LuaTable) kernelService.NewTable();
        // Store entries carry more fields than states or banners; note that the Lua key
        // "postal_code" comes from ZipCode.
        foreach (IStore store in (List<IStore>) r.Properties["stores"])
        {
          LuaTable entry = (LuaTable) kernelService.NewTable();
          entry["id"] = store.Id;
          entry["address"] = store.Address;
          entry["city"] = store.City;
          entry["postal_code"] = store.ZipCode;
          entry["market_name"] = store.MarketName;
          entry["kaseya_market_name"] = store.KaseyaMarketName;
          entry["state"] = store.State;
          entry["due_time"] = store.DueTime;
          list[index++] = entry;
        }
        ((LuaTable) table["properties"])["stores"] = list;
        ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
        if (callbackService == null)
          return;
        callbackService.EnqueueCallback(new ResultCallbackEntry()
        {
          Function = completeCallback,
          Parameters = new LuaTable[1]{ table }
        });
      });
    }

    [KernelFunction(Name = "kernel.storesvcs_shouldreboot")]
    internal static bool ShouldReboot()
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service == null)
        return false;
      // A null reboot time means no reboot is scheduled, so the answer is false.
      System.DateTime? rebootTime = service.GetRebootTime();
      if (!rebootTime.HasValue)
        return false;
      System.DateTime now = System.DateTime.Now;
      // The window is inclusive on both ends and compared against local time: for a reboot time of
      // 03:00, calls from 02:59:00 through 03:01:00 return true.
      System.DateTime earliest = rebootTime.Value.AddMinutes(-1.0);
      System.DateTime latest = rebootTime.Value.AddMinutes(1.0);
      return now >= earliest && now <= latest;
    }

    [KernelFunction(Name = "kernel.storesvcs_shouldruninitialsync")]
    internal static bool ShouldRunInitialSync()
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      // The && short-circuits, so a missing service yields false without any call.
      return service != null && service.ShouldRunInitialSync();
    }

    [KernelFunction(Name = "kernel.storesvcs_setruninitialsync")]
    internal static void SetRunInitialSync(bool flag)
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service == null)
        return;
      service.SetRunInitialSync(flag);
    }

    [KernelFunction(Name = "kernel.storesvcs_getinitialsynctype")]
    internal static string GetInitialSyncType()
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service != null)
        return service.GetInitialSyncType();
      // A missing service reaches Lua as nil.
      return null;
    }

    [KernelFunction(Name = "kernel.storesvcs_registerinitialsyncconfigcallback")]
    internal static void RegisterInitialSyncChangeCallback(LuaFunction callback)
    {
      IEnvironmentNotificationService service = ServiceLocator.Instance.GetService<IEnvironmentNotificationService>();
      if (service == null)
        return;
      // The handler filters notifications down to a "set" on the machine store's "Store" path for
      // the RunInitialSync or InitialSyncType keys. It then re-reads both values from the store
      // service and calls the Lua function directly with (shouldRun, syncType), not through the
      // callback service.
      service.RegisterConfigurationCallback("iniital-sync-config-callback", (store, action, path, key, newValue) =>
      {
        if (callback == null)
          return;
        IStoreServices storeServices = ServiceLocator.Instance.GetService<IStoreServices>();
        if (storeServices == null || store != "machine" || action != "set" || path != "Store")
          return;
        if (key != "RunInitialSync" && key != "InitialSyncType")
          return;
        callback.Call(storeServices.ShouldRunInitialSync(), storeServices.GetInitialSyncType());
      });
    }

    [KernelFunction(Name = "kernel.storesvcs_clearinitialsyncconfigcallback")]
    internal static void ClearInitialSyncChangeCallback()
    {
      IEnvironmentNotificationService service = ServiceLocator.Instance.GetService<IEnvironmentNotificationService>();
      if (service == null)
        return;
      // Must use the same key string as the registration above, or the handler stays registered.
      service.UnregisterConfigurationCallback("iniital-sync-config-callback");
    }

    [KernelFunction(Name = "kernel.storesvcs_issinglebilling")]
    internal static bool IsSingleBilling(byte? collectionMethod)
    {
      // collectionMethod must have a value, because Nullable.Value throws
      // InvalidOperationException on null. The result is true whenever the AuthorizeOnly bit is
      // set, even if other flags are combined with it.
      return ((CollectionMethod) collectionMethod.Value & CollectionMethod.AuthorizeOnly) != 0;
    }
  }
}
