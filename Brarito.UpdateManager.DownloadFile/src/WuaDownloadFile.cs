/*
 * Drives one Windows Update Agent update, identified by the Guid in DownloadFileData.FileKey,
 * through a saved state machine. The normal path is None, PendingDownload, Downloading,
 * PostDownload, PendingInstall, Installing, PostInstall and Complete, with Error reachable from
 * most steps. ProcessDownloadFile first stops if a reboot is pending, then folds in errors the
 * agent has recorded for this update, then tests the state once per handler in a fixed order; a
 * handler that advances the state lets the next handler run in the same call. Handlers query and
 * enqueue work on the shared Manager singleton, then persist each change through SaveDownloadFile
 * and report it through SendDownloadFileStatus. The static StartDownloads and StartInstalls start
 * the agent's whole queues, and both Complete and Error end by deleting the record.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Brarito.Core;
using Brarito.UpdateManager.ComponentModel;
using Brarito.UpdateService.Model;
using Brarito.WUA;
using Error = Brarito.UpdateManager.ComponentModel.Error;
using ErrorList = Brarito.UpdateManager.ComponentModel.ErrorList;

#endregion

namespace Brarito.UpdateManager.DownloadFile
{
    /// <summary>
    /// Every lookup and enqueue in this class converts FileKey with new Guid, so the key must be in
    /// Guid string form; a malformed key throws FormatException, and a null key throws
    /// ArgumentNullException.
    /// </summary>
    internal class WuaDownloadFile : DownloadFileBase
    {
        /// <summary>
        /// Prefix for this class's "checking state" log lines.
        /// </summary>
        private const string DownloadFileTypeName = "WUA download";
        /// <summary>
        /// Refilled from scratch by each GetAvailableList call; its contents are returned from that
        /// call, and the field itself is not read elsewhere here.
        /// </summary>
        private List<Update> _availableList;

        /// <summary>
        /// Holds no state of its own; all persisted state lives in the IDownloadFileData passed to
        /// the base class.
        /// </summary>
        public WuaDownloadFile(IDownloadFileData downloadFileData) : base(downloadFileData)
        {

        }

        /// <summary>
        /// Each call moves the record forward by zero or more steps. A later handler sees any state
        /// an earlier one wrote, because every if re-reads DownloadFileDataState instead of using a
        /// switch.
        /// </summary>
        public override ErrorList ProcessDownloadFile()
        {
            // Collects errors from every handler that runs; an empty list means nothing failed in
            // this pass, not that the state changed.
            ErrorList errorList = new ErrorList();

            // no need to look at update state, it just kicks off/check the windows update service downloads/installs 
            if(this.RebootRequired())
                return errorList;

            // Runs before the state dispatch, so an agent-reported failure sets Error, and
            // CheckError at the end reports it and deletes the record in this same call.
            errorList.AddRange(this.CheckUpdateErrors());

            // Example: in None with an update that is available but not downloaded, CheckNone
            // enqueues it and sets PendingDownload. The test below is then true, so
            // CheckPendingDownload runs at once.
            if (this.DownloadFileData.DownloadFileDataState == DownloadFileDataState.None)
            {
                errorList.AddRange(this.CheckNone());
            }

            if(this.DownloadFileData.DownloadFileDataState == DownloadFileDataState.PendingDownload)
            {
                errorList.AddRange(this.CheckPendingDownload());
            }

            if (this.DownloadFileData.DownloadFileDataState == DownloadFileDataState.Downloading)
            {
                errorList.AddRange(this.CheckDownloading());
            }

            // Both CheckNone and CheckDownloading can set PostDownload, so the install is queued
            // in the same pass in which the download is found finished.
            if (this.DownloadFileData.DownloadFileDataState == DownloadFileDataState.PostDownload)
            {
                errorList.AddRange(this.CheckPostDownload());
            }
            
            if (this.DownloadFileData.DownloadFileDataState == DownloadFileDataState.PendingInstall)
            {
                errorList.AddRange(this.CheckPendingInstall());
            }

            if (this.DownloadFileData.DownloadFileDataState == DownloadFileDataState.Installing)
            {
                errorList.AddRange(this.CheckInstalling());
            }

            if (this.DownloadFileData.DownloadFileDataState == DownloadFileDataState.PostInstall)
            {
                errorList.AddRange(this.CheckPostInstall());
            }

            // CheckPostInstall can set Complete just above, so a finished install is reported and
            // its record deleted in one pass.
            if (this.DownloadFileData.DownloadFileDataState == DownloadFileDataState.Complete)
            {
                errorList.AddRange(this.CheckComplete());
            }

            // Placed last so that a handler above that falls into Error, or CheckUpdateErrors, has
            // its error sent and its record deleted before this method returns.
            if (this.DownloadFileData.DownloadFileDataState == DownloadFileDataState.Error)
            {
                errorList.AddRange(this.CheckError());
            }

            return errorList;
        }

        /// <summary>
        /// Sets update to the first available update whose Id equals the FileKey Guid, or to null
        /// if none matches or an exception occurs. Callers must check the returned errors before
        /// treating a null update as "not available".
        /// </summary>
        private ErrorList GetAvailable(out Update update)
        {
            ErrorList errorList = new ErrorList();
            update = null;

            try
            {
                var currentList = GetAvailableList(errorList);

                // Parsing sits inside the try, so a bad FileKey becomes a WDF001 error here
                // instead of an exception.
                var guid = new Guid(this.DownloadFileData.FileKey);
                update = currentList.Where(u => u.Id == guid).FirstOrDefault();
            }
            catch (Exception ex)
            {
                errorList.Add(Error.NewError("WDF001", "An unhandled exception occurred in WuaDownloadFile.CheckAvailable", ex));
            }

            return errorList;
        }

        /// <summary>
        /// Errors from ListAvailable are logged and added to errors, so a failed listing leads
        /// callers to Error, not to "not available". This also replaces _availableList on every
        /// call.
        /// </summary>
        private List<Update> GetAvailableList(ErrorList errors)
        {
            // The list is replaced rather than cleared, so a list returned by an earlier call
            // keeps its old contents.
            _availableList = new List<Update>();
            List<Update> updates;

            // The agent's result comes back as its own error type plus an out list that may be
            // null on failure.
            var errorList = Manager.Instance.ListAvailable(out updates);

            // Logged before conversion so that agent errors appear in the log even when the caller
            // later handles them only as Error state.
            errorList.ToLogHelper();
            errors.AddRange(errorList.ToErrors());

            // A null list leaves the result empty, so GetAvailable then reports no update; the
            // errors added above are what separate this from a true "not available".
            if (updates != null)
            {
                updates.ForEach(u => _availableList.Add(u));
            }

            return _availableList;
        }

        /// <summary>
        /// Decision order: busy, listing failed, not listed, installed, downloaded, then enqueue.
        /// The first match decides the new state.
        /// </summary>
        private ErrorList CheckNone()
        {
            ErrorList errorList = new ErrorList();

            // Repeats the caller's state check so the method makes no changes if it is called in
            // any other state.
            if (this.DownloadFileData.DownloadFileDataState != DownloadFileDataState.None)
                return errorList;

            LogHelper.Instance.Log(String.Format("{0} checking state: {1} for {2}", DownloadFileTypeName, this.DownloadFileData.DownloadFileDataState.ToString(), this.DownloadFileData.Name));

            try
            {
                // Returning while busy leaves the state at None, so the next ProcessDownloadFile
                // call retries.
                if (Manager.Instance.IsBusy)
                {
                    LogHelper.Instance.Log("WUA is busy");
                    return errorList;
                }

                Update update;
                errorList.AddRange(this.GetAvailable(out update));

                // Any listing error moves to Error and uses only the first error's Description as
                // the saved message.
                if (errorList.ContainsError())
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = errorList[0].Description;
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                // An update the agent does not list is treated as finished (Complete), not as a
                // failure.
                if (update == null)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Complete;
                    this.DownloadFileData.Message = "Update is not available";
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                if (update.IsInstalled)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Complete;
                    this.DownloadFileData.Message = "Update is already installed";
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                // Skips queuing when the files are already present; the status is sent before
                // saving here, the reverse of the order used at the end of this method.
                if (update.IsDownloaded)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.PostDownload;
                    errorList.AddRange(this.SendDownloadFileStatus(StatusMessage.StatusMessageType.Info, "Update is downloaded, post download", null));
                    errorList.AddRange(this.SaveDownloadFile());
                    return errorList;
                }

                // Only adds the update to the agent's download queue; the download itself starts
                // when StartDownloads calls BeginDownload.
                var queueErrorList = Manager.Instance.EnqueueDownload(new Guid(this.DownloadFileData.FileKey));
                errorList.AddRange(queueErrorList.ToErrors());

                // The list held no errors before the enqueue, because the earlier error check
                // returned, so any error found here comes from EnqueueDownload.
                if (errorList.ContainsError())
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = errorList[0].Description;
                    errorList.AddRange(this.SaveDownloadFile());
                    return errorList;
                }

                // Saved before the status is sent, so the new state is stored even if sending the
                // status fails.
                this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.PendingDownload;
                errorList.AddRange(SaveDownloadFile());
                errorList.AddRange(this.SendDownloadFileStatus(StatusMessage.StatusMessageType.Info, "Update is available, pending download", null));
            }
            catch (Exception ex)
            {
                errorList.Add(Error.NewError("WDF001", "An unhandled exception occurred in WuaDownloadFile.CheckNone", ex));
            }

            return errorList;
        }

        /// <summary>
        /// Has no busy check and no try block, so exceptions from the agent calls or from Guid
        /// parsing pass to the caller. The state stays PendingDownload only while the update is
        /// still queued and not yet downloading.
        /// </summary>
        private ErrorList CheckPendingDownload()
        {
            ErrorList errorList = new ErrorList();

            if (this.DownloadFileData.DownloadFileDataState != DownloadFileDataState.PendingDownload)
                return errorList;

            LogHelper.Instance.Log(String.Format("{0} checking state: {1} for {2}", DownloadFileTypeName, this.DownloadFileData.DownloadFileDataState.ToString(), this.DownloadFileData.Name));

            var currentlyDownloading = Manager.Instance.CurrentlyDownloading();
            // The Guid is parsed again for each element compared.
            var update = currentlyDownloading.Where(u => u.Id == new Guid(this.DownloadFileData.FileKey)).FirstOrDefault();

            // Moves the state to Downloading once the agent has taken the update off the queue and
            // is downloading it.
            if (update != null)
            {
                this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Downloading;
                this.DownloadFileData.Message = "Update is downloading";
                errorList.AddRange(SaveDownloadFile());
            }

            // Checked separately from the branch above, not as an else, so both can fire and save
            // twice in one call.
            var list = Manager.Instance.ListDownloadQueue();
            update = list.Where(u => u.Id == new Guid(this.DownloadFileData.FileKey)).FirstOrDefault();

            // Leaving the queue for any reason counts as Downloading; CheckDownloading then works
            // out whether the update finished, disappeared or must be queued again.
            if (update == null)
            {
                this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Downloading;
                this.DownloadFileData.Message = "Update is downloading";
                errorList.AddRange(SaveDownloadFile());
            }

            return errorList;
        }

        /// <summary>
        /// While the agent is still downloading this update, the method returns without changing
        /// anything. Once the download has stopped, the update is looked up again. If it is
        /// available but neither installed nor downloaded, it is queued for download again and the
        /// state stays Downloading.
        /// </summary>
        private ErrorList CheckDownloading()
        {
            ErrorList errorList = new ErrorList();

            if (this.DownloadFileData.DownloadFileDataState != DownloadFileDataState.Downloading)
                return errorList;

            LogHelper.Instance.Log(String.Format("{0} checking state: {1} for {2}", DownloadFileTypeName, this.DownloadFileData.DownloadFileDataState.ToString(), this.DownloadFileData.Name));

            // This busy check comes before the try, so unlike CheckNone a busy agent is detected
            // without any exception handling around it.
            if (Manager.Instance.IsBusy)
            {
                LogHelper.Instance.Log("WUA is busy");
                return errorList;
            }

            try
            {
                List<Update> currentlyDownloading = Manager.Instance.CurrentlyDownloading();
                var update = currentlyDownloading.Where(u => u.Id == new Guid(this.DownloadFileData.FileKey)).FirstOrDefault();
                
                // Still in the agent's active download set, so nothing is decided yet.
                if (update != null)
                {
                    return errorList;
                }

                errorList.AddRange(this.GetAvailable(out update));

                if(errorList.ContainsError())
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = errorList[0].Description;
                    errorList.AddRange(this.SaveDownloadFile());
                    return errorList;
                }

                // Same outcomes as CheckNone: missing means Complete, installed means Complete,
                // and downloaded means PostDownload.
                if (update == null)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Complete;
                    this.DownloadFileData.Message = "Update is not available";
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                if (update.IsInstalled)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Complete;
                    this.DownloadFileData.Message = "Update is already installed";
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                if (update.IsDownloaded)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.PostDownload;
                    errorList.AddRange(this.SendDownloadFileStatus(StatusMessage.StatusMessageType.Info, "Update is downloaded", null));
                    errorList.AddRange(this.SaveDownloadFile());
                    return errorList;
                }

                //if we are in here, the downloadfile may have drop the file download queue, re-add it
                LogHelper.Instance.Log(String.Format("{0} download for {1} added back into queue guid: {2} ", DownloadFileTypeName, this.DownloadFileData.Name, this.DownloadFileData.FileKey));

                // Reaching this point means the update is listed, not installed, not downloaded
                // and not downloading; it is queued again and the state stays Downloading.
                var queueErrorList = Manager.Instance.EnqueueDownload(new Guid(this.DownloadFileData.FileKey));
                errorList.AddRange(queueErrorList.ToErrors());

                // On success the state is not saved, because it is unchanged.
                if (errorList.ContainsError())
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = errorList[0].Description;
                    errorList.AddRange(this.SaveDownloadFile());
                }
            }
            catch (Exception ex)
            {
                errorList.Add(Error.NewError("WDF001", "An unhandled exception occurred in WuaDownloadFile.CheckDownloading.", ex));
            }

            return errorList;
        }

        /// <summary>
        /// Waits for the agent to be idle and for the record's time window to be valid, then
        /// confirms the update is downloaded and queues its install.
        /// </summary>
        private ErrorList CheckPostDownload()
        {
            ErrorList errorList = new ErrorList();
            
            if (this.DownloadFileData.DownloadFileDataState != DownloadFileDataState.PostDownload)
                return errorList;

            LogHelper.Instance.Log(String.Format("{0} checking state: {1} for {2}", DownloadFileTypeName, this.DownloadFileData.DownloadFileDataState.ToString(), this.DownloadFileData.Name));

            try
            {
                if (Manager.Instance.IsBusy)
                {
                    LogHelper.Instance.Log("WUA is busy");
                    return errorList;
                }

                // While IsValidTime returns false, the state stays PostDownload and is checked
                // again on later calls; nothing is saved.
                if (!this.IsValidTime())
                {
                    LogHelper.Instance.Log("WuaDownloadFile: CheckPostDownload is skipping download file {0} until start: {1} and end time: {2} are valid.", this.DownloadFileData.Name, this.DownloadFileData.StartTime, this.DownloadFileData.EndTime);
                    return errorList;
                }

                var updateService = ServiceLocator.Instance.GetService<IUpdateService>();

                Update update;
                errorList.AddRange(this.GetAvailable(out update));

                if (errorList.ContainsError())
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = errorList[0].Description;
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                if (update == null)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Complete;
                    this.DownloadFileData.Message = "Update is not available";
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                if (update.IsInstalled)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Complete;
                    this.DownloadFileData.Message = "Update is already installed";
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                // Unlike CheckDownloading, which would queue the download again, a missing
                // download at this stage is treated as an Error.
                if (!update.IsDownloaded)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = "Update is not downloaded but is in a state is should be";
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                // Only queues the install; the install itself starts when StartInstalls calls
                // BeginInstall.
                var queueErrorList = Manager.Instance.EnqueueInstall(new Guid(this.DownloadFileData.FileKey));
                errorList.AddRange(queueErrorList.ToErrors());

                if(errorList.ContainsError())
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = errorList[0].Description;
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                // The status is sent after saving, matching the order used in CheckNone.
                this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.PendingInstall;

                errorList.AddRange(this.SaveDownloadFile());
                errorList.AddRange(this.SendDownloadFileStatus(StatusMessage.StatusMessageType.Info, "Update is downloaded, pending install", null));
            }
            catch (Exception ex)
            {
                errorList.Add(Error.NewError("WDF999", "An unhandled exception occurred in WuaDownloadFile.CheckPendingInstall.", ex));
            }

            return errorList;
        }
       
        /// <summary>
        /// Mirrors CheckPendingDownload for installs: it has no busy check and no try block, and
        /// both branches can set Installing in one call.
        /// </summary>
        private ErrorList CheckPendingInstall()
        {
            ErrorList errorList = new ErrorList();
            
            if (this.DownloadFileData.DownloadFileDataState != DownloadFileDataState.PendingInstall)
                return errorList;

            LogHelper.Instance.Log(String.Format("{0} checking state: {1} for {2}", DownloadFileTypeName, this.DownloadFileData.DownloadFileDataState.ToString(), this.DownloadFileData.Name));

            var currentlyInstalling = Manager.Instance.CurrentlyInstalling();
            var update = currentlyInstalling.Where(u => u.Id == new Guid(this.DownloadFileData.FileKey)).FirstOrDefault();

            // The agent is already installing this update.
            if (update != null)
            {
                this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Installing;
                this.DownloadFileData.Message = "Update is installing";
                errorList.AddRange(SaveDownloadFile());
            }

            var list = Manager.Instance.ListInstallQueue();
            update = list.Where(u => u.Id == new Guid(this.DownloadFileData.FileKey)).FirstOrDefault();

            // Not in the install queue counts as Installing; CheckInstalling then decides between
            // PostInstall, Complete or queuing the install again.
            if (update == null)
            {
                this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Installing;
                this.DownloadFileData.Message = "Update is installing";
                errorList.AddRange(SaveDownloadFile());
            }

            return errorList;
        }

        /// <summary>
        /// Returns with no change while the update is still installing. After that it looks the
        /// update up again: installed gives PostInstall, missing gives Complete, and otherwise the
        /// install is queued again and the state stays Installing.
        /// </summary>
        private ErrorList CheckInstalling()
        {
            ErrorList errorList = new ErrorList();

            if (this.DownloadFileData.DownloadFileDataState != DownloadFileDataState.Installing)
                return errorList;

            LogHelper.Instance.Log(String.Format("{0} checking state: {1} for {2}", DownloadFileTypeName, this.DownloadFileData.DownloadFileDataState.ToString(), this.DownloadFileData.Name));

            if (Manager.Instance.IsBusy)
            {
                LogHelper.Instance.Log("WUA is busy");
                return errorList;
            }

            try
            {
                List<Update> currentlyInstalling = Manager.Instance.CurrentlyInstalling();
                var update = currentlyInstalling.Where(u => u.Id == new Guid(this.DownloadFileData.FileKey)).FirstOrDefault();

                if (update != null)
                {
                    return errorList;
                }

                errorList.AddRange(this.GetAvailable(out update));

                if (errorList.ContainsError())
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = errorList[0].Description;
                    errorList.AddRange(this.SaveDownloadFile());
                    return errorList;
                }

                // An update the agent no longer lists is treated as finished here as well.
                if (update == null)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Complete;
                    this.DownloadFileData.Message = "Update is not available";
                    errorList.AddRange(SaveDownloadFile());
                    return errorList;
                }

                // PostInstall runs in this same pass, because its test in ProcessDownloadFile
                // comes after this one.
                if (update.IsInstalled)
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.PostInstall;
                    errorList.AddRange(this.SendDownloadFileStatus(StatusMessage.StatusMessageType.Info, "Update is installed", null));
                    errorList.AddRange(this.SaveDownloadFile());
                    return errorList;
                }
                
                //if we are in here, the downloadfile may have drop the file install queue, re-add it
                LogHelper.Instance.Log(String.Format("{0} download for {1} added back into queue guid: {2} ", DownloadFileTypeName, this.DownloadFileData.Name, this.DownloadFileData.FileKey ));

                // No downloaded check is made before queuing the install again.
                var queueErrorList = Manager.Instance.EnqueueInstall(new Guid(this.DownloadFileData.FileKey));
                errorList.AddRange(queueErrorList.ToErrors());

                if (errorList.ContainsError())
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = errorList[0].Description;
                    errorList.AddRange(this.SaveDownloadFile());
                    return errorList;
                }
            }
            catch (Exception ex)
            {
                errorList.Add(Error.NewError("WDF001", "An unhandled exception occurred in WuaDownloadFile.CheckDownloading.", ex));
            }

            return errorList;
        }

        /// <summary>
        /// An empty ActivateScript goes straight to Complete. Otherwise RunScript runs, and an
        /// error from it leads to Error.
        /// </summary>
        private ErrorList CheckPostInstall()
        {
            ErrorList errorList = new ErrorList();
            
            if (this.DownloadFileData.DownloadFileDataState != DownloadFileDataState.PostInstall)
                return errorList;

            LogHelper.Instance.Log(String.Format("{0} checking state: {1} for {2}", DownloadFileTypeName, this.DownloadFileData.DownloadFileDataState.ToString(), this.DownloadFileData.Name));

            if (!String.IsNullOrEmpty(this.DownloadFileData.ActivateScript))
            {
                bool rerun;

                errorList.AddRange(RunScript(out rerun));

                if (errorList.ContainsError())
                {
                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                    this.DownloadFileData.Message = errorList[0].Description;
                    errorList.AddRange(this.SaveDownloadFile());
                    return errorList;
                }

                // When RunScript sets rerun to false, the state stays PostInstall and is not
                // saved, so the next call runs the script again; only true goes on to Complete.
                if (!rerun)
                {
                    return errorList;
                }
            }

            // No Message is set on the path to Complete, so any earlier message stays in the
            // record.
            this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Complete;
            errorList.AddRange(this.SaveDownloadFile());

            return errorList;

        }

        /// <summary>
        /// Terminal step: it sends a success status and deletes the record, so later passes no
        /// longer process this update.
        /// </summary>
        private ErrorList CheckComplete()
        {
            ErrorList errorList = new ErrorList();
            
            if (this.DownloadFileData.DownloadFileDataState != DownloadFileDataState.Complete)
                return errorList;

            LogHelper.Instance.Log(String.Format("{0} checking state: {1} for {2}", DownloadFileTypeName, this.DownloadFileData.DownloadFileDataState.ToString(), this.DownloadFileData.Name));

            errorList.AddRange(this.SendDownloadFileStatus(StatusMessage.StatusMessageType.Info, "DownloadFile success", null));
            errorList.AddRange(this.DeleteDownloadFile());

            return errorList;
        }

        /// <summary>
        /// Terminal step: the saved Message goes out as the status detail, then the record is
        /// deleted.
        /// </summary>
        private ErrorList CheckError()
        {
            ErrorList errorList = new ErrorList();

            if (this.DownloadFileData.DownloadFileDataState != DownloadFileDataState.Error)
                return errorList;
            
            LogHelper.Instance.Log(String.Format("{0} checking state: {1} for {2}", DownloadFileTypeName, this.DownloadFileData.DownloadFileDataState.ToString(), this.DownloadFileData.Name));

            errorList.AddRange(this.SendDownloadFileStatus(StatusMessage.StatusMessageType.Error, "DownloadFile error", this.DownloadFileData.Message));
            errorList.AddRange(this.DeleteDownloadFile());

            return errorList;
        }

        /// <summary>
        /// Gathers the agent's download and install errors for this Guid. If there are any, it
        /// forces Error whatever the current state and saves, so the Error handler at the end of
        /// ProcessDownloadFile reports it in the same pass.
        /// </summary>
        private ErrorList CheckUpdateErrors()
        {
            ErrorList errorList = new ErrorList();
            
            try
            {
                var updateErrors = Manager.Instance.GetDownloadUpdateErrors(new Guid(this.DownloadFileData.FileKey));
                updateErrors.AddRange(Manager.Instance.GetInstallUpdateErrors(new Guid(this.DownloadFileData.FileKey)));

                if (updateErrors.Count > 0)
                {
                    // Only the first UpdateError is used; any others are ignored.
                    UpdateError updateError = updateErrors.First();

                    this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;

                    var message = "";
                    // Builds one line per inner error. For two errors the message is "Code: a,
                    // Message: b, Details: c\n" followed by the same pattern for the second error.
                    updateError.Errors.ForEach(e => message += String.Format("Code: {0}, Message: {1}, Details: {2}\n", e.Code, e.Description, e.Details));
                    this.DownloadFileData.Message = message;
                
                    errorList.AddRange(this.SaveDownloadFile());
                    
                    return errorList;
                }
            }
            catch (Exception ex)
            {
                errorList.Add(Error.NewError("WDF999", "An unhandled exception occurred in WuaDownloadFile.CheckUpdateErrors.", ex));
                // An exception while reading errors also ends in Error, with the exception text
                // saved as the message.
                this.DownloadFileData.DownloadFileDataState = DownloadFileDataState.Error;
                this.DownloadFileData.Message = String.Format("An unhandled exception occurred in WuaDownloadFile.CheckUpdateErrors with exception message: {0}", ex.Message);
                errorList.AddRange(this.SaveDownloadFile());
            }
        
            return errorList;
        }

        /// <summary>
        /// A pending reboot is marked for the whole service, and ProcessDownloadFile returns before
        /// reading or changing this record's state.
        /// </summary>
        private bool RebootRequired()
        {
            if(Manager.Instance.RebootRequiredToFinishInstall)
            {
                DownloadFileService.Instance.MarkRebootRequired();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Static and not tied to one record: it starts the agent's whole download queue, and only
        /// when the agent is idle and the queue is not empty.
        /// </summary>
        public static ErrorList StartDownloads()
        {
            ErrorList errorList = new ErrorList();

            if (Manager.Instance.IsBusy)
            {
                LogHelper.Instance.Log("WUA is busy");
                return errorList;
            }

            var pendingDownloads = Manager.Instance.ListDownloadQueue();

            if (pendingDownloads.Count > 0)
            {
                // BeginDownload's own error type is converted into this module's errors.
                errorList.AddRange(Manager.Instance.BeginDownload().ToErrors());
            }

            return errorList;
        }

        /// <summary>
        /// The install counterpart of StartDownloads, with the same idle and non-empty checks.
        /// </summary>
        public static ErrorList StartInstalls()
        {
            ErrorList errorList = new ErrorList();

            if (Manager.Instance.IsBusy)
            {
                LogHelper.Instance.Log("WUA is busy");
                return errorList;
            }

            var pendingInstalls = Manager.Instance.ListInstallQueue();

            if (pendingInstalls.Count > 0)
            {
                errorList.AddRange(Manager.Instance.BeginInstall().ToErrors());
            }

            return errorList;
        }

        /// <summary>
        /// Converts the agent's stored asynchronous errors into this module's error list.
        /// </summary>
        public static ErrorList GetAsyncErrors()
        {
            return Manager.Instance.GetAsyncErrors().ToErrors();
        }
    }
}
