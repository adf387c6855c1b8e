/*
 * Gives one shared proxy instance, obtained through Singleton, over an UpdateManagerService client
 * that the static constructor builds once with the default URL and timeout, and converts that
 * client's error lists into the kiosk engine's ErrorList.
 */
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.UpdateManager.Client;

namespace Brarito.UpdateServices.Proxy
{
  internal partial class UpdateManagerServiceProxy
  {
    static UpdateManagerServiceProxy()
    {
      m_service = new UpdateManagerService(DefaultUpdateServiceUrl, DefaultUpdateServiceTimeout);
    }
    internal static UpdateManagerServiceProxy Instance
    {
      get { return Singleton<UpdateManagerServiceProxy>.Instance; }
    }
    private static ErrorList MakeLocalErrorList(Brarito.UpdateManager.ComponentModel.ErrorList errors)
    {
      var l_list = new ErrorList();
      foreach (var error in errors)
      {
        // Each item keeps its code, description and details, in the same order, and its IsWarning
        // flag chooses between a warning and an error.
        l_list.Add(error.IsWarning ? Error.NewWarning(error.Code, error.Description, error.Details) : Error.NewError(error.Code, error.Description, error.Details));
      }
      return l_list;
    }
  }
}
