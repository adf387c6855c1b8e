/*
 * Partial proxy that presents the update manager through IUpdateManagerService. It holds endpoint
 * and timeout defaults, a download-record type, and subscription publishing.
 * ForceSubscriptionPublish forwards to the shared static m_service and converts the errors it
 * returns with MakeLocalErrorList.
 */
using Brarito.KioskEngine.ComponentModel;
using Brarito.UpdateManager.Client;
using Brarito.UpdateServices.Proxy.ComponentModel;
using System;

namespace Brarito.UpdateServices.Proxy
{
  internal partial class UpdateManagerServiceProxy : IUpdateManagerService
  {
    internal const int DefaultUpdateServiceTimeout = 600000;
    internal const string DefaultUpdateServiceUrl = "rcp://localhost:7004";
    /// <summary>
    /// Shared by all callers; ForceSubscriptionPublish uses it without a null check, so it must be
    /// assigned before that call.
    /// </summary>
    private static UpdateManagerService m_service = null;
    internal class DownloadData : IDownloadData
    {
      public Guid Id { get; set; }
      public string Name { get; set; }
      public string Owner { get; set; }
      public string Status { get; set; }
      public string JobType { get; set; }
      public ulong TotalBytes { get; set; }
      public DateTime StartTime { get; set; }
      public DateTime? FinishTime { get; set; }
      public DateTime ModifiedTime { get; set; }
      public ulong TotalBytesTransferred { get; set; }
    }
    public ErrorList ForceSubscriptionPublish()
    {
      // The call on the service is named ForceDvdDataPublish; its Errors collection is translated
      // into the local ErrorList type.
      return MakeLocalErrorList(m_service.ForceDvdDataPublish().Errors);
    }
    private UpdateManagerServiceProxy()
    {
    }
  }
}
