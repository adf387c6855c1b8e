/*
 * Plain data holder for one opt-in entry with get/set properties only.
 * PromotionServicesProxy.NewOptInItem returns one for callers to fill in. KioskOptIn then sends
 * the list of items unchanged as the Items field of its queued message.
 */
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.Proxy
{
    internal class OptInItem : IOptInItem
    {
        public long ItemId
        {
            get;
            set;
        }

        public Brarito.KioskServices.Proxy.ComponentModel.Item_Type Item_Type
        {
            get;
            set;
        }

        public Brarito.KioskServices.Proxy.ComponentModel.OptInMethodType OptInMethodType
        {
            get;
            set;
        }

        public string OptInMethodData
        {
            get;
            set;
        }

        public string TemplateName
        {
            get;
            set;
        }

        public string CampaignName
        {
            get;
            set;
        }
    }
}
