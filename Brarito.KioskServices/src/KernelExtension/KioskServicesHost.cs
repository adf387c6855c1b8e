/*
 * Plugs the kiosk remote-service proxies into the host kernel's lifecycle. Load publishes eight
 * singleton proxies through the service locator, caches a ServiceProxy and adds preference pages.
 * Reset registers kernel functions and resets four of the proxies. Activate subscribes
 * OnProcessMessage to the queue service and starts the health ping timer, and Deactivate undoes
 * both and deactivates the inventory proxy. CanSwitch lets a bundle switch go ahead only when
 * every proxy it queries reports it can switch.
 */
using System;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.KernelExtension
{
  public class KioskServicesHost : IKernelExtensionHost
  {
    public void Dispose()
    {
    }

    /// <summary>
    /// Queries the proxies in a fixed order: inventory, merchant, store, promotion, health,
    /// authentication, digital. It stops at the first one that refuses, so the list holds at most
    /// one error and later proxies are not asked. For example, if inventory answers true and
    /// merchant answers false, the result is false with a single KSH667 error, and store is never
    /// queried. The method returns true only after all seven answer true.
    /// </summary>
    public bool CanSwitch(out ErrorList errors)
    {
      // The out list is created before any check, so callers always get a non-null list, and it is
      // empty on success.
      errors = new ErrorList();
      bool inventoryCanSwitch = InventoryServicesProxy.Instance.CanSwitch();
      LogHelper.Instance.Log("KioskService -> InventoryService CanSwitch: {0}", inventoryCanSwitch);
      if (!inventoryCanSwitch)
      {
        errors.Add(Error.NewError("KSH666", "Bundle Switch Error", "Can not switch while inventory service is performing work."));
        return false;
      }
      bool merchantCanSwitch = MerchantServicesProxy.Instance.CanSwitch();
      LogHelper.Instance.Log("KioskService -> MerchantService CanSwitch: {0}", merchantCanSwitch);
      if (!merchantCanSwitch)
      {
        errors.Add(Error.NewError("KSH667", "Bundle Switch Error", "Can not switch while merchant service is performing work."));
        return false;
      }
      bool storeCanSwitch = StoreServicesProxy.Instance.CanSwitch();
      LogHelper.Instance.Log("KioskService -> StoreService CanSwitch: {0}", storeCanSwitch);
      if (!storeCanSwitch)
      {
        errors.Add(Error.NewError("KSH666", "Bundle Switch Error", "Can not switch while store service is performing work."));
        return false;
      }
      bool promotionCanSwitch = PromotionServicesProxy.Instance.CanSwitch();
      LogHelper.Instance.Log("KioskService -> PromotionService CanSwitch: {0}", promotionCanSwitch);
      if (!promotionCanSwitch)
      {
        errors.Add(Error.NewError("KSH665", "Bundle Switch Error", "Can not switch while promotion service is performing work."));
        return false;
      }
      bool healthCanSwitch = HealthServicesProxy.Instance.CanSwitch();
      LogHelper.Instance.Log("KioskService -> HealthService CanSwitch: {0}", healthCanSwitch);
      if (!healthCanSwitch)
      {
        errors.Add(Error.NewError("KSH664", "Bundle Switch Error", "Can not switch while health service is performing work."));
        return false;
      }
      bool authenticationCanSwitch = AuthenticationServicesProxy.Instance.CanSwitch();
      LogHelper.Instance.Log("KioskService -> AuthenticationService CanSwitch: {0}", authenticationCanSwitch);
      if (!authenticationCanSwitch)
      {
        errors.Add(Error.NewError("KSH663", "Bundle Switch Error", "Can not switch while authentication service is performing work."));
        return false;
      }
      bool digitalCanSwitch = DigitalServicesProxy.Instance.CanSwitch();
      LogHelper.Instance.Log("KioskService -> DigitalService CanSwitch: {0}", digitalCanSwitch);
      if (!digitalCanSwitch)
      {
        errors.Add(Error.NewError("KSH662", "Bundle Switch Error", "Can not switch while digital service is performing work."));
        return false;
      }
      LogHelper.Instance.Log("KioskService CanSwitch: True");
      return true;
    }

    public ErrorList PreLoad()
    {
      return new ErrorList();
    }

    public ErrorList Load()
    {
      // No step below adds to this list, so Load reports success once it returns normally.
      ErrorList errorList = new ErrorList();
      LogHelper.Instance.Log("Kiosk Services Kernel Extension Load.");
      // If the object cache or preference service is missing, that step is skipped rather than
      // failing the load.
      IObjectCacheService objectCache = ServiceLocator.Instance.GetService<IObjectCacheService>();
      if (objectCache != null)
        objectCache.SetObject<ServiceProxy>("Kiosk Services Proxy", new ServiceProxy());
      // The interfaces resolve to the same singleton Instance objects that CanSwitch, Reset and
      // the message handler use directly, so state is shared across all of them.
      ServiceLocator.Instance.AddService(typeof (IStoreServices), StoreServicesProxy.Instance);
      ServiceLocator.Instance.AddService(typeof (IHealthServices), HealthServicesProxy.Instance);
      ServiceLocator.Instance.AddService(typeof (IMerchantServices), MerchantServicesProxy.Instance);
      ServiceLocator.Instance.AddService(typeof (IInventoryServices), InventoryServicesProxy.Instance);
      ServiceLocator.Instance.AddService(typeof (IPromotionServices), PromotionServicesProxy.Instance);
      ServiceLocator.Instance.AddService(typeof (IAuthenticationServices), AuthenticationServicesProxy.Instance);
      ServiceLocator.Instance.AddService(typeof (IDigitalServices), DigitalServicesProxy.Instance);
      ServiceLocator.Instance.AddService(typeof (IMarketingOptinServices), MarketingOptinServicesProxy.Instance);
      IPreferenceService preferenceService = ServiceLocator.Instance.GetService<IPreferenceService>();
      if (preferenceService != null)
      {
        // Each page is registered with a key, a category path, a display path, a target and a page
        // instance. Gift Card Auth is filed under the Merchant Services category but keeps its own
        // key and display path.
        preferenceService.AddPreferencePage("KioskServices_General", "Store", "Kiosk Services/General", PreferencePageTarget.Client, new GeneralPreferencePage());
        preferenceService.AddPreferencePage("KioskServices_AuthenticationServices", "Remote Services\\Authentication Services", "Kiosk Services/Authentication Services", PreferencePageTarget.Client, new AuthSvcsPreferencePage());
        preferenceService.AddPreferencePage("KioskServices_HealthServices", "Remote Services\\Health Services", "Kiosk Services/Health Services", PreferencePageTarget.Client, new HealthServicesPreferencePage());
        preferenceService.AddPreferencePage("KioskServices_InventoryServices", "Remote Services\\Inventory Services", "Kiosk Services/Inventory Services", PreferencePageTarget.Client, new InventoryServicesPreferencePage());
        preferenceService.AddPreferencePage("KioskServices_MerchantServices", "Remote Services\\Merchant Services", "Kiosk Services/Merchant Services", PreferencePageTarget.Client, new MerchantServicesPreferencePage());
        preferenceService.AddPreferencePage("KioskServices_PromotionServices", "Remote Services\\Promotion Services", "Kiosk Services/Promotion Services", PreferencePageTarget.Client, new PromotionServicesPreferencePage());
        preferenceService.AddPreferencePage("KoiskServices_DigitalServices", "Remote Services\\Digital Services", "Kiosk Services/Digital Services", PreferencePageTarget.Client, new DigitalServicesPreferencePage());
        preferenceService.AddPreferencePage("KoiskServices_MarketingOptinServices", "Remote Services\\Marketing Optin Services", "Kiosk Services/Marketing Optin Services", PreferencePageTarget.Client, new MarketingOptinPreferencesPage());
        preferenceService.AddPreferencePage("KoiskServices_ReservationAuthServices", "Remote Services\\Reservation Auth Services", "Kiosk Services/Reservation Auth Services", PreferencePageTarget.Client, new ReservationAuthPreferencePage());
        preferenceService.AddPreferencePage("KioskServices_GiftCardAuth", "Remote Services\\Merchant Services", "Kiosk Services/Gift Card Auth", PreferencePageTarget.Client, new GiftCardAuthPreferencePage());
      }
      return errorList;
    }

    public ErrorList Reset()
    {
      LogHelper.Instance.Log("Kiosk Services Kernel Extension Reset:");
      ErrorList errorList = new ErrorList();
      // Kernel functions are discovered from the whole assembly that contains
      // Kernel.IRemoteServiceResultExtensions and are grouped under the "Kiosk Services" name.
      // This step is skipped when the registry service is absent.
      IKernelFunctionRegistryService service = ServiceLocator.Instance.GetService<IKernelFunctionRegistryService>();
      if (service != null)
      {
        LogHelper.Instance.Log("...Register Kiosk Services kernel functions.");
        service.RegisterKernelFunctions(typeof (Kernel.IRemoteServiceResultExtensions).Assembly, "Kiosk Services");
      }
      LogHelper.Instance.Log("...Reset Kiosk Services Proxy.");
      // Only the authentication, promotion, digital and inventory proxies are reset here.
      AuthenticationServicesProxy.Instance.Reset();
      PromotionServicesProxy.Instance.Reset();
      DigitalServicesProxy.Instance.Reset();
      InventoryServicesProxy.Instance.Reset();
      return errorList;
    }

    public ErrorList Activate()
    {
      LogHelper.Instance.Log("Kiosk Services Kernel Extension Activate:");
      ErrorList errorList = new ErrorList();
      IQueueService service = ServiceLocator.Instance.GetService<IQueueService>();
      if (service != null)
      {
        // Removing the handler before adding it keeps a single subscription, even when Activate
        // runs again without a Deactivate in between. Removing a delegate that is not subscribed
        // has no effect.
        service.ProcessMessage -= new ProcessMessageDelegate(KioskServicesHost.OnProcessMessage);
        service.ProcessMessage += new ProcessMessageDelegate(KioskServicesHost.OnProcessMessage);
      }
      // Deactivate pairs with this by stopping the timer.
      HealthServicesProxy.Instance.StartPingTimer();
      return errorList;
    }

    public ErrorList Deactivate()
    {
      LogHelper.Instance.Log("Kiosk Services Kernel Extension Deactivate:");
      ErrorList errorList = new ErrorList();
      IQueueService service = ServiceLocator.Instance.GetService<IQueueService>();
      if (service != null)
        service.ProcessMessage -= new ProcessMessageDelegate(KioskServicesHost.OnProcessMessage);
      InventoryServicesProxy.Instance.Deactivate();
      HealthServicesProxy.Instance.StopPingTimer();
      return errorList;
    }

    public void HandleHostCrash(Exception e)
    {
      LogHelper.Instance.Log("Kiosk Services Kernel Extension Host Crash:", e);
      // The alert carries the store number from the store proxy, the fixed "ApplicationCrash"
      // type, the full exception text and the local time of the crash. The two remaining arguments
      // are null.
      HealthServicesProxy.Instance.SendAlert(StoreServicesProxy.Instance.StoreNumber, "ApplicationCrash", null, e.ToString(), DateTime.Now, null);
    }

    public IKernelExtension Extension { get; set; }

    /// <summary>
    /// Queue callback that forwards a message to the kiosk services proxy and returns whether it
    /// succeeded.
    /// </summary>
    private static bool OnProcessMessage(IMessage message)
    {
      // Nothing is sent while the health proxy reports the server offline or busy, or while the
      // store runs stand-alone. In each of these cases the method returns false without reading
      // the message.
      if (!HealthServicesProxy.Instance.IsOnline || HealthServicesProxy.Instance.IsServerBusy || StoreServicesProxy.Instance.IsStandAlone)
        return false;
      try
      {
        // The payload bytes are decoded as ASCII, so any byte above 127 becomes '?' before the
        // proxy sees the text.
        var dictionary = KioskServicesProxy.Instance.ExecuteMessage(System.Text.Encoding.ASCII.GetString(message.Data));
        // The result is true only when the returned dictionary has a "Success" entry holding true.
        // A missing key gives false, and a value that is not a bool throws in the cast, which the
        // catch below turns into false.
        return dictionary.ContainsKey("Success") ? (bool)dictionary["Success"] : false;
      }
      catch
      {
        // Every exception, including a failed execution or a null payload, is reported as false
        // rather than escaping into the queue service.
        return false;
      }
    }
  }
}
