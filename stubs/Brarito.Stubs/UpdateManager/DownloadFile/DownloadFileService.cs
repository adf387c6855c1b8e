// Stand-in for the update manager's download-file service: keeps the saved records, the statuses
// sent for them and the reboot-required mark.
using System;
using System.Collections.Generic;
using Brarito.Core;
using Brarito.UpdateManager.ComponentModel;

namespace Brarito.UpdateManager.DownloadFile
{
    public class DownloadFileService
    {
        private readonly Dictionary<Guid, IDownloadFileData> m_downloadFiles = new Dictionary<Guid, IDownloadFileData>();
        private readonly List<StatusMessage> m_statuses = new List<StatusMessage>();

        public static DownloadFileService Instance
        {
            get { return Singleton<DownloadFileService>.Instance; }
        }

        public bool IsRebootRequired { get; set; }

        public ErrorList SaveDownloadFile(IDownloadFileData data)
        {
            lock (m_downloadFiles)
                m_downloadFiles[data.Id] = data;
            LogHelper.Instance.Log("DownloadFileService saved {0} state: {1} message: {2}", data.Name, data.DownloadFileDataState, data.Message);
            return new ErrorList();
        }

        public ErrorList DeleteDownloadFile(IDownloadFileData data)
        {
            var errorList = new ErrorList();
            lock (m_downloadFiles)
                if (!m_downloadFiles.Remove(data.Id))
                    errorList.Add(Error.NewError("DFS001", "Download file is not saved", data.Name));
            LogHelper.Instance.Log("DownloadFileService deleted {0}", data.Name);
            return errorList;
        }

        public bool Contains(Guid id)
        {
            lock (m_downloadFiles)
                return m_downloadFiles.ContainsKey(id);
        }

        public ErrorList SendStatus(StatusMessage status)
        {
            lock (m_statuses)
                m_statuses.Add(status);
            LogHelper.Instance.Log("DownloadFileService status {0} {1}: {2} {3}", status.Type, status.Name, status.Message, status.Details);
            return new ErrorList();
        }

        public List<StatusMessage> GetStatuses()
        {
            lock (m_statuses)
                return new List<StatusMessage>(m_statuses);
        }

        public void MarkRebootRequired()
        {
            IsRebootRequired = true;
            LogHelper.Instance.Log("DownloadFileService: reboot required");
        }
    }
}
