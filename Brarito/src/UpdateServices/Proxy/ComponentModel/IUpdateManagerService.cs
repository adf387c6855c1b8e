/*
 * Declares one operation, forcing a subscription publish, which reports its problems as an
 * ErrorList.
 */
using Brarito.KioskEngine.ComponentModel;

namespace Brarito.UpdateServices.Proxy.ComponentModel
{
  public interface IUpdateManagerService
  {
    ErrorList ForceSubscriptionPublish();
  }
}
