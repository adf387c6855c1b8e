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
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service == null)
        return;
      service.GetPendingStates((RemoteServiceCallback) (r =>
      {
        IKernelService kernelService = ServiceLocator.Instance.GetService<IKernelService>();
        LuaTable table = r.AsTable();
        int num = 1;
        LuaTable luaTable = (LuaTable) kernelService.NewTable();
        foreach (IState state in (List<IState>) r.Properties["states"])
        {
          LuaTable luaTable1 = (LuaTable) kernelService.NewTable();
          luaTable1["id"] = (object) state.Id;
          luaTable1["name"] = (object) state.Name;
          luaTable[(object) num++] = (object) luaTable1;
        }
        ((LuaTable) table["properties"])["states"] = (object) luaTable;
        ICallbackService service1 = ServiceLocator.Instance.GetService<ICallbackService>();
        if (service1 == null)
          return;
        service1.EnqueueCallback((ICallbackEntry) new ResultCallbackEntry()
        {
          Function = completeCallback,
          Parameters = new LuaTable[1]{ table }
        });
      }));
    }

    [KernelFunction(Name = "kernel.storesvcs_getpendingbanners")]
    internal static void GetPendingBanners(int stateId, LuaFunction completeCallback)
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service == null)
        return;
      service.GetPendingBanners(stateId, (RemoteServiceCallback) (r =>
      {
        IKernelService kernelService = ServiceLocator.Instance.GetService<IKernelService>();
        LuaTable table = r.AsTable();
        int num = 1;
        LuaTable luaTable = (LuaTable) kernelService.NewTable();
        foreach (IBanner banner in (List<IBanner>) r.Properties["banners"])
        {
          LuaTable luaTable1 = (LuaTable) kernelService.NewTable();
          luaTable1["id"] = (object) banner.Id;
          luaTable1["name"] = (object) banner.Name;
          luaTable[(object) num++] = (object) luaTable1;
        }
        ((LuaTable) table["properties"])["banners"] = (object) luaTable;
        ICallbackService service1 = ServiceLocator.Instance.GetService<ICallbackService>();
        if (service1 == null)
          return;
        service1.EnqueueCallback((ICallbackEntry) new ResultCallbackEntry()
        {
          Function = completeCallback,
          Parameters = new LuaTable[1]{ table }
        });
      }));
    }

    [KernelFunction(Name = "kernel.storesvcs_getpendingstores")]
    internal static void GetPendingStores(int bannerId, int stateId, LuaFunction completeCallback)
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service == null)
        return;
      service.GetPendingStores(bannerId, stateId, (RemoteServiceCallback) (r =>
      {
        IKernelService kernelService = ServiceLocator.Instance.GetService<IKernelService>();
        LuaTable table = r.AsTable();
        int num = 1;
        LuaTable luaTable = (LuaTable) kernelService.NewTable();
        foreach (IStore store in (List<IStore>) r.Properties["stores"])
        {
          LuaTable luaTable1 = (LuaTable) kernelService.NewTable();
          luaTable1["id"] = (object) store.Id;
          luaTable1["address"] = (object) store.Address;
          luaTable1["city"] = (object) store.City;
          luaTable1["postal_code"] = (object) store.ZipCode;
          luaTable1["market_name"] = (object) store.MarketName;
          luaTable1["kaseya_market_name"] = (object) store.KaseyaMarketName;
          luaTable1["state"] = (object) store.State;
          luaTable1["due_time"] = (object) store.DueTime;
          luaTable[(object) num++] = (object) luaTable1;
        }
        ((LuaTable) table["properties"])["stores"] = (object) luaTable;
        ICallbackService service1 = ServiceLocator.Instance.GetService<ICallbackService>();
        if (service1 == null)
          return;
        service1.EnqueueCallback((ICallbackEntry) new ResultCallbackEntry()
        {
          Function = completeCallback,
          Parameters = new LuaTable[1]{ table }
        });
      }));
    }

    [KernelFunction(Name = "kernel.storesvcs_shouldreboot")]
    internal static bool ShouldReboot()
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
      if (service == null)
        return false;
      System.DateTime? rebootTime = service.GetRebootTime();
      if (!rebootTime.HasValue)
        return false;
      System.DateTime now = System.DateTime.Now;
      System.DateTime dateTime1 = rebootTime.Value;
      System.DateTime dateTime2 = dateTime1.AddMinutes(-1.0);
      dateTime1 = rebootTime.Value;
      System.DateTime dateTime3 = dateTime1.AddMinutes(1.0);
      return now >= dateTime2 && now <= dateTime3;
    }

    [KernelFunction(Name = "kernel.storesvcs_shouldruninitialsync")]
    internal static bool ShouldRunInitialSync()
    {
      IStoreServices service = ServiceLocator.Instance.GetService<IStoreServices>();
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
      return (string) null;
    }

    [KernelFunction(Name = "kernel.storesvcs_registerinitialsyncconfigcallback")]
    internal static void RegisterInitialSyncChangeCallback(LuaFunction callback)
    {
      IEnvironmentNotificationService service = ServiceLocator.Instance.GetService<IEnvironmentNotificationService>();
      if (service == null)
        return;
      service.RegisterConfigurationCallback("iniital-sync-config-callback", (ConfigurationCallback) ((store, action, path, key, newValue) =>
      {
        if (callback == null)
          return;
        IStoreServices storeServices = ServiceLocator.Instance.GetService<IStoreServices>();
        if (storeServices == null || !(store == "machine") || !(action == "set") || !(path == "Store"))
          return;
        string str = key;
        if (!(str == "RunInitialSync") && !(str == "InitialSyncType"))
          return;
        callback.Call((object) storeServices.ShouldRunInitialSync(), (object) storeServices.GetInitialSyncType());
      }));
    }

    [KernelFunction(Name = "kernel.storesvcs_clearinitialsyncconfigcallback")]
    internal static void ClearInitialSyncChangeCallback()
    {
      IEnvironmentNotificationService service = ServiceLocator.Instance.GetService<IEnvironmentNotificationService>();
      if (service == null)
        return;
      service.UnregisterConfigurationCallback("iniital-sync-config-callback");
    }

    [KernelFunction(Name = "kernel.storesvcs_issinglebilling")]
    internal static bool IsSingleBilling(byte? collectionMethod)
    {
      return ((CollectionMethod) collectionMethod.Value & CollectionMethod.AuthorizeOnly) != 0;
    }
  }
}
