/*
 * Serves ticket data (tables, image names, image bytes and event lists) to the kiosk from an
 * in-memory TicketsContext built from files on disk. Initialize registers the singleton, queues
 * one background Refresh and creates a timer; Start fires that timer at once and then every 120
 * seconds. Each Refresh activates any staged files, and on the first load or after newly activated
 * files it builds a fresh context. That context waits in the staged slot until RefreshIfNeeded
 * swaps it in. Readers first block in WaitForFirstLoad until the initial refresh signals, and all
 * context access goes through one lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using System.Threading;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.TicketServices.Proxy.ComponentModel;

namespace Brarito.TicketServices.Proxy
{
    class TicketDataService : ITicketDataService
    {
        /// <summary>
        /// The shared instance comes from Singleton, which reaches the private constructor;
        /// Initialize registers this same object with the ServiceLocator.
        /// </summary>
        static public TicketDataService Instance
        {
            get { return Singleton<TicketDataService>.Instance; }
        }
        public ErrorList Initialize()
        {
            var error = new ErrorList();
            try
            {
                LogHelper.Instance.Log("Tickets data service initialization");
                ServiceLocator.Instance.AddService(typeof(ITicketDataService), Instance);

                // The event starts unset so that WaitForFirstLoad blocks until the first Refresh
                // finishes and sets it.
                _manualResetEvent = new ManualResetEvent(false);
                // The first load runs on a pool thread so Initialize returns at once; if it
                // overlaps a timer tick, the _inRefresh guard in Refresh turns the second call
                // into a no-op.
                ThreadPool.QueueUserWorkItem((o) => { Refresh(); });

                // The timer is created with no due time, so nothing periodic runs until Start; a
                // repeated Initialize keeps the existing timer.
                if (_changeTimer == null)
                    _changeTimer = new Timer((o) => { Refresh(); });
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS001", "Unhandled exception occurred in TicketDataService.Initialize", ex));
            }
            error.ToLogHelper();
            return error;
        }
        public ErrorList Start()
        {
            var error = new ErrorList();
            try
            {
                LogHelper.Instance.Log("Tickets data service start");
                // Due time zero fires a Refresh immediately, then one every 120 seconds; without a
                // prior Initialize the timer is null and the call lands in TDS002.
                _changeTimer.Change(new TimeSpan(0), new TimeSpan(0, 0, 120));
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS002", "Unhandled exception occurred in TicketDataService.Start", ex));
            }
            error.ToLogHelper();
            return error;
        }
        public ErrorList Stop()
        {
            var error = new ErrorList();
            try
            {
                LogHelper.Instance.Log("Tickets data service stop");
                // -1 for both due time and period disarms the timer; a refresh already running
                // still completes.
                _changeTimer.Change(-1, -1);
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS003", "Unhandled exception occurred in TicketDataService.Stop", ex));
            }
            error.ToLogHelper();
            return error;
        }
        public ErrorList GetTableData(string tableName, out ITicketDataTable data)
        {
            // Blocks up to five minutes for the initial load so the context is not read before it
            // is built.
            WaitForFirstLoad();

            LogHelper.Instance.Log("Tickets data service GetTableData({0})", tableName);

            data = null;

            var error = new ErrorList();
            try
            {
                lock (_lock)
                {
                    // For a missing name TDS004 is recorded and the indexer below then throws, so
                    // the caller also gets TDS005 and data stays null; a context that was never
                    // loaded also ends in TDS005.
                    if (!_ticketsContext.TableData.ContainsKey(tableName))
                        error.Add(Error.NewError("TDS004", "Unhandled exception", string.Format("Error in TicketDataService.GetTableData table:{0} does not exist in collection.", tableName)));

                    data = _ticketsContext.TableData[tableName];
                }
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS005", "Unhandled exception occurred in TicketDataService.GetTableData", ex));
            }
            error.ToLogHelper();
            return error;
        }
        public ErrorList GetImageName(int ownerTypeId, int subTypeId, long ownerId, out string imageName)
        {
            imageName = null;

            var error = new ErrorList();
            try
            {
                lock (_lock)
                {
                    // The first image matching all three keys supplies its Hash as imageName; no
                    // match gives TDS006 and a null name. This method does not wait for the first
                    // load, so an unloaded context ends in TDS007.
                    var imageInfo = _ticketsContext.ImageInfos.FirstOrDefault(img => img.OwnerTypeId == ownerTypeId && img.OwnerId == ownerId && img.SubTypeId == subTypeId);
                    if (imageInfo == null)
                        error.Add(Error.NewError("TDS006", string.Format("Image not found for OwnerTypeId: {0} SubTypeId {1} OwnerId: {2}", ownerTypeId, subTypeId, ownerId), ""));
                    else
                        imageName = imageInfo.Hash;
                }
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS007", "Unhandled exception occurred in TicketDataService.GetImageName", ex));
            }
            error.ToLogHelper();
            return error;
        }
        public ErrorList GetImage(string imageName, out byte[] data)
        {
            var error = new ErrorList();

            data = null;
            try
            {
                // CacheLocation ends with a backslash, so plain concatenation places a simple name
                // such as "abc.png" inside the cache folder.
                string file = TicketsFile.CacheLocation + imageName;
                string cacheFullPath = Path.GetFullPath(TicketsFile.CacheLocation);
                // Names that climb out of the cache are rejected the same way as missing files;
                // for example "..\\tickets-profile.data" resolves into the data folder, fails the
                // prefix test and returns TDS008.
                if (!Path.GetFullPath(file).StartsWith(cacheFullPath, StringComparison.OrdinalIgnoreCase) || !File.Exists(file))
                {
                    error.Add(Error.NewError("TDS008", string.Format("Image {0} was not found in directory {1}", imageName, TicketsFile.CacheLocation), ""));
                    error.ToLogHelper();
                    return error;
                }

                using (FileStream fileStream = File.OpenRead(file))
                {
                    // The whole file is read in one call with its length cast to int, so it must
                    // be smaller than 2 GB.
                    using (BinaryReader binaryReader = new BinaryReader(fileStream))
                        data = binaryReader.ReadBytes((int)fileStream.Length);
                }
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS009", "Unhandled exception occurred in TicketDataService.GetImage", ex));
            }
            error.ToLogHelper();
            return error;
        }
        public ErrorList GetBrowseEvents(out List<long> events)
        {
            LogHelper.Instance.Log("Tickets data service GetBrowseEvents");

            events = null;

            var error = new ErrorList();
            try
            {
                lock (_lock)
                    events = _ticketsContext.BrowseEvents;
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS006", "Unhandled exception occurred in TicketDataService.GetBrowseEvents", ex));
            }
            error.ToLogHelper();
            return error;
        }
        public ErrorList GetCarouselEvents(out List<long> events)
        {
            LogHelper.Instance.Log("Tickets data service GetCarouselEvents");

            events = null;

            var error = new ErrorList();
            try
            {
                lock (_lock)
                    events = _ticketsContext.CarouselEvents;
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS006", "Unhandled exception occurred in TicketDataService.GetCarouselEvents", ex));
            }
            error.ToLogHelper();
            return error;
        }
        /// <summary>
        /// True only when selling is enabled in configuration, active ticket files exist, and the
        /// loaded context has at least one Top80 event; both cheap checks run before any wait for
        /// the first load.
        /// </summary>
        public bool SellTickets
        {
            get
            {
                if (!IsSellTicketsOn)
                    return false;

                if (!TicketsFile.GetHasActive())
                    return false;

                WaitForFirstLoad();
            
                var result = false;

                var error = new ErrorList();
                try
                {
                    lock (_lock)
                        result = _ticketsContext.Top80Events.Count() > 0;
                }
                catch (Exception ex)
                {
                    error.Add(Error.NewError("TDS0061", "Unhandled exception occurred in TicketDataService.SellTickets", ex));
                }
                error.ToLogHelper();
                return result;
            }
        }
        public bool IsSellTicketsOn
        {
            get
            {
                var configurationService = ServiceLocator.Instance.GetService<IConfigurationService>();
                if (configurationService == null)
                    return false;

                bool value;
                
                // A missing configuration service, a missing key or an unreadable value all count
                // as false.
                return configurationService.TryGetValue("system", "General", "SellTickets", out value) ? value : false;
            }
        }
        public bool RefreshIfNeeded()
        {
            WaitForFirstLoad();

            bool result = false;

            var error = new ErrorList();
            try
            {
                lock (_lock)
                {
                    // On the first load RefreshData stores the same context as both active and
                    // staged, so the first call here returns true although nothing changed; after
                    // that it returns true once per newly built context.
                    if (HasStagedContext)
                    {
                        // Swapping under the lock means readers see either the whole old context
                        // or the whole new one.
                        _ticketsContext = _ticketsStagedContext;
                        _ticketsStagedContext = null;

                        // Exclusions are cleared only when a new context is swapped in, never on
                        // the false path.
                        ExcludedProductions.Instance.RemoveAll();

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS010", "Unhandled exception occurred in TicketDataService.RefreshIfNeeded", ex));
            }
            error.ToLogHelper();
            return result;
        }
        public bool RefreshViews(string browseFilter, string sort)
        {
            WaitForFirstLoad();

            bool result = false;

            var error = new ErrorList();
            try
            {
                lock (_lock)
                {
                    // Only the active context's views are rebuilt; a staged context is untouched
                    // until it is swapped in.
                    _ticketsContext.RefreshViews(browseFilter, sort);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                error.Add(Error.NewError("TDS011", "Unhandled exception occurred in TicketDataService.RefreshViews", ex));
            }
            error.ToLogHelper();
            return result;
        }
        /// <summary>
        /// Only callers that run before the event is discarded actually wait; after that every call
        /// returns at once.
        /// </summary>
        void WaitForFirstLoad()
        {
            if (_manualResetEvent != null)
            {
                try
                {
                    LogHelper.Instance.Log("Tickets data service wait for initial data refresh");

                    // If no signal arrives within five minutes the wait times out and readers
                    // continue, possibly with no context loaded.
                    _manualResetEvent.WaitOne(new TimeSpan(0, 5, 0));
                    // Closed under the lock that Refresh sets it under, so a refresh still
                    // running past the wait never sets a closed handle.
                    lock (_lock)
                    {
                        _manualResetEvent.Close();
                        _manualResetEvent = null;
                    }

                    LogHelper.Instance.Log("Tickets data service finished waiting for initial data refresh");
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.Log("Unhandled exception occurred in TicketDataService.Wait", ex);
                }
                finally
                {
                    // Clearing again in finally keeps later calls from waiting even if Close
                    // threw.
                    _manualResetEvent = null;
                }
            }
        }
        void Refresh()
        {
            // Atomically moves _inRefresh from 0 to 1; if it was already 1, another refresh owns
            // the work, so the queued first load and a timer tick never run RefreshData together.
            if (Interlocked.CompareExchange(ref _inRefresh, 1, 0) == 1)
            {
                LogHelper.Instance.Log("Tickets data service Refresh - exiting already in refresh");
                return;
            }

            try
            {
                if (!IsSellTicketsOn)
                    return;

                RefreshData();
            }
            finally
            {
                // The event is set on every exit path, including when selling is off or
                // RefreshData fails, so WaitForFirstLoad is released early instead of timing out.
                _inRefresh = 0;

                lock (_lock)
                    if (_manualResetEvent != null)
                        _manualResetEvent.Set();
            }
        }
        void RefreshData()
        {
            /// If the staged tickets zip files exists when for the first refresh in ticket data service.
            /// Then automatically activate the tickets before trying to use them.
            bool changedFiles = false;
            // Activate returns true only when the staged pair was moved and its images extracted;
            // that flag forces a reload below.
            if (TicketsFile.GetHasStaged())
                changedFiles = TicketsFile.Activate();

            if (TicketsFile.GetHasActive())
            {
                // With a context loaded and no newly activated files there is nothing to rebuild,
                // so most timer ticks end here.
                if (HasActiveContext && !changedFiles)
                    return;

                LogHelper.Instance.Log("Tickets data service RefreshData");

                try
                {
                    // Images are extracted once per process at the first load; later loads rely on
                    // Activate. If that first extraction fails, IsFirstTime is already false, so
                    // the next tick builds the context without extracting again.
                    if (IsFirstTime)
                    {
                        IsFirstTime = false;

                        if (!TicketsFile.ExtractImagesToCache())
                            return;
                    }

                    // The context is built outside the lock, so readers are not blocked while
                    // files load.
                    var ticketsContext = TicketsContext.GetTicketsContext();
                    lock (_lock)
                    {
                        // Only the very first context becomes active immediately; later ones wait
                        // in the staged slot.
                        if (_ticketsContext == null)
                        {
                            _ticketsContext = ticketsContext;
                            _ticketsStagedContext = _ticketsContext;
                        }
                        else
                            _ticketsStagedContext = ticketsContext;
                    }

                    LogHelper.Instance.Log("Tickets data service RefreshData complete");
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.Log("Unhandled exception occurred in TicketDataService.RefreshData", ex);
                }
            }
        }
        bool IsFirstTime = true;
        readonly object _lock = new object();
        ManualResetEvent _manualResetEvent;
        TicketsContext _ticketsContext;
        TicketsContext _ticketsStagedContext;
        /// <summary>
        /// 1 while a Refresh is running, 0 otherwise; set with Interlocked on entry and reset in
        /// finally.
        /// </summary>
        int _inRefresh;
        Timer _changeTimer;
        /// <summary>
        /// A non-null staged context is a newly built one that RefreshIfNeeded has not yet swapped
        /// in.
        /// </summary>
        bool HasStagedContext { get { return _ticketsStagedContext != null; } }
        bool HasActiveContext { get { return _ticketsContext != null; } }
        TicketDataService() { }
    }
}
