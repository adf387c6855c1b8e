/*
 * Exposes promotion-code validation and kiosk marketing opt-in to Lua scripts as kernel functions.
 * Each function resolves IPromotionServices and ICallbackService, returns silently if either is
 * missing, and routes the remote result back as a Lua table through a queued ResultCallbackEntry.
 * Both opt-in entry points funnel into InnerKioskOptIn, which builds IOptInItem objects from the
 * Lua sub-tables before calling the service.
 */
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;

namespace Brarito.KioskServices.Kernel
{
    internal static class PromotionServicesFunctions
    {
        [KernelFunction(Name = "kernel.promosvcs_validatecode")]
        internal static void ValidatePromotionCode(string storeNumber, string promotionCode, LuaFunction validationCallback)
        {
            IPromotionServices instance = ServiceLocator.Instance.GetService<IPromotionServices>();
            if (instance == null)
                return;
            ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
            if (callbackService == null)
                return;
            // The wrapper is created even if validationCallback is nil.
            RemoteServiceCallback serviceCallback = r => callbackService.EnqueueCallback(new ResultCallbackEntry()
            {
                Function = validationCallback,
                Parameters = new LuaTable[1]
                {
          r.AsTable()
                }
            });
            instance.ValidatePromotionCode(storeNumber, promotionCode, serviceCallback);
        }

        [KernelFunction(Name = "kernel.promosvcs_kioskoptin")]
        internal static void KioskOptIn(string storeNumber, LuaTable optInItems, LuaFunction callback)
        {
            // The original kernel name keeps its three-argument form by fixing sendCardHash to
            // false; kioskoptin2 lets Lua choose it.
            PromotionServicesFunctions.InnerKioskOptIn(storeNumber, optInItems, false, callback);
        }

        [KernelFunction(Name = "kernel.promosvcs_kioskoptin2")]
        internal static void KioskOptIn(string storeNumber, LuaTable optInItems, bool sendCardHash, LuaFunction callback)
        {
            PromotionServicesFunctions.InnerKioskOptIn(storeNumber, optInItems, sendCardHash, callback);
        }

        private static void InnerKioskOptIn(string storeNumber, LuaTable optInItems, bool sendCardHash, LuaFunction callback)
        {
            IPromotionServices instance = ServiceLocator.Instance.GetService<IPromotionServices>();
            if (instance == null)
                return;
            var list = new System.Collections.Generic.List<IOptInItem>();
            // Iterating Keys accepts both array-style and keyed tables. Entries that read back as
            // null are skipped, but a value that is not a LuaTable fails the cast and throws.
            foreach (object key in optInItems.Keys)
            {
                LuaTable optInItem = (LuaTable)optInItems[key];
                if (optInItem != null)
                {
                    IOptInItem newOptInItem = instance.NewOptInItem();
                    // Every field is read as a string, so item_id must be numeric text, for
                    // example "1001" becomes 1001. A missing item_id yields null, which makes
                    // long.Parse throw.
                    newOptInItem.ItemId = long.Parse((string)optInItem["item_id"]);
                    newOptInItem.Item_Type = Enum<Item_Type>.Parse((string)optInItem["item_type"]);
                    newOptInItem.OptInMethodType = Enum<OptInMethodType>.Parse((string)optInItem["optin_method_type"]);
                    newOptInItem.OptInMethodData = (string)optInItem["optin_method_data"];
                    newOptInItem.TemplateName = (string)optInItem["template_name"];
                    newOptInItem.CampaignName = (string)optInItem["campaign_name"];
                    list.Add(newOptInItem);
                }
            }
            // The callback service is checked only after all items are built. If it is missing,
            // the list is discarded and optInItems is not disposed.
            ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
            if (callbackService == null)
                return;
            RemoteServiceCallback remoteServiceCallback = null;
            if (callback != null)
                remoteServiceCallback = r => callbackService.EnqueueCallback(new ResultCallbackEntry()
                {
                    Function = callback,
                    Parameters = new LuaTable[1]
                    {
            r.AsTable()
                    }
                });
            instance.KioskOptIn(storeNumber, list, sendCardHash, remoteServiceCallback);
            // The Lua table is disposed only after KioskOptIn has been handed the converted list.
            // Any earlier return or exception skips this disposal.
            optInItems.Dispose();
        }
    }
}
