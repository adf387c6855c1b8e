// Stand-in for the update service's model: the download-file record the update manager stores and
// the update service contract it registers.
using System;
using Brarito.UpdateManager.ComponentModel;

namespace Brarito.UpdateService.Model
{
    public interface IUpdateService
    {
    }

    public class DownloadFileData : IDownloadFileData
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string FileKey { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string ActivateScript { get; set; }
        public DownloadFileDataState DownloadFileDataState { get; set; }
        public string Message { get; set; }
    }
}
