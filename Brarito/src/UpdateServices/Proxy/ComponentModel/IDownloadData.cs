/*
 * Describes a download job record: its id, name, owner, status, job type, total and transferred
 * bytes, and its start, optional finish and last-change times.
 */
using System;

namespace Brarito.UpdateServices.Proxy.ComponentModel
{
  public interface IDownloadData
  {
    Guid Id { get; set; }
    string Name { get; set; }
    string Owner { get; set; }
    string Status { get; set; }
    string JobType { get; set; }
    ulong TotalBytes { get; set; }
    DateTime StartTime { get; set; }
    DateTime? FinishTime { get; set; }
    DateTime ModifiedTime { get; set; }
    ulong TotalBytesTransferred { get; set; }
  }
}
