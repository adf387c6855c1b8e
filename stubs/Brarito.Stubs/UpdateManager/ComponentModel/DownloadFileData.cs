// Stand-in for the update manager's download-file record contract, its states and the status messages it sends.
using System;

namespace Brarito.UpdateManager.ComponentModel
{
    public enum DownloadFileDataState
    {
        None,
        PendingDownload,
        Downloading,
        PostDownload,
        PendingInstall,
        Installing,
        PostInstall,
        Complete,
        Error
    }

    public interface IDownloadFileData
    {
        Guid Id { get; }
        string Name { get; }
        string FileKey { get; }
        DateTime? StartTime { get; }
        DateTime? EndTime { get; }
        string ActivateScript { get; }
        DownloadFileDataState DownloadFileDataState { get; set; }
        string Message { get; set; }
    }

    public class StatusMessage
    {
        public enum StatusMessageType
        {
            Info,
            Warning,
            Error
        }

        public Guid DownloadFileId { get; set; }
        public string Name { get; set; }
        public StatusMessageType Type { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
        public DateTime Time { get; set; }
    }
}
