/*
 * Converts a line-item status into a vend status string through the ToVendStatus extension method.
 */
using Brarito.KioskEngine.ComponentModel;

namespace Brarito.KioskServices.Proxy
{
    internal static class LineItemStatusExtensions
    {
        public static string ToVendStatus(this LineItemStatus status)
        {
            // Default for any status that has no case below, so a newly added LineItemStatus value
            // maps to NotVended until it gets its own case.
            var returnStatus = "NotVended";
            switch (status)
            {
                case LineItemStatus.Unavailable:
                case LineItemStatus.FlushedDown:
                    returnStatus = "EmptyOrStuck";
                    break;

                case LineItemStatus.Disabled:
                    returnStatus = "CustomerDisabled";
                    break;

                case LineItemStatus.NotTaken:
                    returnStatus = "DiskNotTaken";
                    break;

                case LineItemStatus.Error:
                    returnStatus = "HardwareError";
                    break;

                case LineItemStatus.NotVend:
                    returnStatus = "KioskFull";
                    break;

                case LineItemStatus.Vended:
                    returnStatus = "Vended";
                    break;

                // Listed explicitly even though they give the same result as the default.
                case LineItemStatus.NotPulled:
                case LineItemStatus.NotRegistered:
                    returnStatus = "NotVended";
                    break;
            }

            return returnStatus;
        }
    }
}
