// Stand-in for Brarito.WUA, the Windows Update Agent wrapper: a catalogue of updates read from a
// small text file, download and install queues worked through on a background thread, per-update
// errors, busy and reboot-required flags.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brarito.Core;
using Brarito.UpdateManager.ComponentModel;

namespace Brarito.WUA
{
    public class WuaError
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Details { get; set; }
    }

    public class WuaErrorList : List<WuaError>
    {
        public ErrorList ToErrors()
        {
            var errorList = new ErrorList();
            this.ForEach(e => errorList.Add(Error.NewError(e.Code, e.Description, e.Details)));
            return errorList;
        }

        public void ToLogHelper()
        {
            this.ToErrors().ToLogHelper();
        }
    }

    public class Update
    {
        public Guid Id { get; set; }
        public bool IsDownloaded { get; set; }
        public bool IsInstalled { get; set; }
        public bool RebootRequired { get; set; }
        public string DownloadError { get; set; }
        public string InstallError { get; set; }
    }

    public class UpdateError
    {
        public Guid UpdateId { get; set; }
        public List<WuaError> Errors { get; set; }
    }

    public class Manager
    {
        private readonly object m_lock = new object();
        private List<Update> m_catalogue;
        private readonly List<Update> m_downloadQueue = new List<Update>();
        private readonly List<Update> m_installQueue = new List<Update>();
        private readonly List<Update> m_downloading = new List<Update>();
        private readonly List<Update> m_installing = new List<Update>();
        private readonly List<UpdateError> m_downloadErrors = new List<UpdateError>();
        private readonly List<UpdateError> m_installErrors = new List<UpdateError>();
        private readonly WuaErrorList m_asyncErrors = new WuaErrorList();

        public static Manager Instance
        {
            get { return Singleton<Manager>.Instance; }
        }

        /// <summary>Time the agent spends on each update it downloads or installs.</summary>
        public int WorkTime { get; set; } = 1000;

        public bool IsBusy { get; private set; }

        public bool RebootRequiredToFinishInstall { get; private set; }

        /// <summary>
        /// Replaces all state with the catalogue file: one update a line, "GUID state [flag ...]",
        /// state available|downloaded|installed, flags reboot, download-error=CODE,
        /// install-error=CODE; '#' starts a comment. A missing file leaves the agent without a
        /// catalogue, so its searches fail.
        /// </summary>
        public void Load(string path)
        {
            var catalogue = File.Exists(path) ? new List<Update>() : null;
            foreach (var line in (catalogue == null ? new string[0] : File.ReadAllLines(path)).Select(l => l.Split('#')[0].Trim()).Where(l => l.Length > 0))
            {
                var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                var update = new Update { Id = new Guid(words[0]), IsDownloaded = words[1] != "available", IsInstalled = words[1] == "installed" };
                foreach (var flag in words.Skip(2).Select(w => w.Split('=')))
                {
                    if (flag[0] == "reboot") update.RebootRequired = true;
                    else if (flag[0] == "download-error") update.DownloadError = flag[1];
                    else if (flag[0] == "install-error") update.InstallError = flag[1];
                    else throw new FormatException("Unknown catalogue flag: " + flag[0]);
                }
                catalogue.Add(update);
            }
            lock (m_lock)
            {
                m_catalogue = catalogue;
                new[] { m_downloadQueue, m_installQueue, m_downloading, m_installing }.ToList().ForEach(l => l.Clear());
                m_downloadErrors.Clear();
                m_installErrors.Clear();
                m_asyncErrors.Clear();
                RebootRequiredToFinishInstall = false;
            }
        }

        /// <summary>What a restart does: the installs waiting on it are finished.</summary>
        public void Restart()
        {
            RebootRequiredToFinishInstall = false;
        }

        public WuaErrorList ListAvailable(out List<Update> updates)
        {
            var errorList = new WuaErrorList();
            lock (m_lock)
                updates = m_catalogue == null ? null : new List<Update>(m_catalogue);
            if (updates == null)
                errorList.Add(new WuaError { Code = "WUA001", Description = "Update search failed", Details = "No catalogue loaded" });
            return errorList;
        }

        public WuaErrorList EnqueueDownload(Guid id)
        {
            return Enqueue(id, m_downloadQueue, u => u.IsDownloaded ? "Update is already downloaded" : null);
        }

        public WuaErrorList EnqueueInstall(Guid id)
        {
            return Enqueue(id, m_installQueue, u => !u.IsDownloaded ? "Update is not downloaded" : u.IsInstalled ? "Update is already installed" : null);
        }

        private WuaErrorList Enqueue(Guid id, List<Update> queue, Func<Update, string> refuse)
        {
            var errorList = new WuaErrorList();
            lock (m_lock)
            {
                var update = m_catalogue == null ? null : m_catalogue.FirstOrDefault(u => u.Id == id);
                var reason = update == null ? "Update is not in the catalogue" : refuse(update);
                if (reason != null)
                    errorList.Add(new WuaError { Code = "WUA002", Description = "Update could not be queued", Details = reason + ": " + id });
                else if (!queue.Contains(update))
                    queue.Add(update);
            }
            return errorList;
        }

        public List<Update> ListDownloadQueue() { lock (m_lock) return new List<Update>(m_downloadQueue); }

        public List<Update> ListInstallQueue() { lock (m_lock) return new List<Update>(m_installQueue); }

        public List<Update> CurrentlyDownloading() { lock (m_lock) return new List<Update>(m_downloading); }

        public List<Update> CurrentlyInstalling() { lock (m_lock) return new List<Update>(m_installing); }

        public List<UpdateError> GetDownloadUpdateErrors(Guid id) { lock (m_lock) return m_downloadErrors.Where(e => e.UpdateId == id).ToList(); }

        public List<UpdateError> GetInstallUpdateErrors(Guid id) { lock (m_lock) return m_installErrors.Where(e => e.UpdateId == id).ToList(); }

        /// <summary>Hands over the errors the background jobs met, once.</summary>
        public WuaErrorList GetAsyncErrors()
        {
            var errorList = new WuaErrorList();
            lock (m_lock)
            {
                errorList.AddRange(m_asyncErrors);
                m_asyncErrors.Clear();
            }
            return errorList;
        }

        public WuaErrorList BeginDownload()
        {
            return Begin("Download failed", m_downloadQueue, m_downloading, m_downloadErrors, u => u.DownloadError, u => u.IsDownloaded = true);
        }

        public WuaErrorList BeginInstall()
        {
            return Begin("Install failed", m_installQueue, m_installing, m_installErrors, u => u.InstallError, u =>
            {
                u.IsInstalled = true;
                if (u.RebootRequired)
                    RebootRequiredToFinishInstall = true;
            });
        }

        /// <summary>
        /// Takes the whole queue into a job and works through it on a background thread; the agent
        /// is busy until the job ends. An update flagged with an error gets that error instead.
        /// </summary>
        private WuaErrorList Begin(string failure, List<Update> queue, List<Update> current, List<UpdateError> errors, Func<Update, string> error, Action<Update> done)
        {
            var errorList = new WuaErrorList();
            lock (m_lock)
            {
                if (IsBusy)
                {
                    errorList.Add(new WuaError { Code = "WUA003", Description = "Windows Update Agent is busy" });
                    return errorList;
                }
                IsBusy = true;
                current.AddRange(queue);
                queue.Clear();
            }
            new Thread(() =>
            {
                try
                {
                    foreach (var update in current.ToList())
                    {
                        Thread.Sleep(WorkTime);
                        lock (m_lock)
                        {
                            if (error(update) != null)
                                errors.Add(new UpdateError { UpdateId = update.Id, Errors = new List<WuaError> { new WuaError { Code = error(update), Description = failure, Details = update.Id.ToString() } } });
                            else
                                done(update);
                            current.Remove(update);
                        }
                    }
                }
                catch (Exception ex)
                {
                    lock (m_lock)
                        m_asyncErrors.Add(new WuaError { Code = "WUA004", Description = ex.Message, Details = ex.ToString() });
                }
                finally
                {
                    lock (m_lock)
                    {
                        current.Clear();
                        IsBusy = false;
                    }
                }
            }) { IsBackground = true }.Start();
            return errorList;
        }
    }
}
