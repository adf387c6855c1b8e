// Stand-in for the update manager's download-file handler base: record saving, status sending,
// the time window check and running the activate script.
using System;
using System.Diagnostics;
using Brarito.UpdateManager.ComponentModel;

namespace Brarito.UpdateManager.DownloadFile
{
    public abstract class DownloadFileBase
    {
        protected DownloadFileBase(IDownloadFileData downloadFileData)
        {
            this.DownloadFileData = downloadFileData;
        }

        public IDownloadFileData DownloadFileData { get; private set; }

        public abstract ErrorList ProcessDownloadFile();

        protected ErrorList SaveDownloadFile()
        {
            return DownloadFileService.Instance.SaveDownloadFile(this.DownloadFileData);
        }

        protected ErrorList DeleteDownloadFile()
        {
            return DownloadFileService.Instance.DeleteDownloadFile(this.DownloadFileData);
        }

        protected ErrorList SendDownloadFileStatus(StatusMessage.StatusMessageType type, string message, string details)
        {
            return DownloadFileService.Instance.SendStatus(new StatusMessage
            {
                DownloadFileId = this.DownloadFileData.Id,
                Name = this.DownloadFileData.Name,
                Type = type,
                Message = message,
                Details = details,
                Time = DateTime.Now
            });
        }

        /// <summary>Inside the record's window; an unset bound is open.</summary>
        protected bool IsValidTime()
        {
            var now = DateTime.Now;
            return (this.DownloadFileData.StartTime == null || now >= this.DownloadFileData.StartTime)
                && (this.DownloadFileData.EndTime == null || now <= this.DownloadFileData.EndTime);
        }

        /// <summary>
        /// Runs ActivateScript through the shell and waits for it. rerun is true once the script has
        /// run through (exit code 0); a script that cannot start or exits non-zero is an error.
        /// </summary>
        protected ErrorList RunScript(out bool rerun)
        {
            var errorList = new ErrorList();
            rerun = false;
            try
            {
                var unix = Environment.OSVersion.Platform == PlatformID.Unix;
                var info = new ProcessStartInfo(unix ? "/bin/sh" : "cmd.exe", (unix ? "-c \"" : "/c \"") + this.DownloadFileData.ActivateScript.Replace("\"", "\\\"") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(info))
                {
                    var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        errorList.Add(Error.NewError("DFB002", String.Format("Activate script exited with code {0}", process.ExitCode), output));
                    else
                        rerun = true;
                }
            }
            catch (Exception ex)
            {
                errorList.Add(Error.NewError("DFB001", "Activate script could not be run", ex));
            }
            return errorList;
        }
    }
}
