using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Brarito.Core;
using Brarito.HAL.Client;
using Brarito.HAL.Core;
using Brarito.HardwareServices.Proxy.ComponentModel;
using Brarito.IPC.Framework;
using Brarito.KioskEngine.ComponentModel;
using Brarito.REDS.Framework;
using Error=Brarito.KioskEngine.ComponentModel.Error;
using ErrorList=Brarito.KioskEngine.ComponentModel.ErrorList;
using HardwareJob=Brarito.HardwareServices.Proxy.HardwareJob;
using HardwareResult=Brarito.HardwareServices.Proxy.HardwareResult;

namespace Brarito.HardwareServices.Proxy
{
    /// <summary>
    /// Represents a connection to the hardware service.
    /// </summary>
    internal class HardwareService : IHardwareService
    {
        #region internal constants

        internal const Int32 DefaultHardwareServiceTimeout = 600000;
        internal const String DefaultHardwareServiceUrl = "rcp://localhost:7001";

        #endregion internal constants

        #region Fields

        /// <summary>
        /// Holds jobs that ConfigureJob has connected and that have not yet reached a terminal
        /// status; Reset disconnects and clears all of them.
        /// </summary>
        private readonly IList<HAL.Client.HardwareJob> m_activeJobs = new List<HAL.Client.HardwareJob>();

        #endregion Fields

        #region Construction

        private HardwareService()
        {
        }

        #endregion Construction

        #region Singleton implementation, instance

        /// <summary>
        /// Returns the singleton instance of the <see cref="HardwareService"/> class.
        /// </summary>
        /// <value>The singleton instance of the <see cref="HardwareService"/> class.</value>
        public static HardwareService Instance
        {
            get
            {
                return Singleton<HardwareService>.Instance;
            }
        }

        #endregion Singleton implementation, instance

        #region internal properties

        internal HAL.Client.HardwareService Service { get; set; }

        #endregion internal properties

        #region Public declarations

        /// <summary>
        /// Stores the hardware jobs that were suspended for maintenance mode.
        /// </summary>
        private HAL.Client.HardwareJob[] SuspendedMaintenanceModeJobs;

        /// <summary>
        /// Changed only through Interlocked in ExecuteImmediate; zero means no immediate command is
        /// executing.
        /// </summary>
        private int m_working;

        /// <summary>
        /// Returns a value indicating whether it is possible to switch kernels
        /// given the current jobs that are executing/waiting on the HAL.
        /// </summary>
        /// <returns>A value of true indicates that the kernel can be switched.</returns>
        public Boolean CanSwitch()
        {
            // Only jobs whose program name is "return", compared case-insensitively, block a
            // switch; other active jobs do not.
            List<HAL.Client.HardwareJob> jobs;
            lock (m_activeJobs)
                jobs = m_activeJobs.Where(item => String.Compare(item.ProgramName, "return", true) == 0).ToList();
            // m_working counts ExecuteImmediate work items still running on the thread pool, so a
            // switch is also refused while any of those is in flight.
            bool can = !jobs.Any() && m_working == 0;
            if (!can)
            {
                // The list is only logged when switching is refused; if the refusal is caused
                // solely by m_working, nothing is logged here.
                jobs.ForEach(item => LogHelper.Instance.Log("Return Job {0} Running", item.ID));
            }

            return can;
        }

        /// <summary>
        /// Resets the hardware service.
        /// </summary>
        public void Reset()
        {
            LogHelper.Instance.Log("Reset hardware service:");
            // The HAL client assembly version is also the fallback when the registry value below
            // is absent.
            String version = AssemblyInfoHelper.GetVersion(typeof(HAL.Client.HardwareService).Assembly);
            var store = Core.ServiceLocator.Instance.GetService<IMacroService>();
            store["HALVersion"] = version;
            // Registry.GetValue returns the supplied default when the value is missing but null
            // when the key itself is missing, so HALServiceVersion may be stored as null.
            store["HALServiceVersion"] = (String)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Brarito\\HAL", "Product Version", version);
            // A new client is created before the old jobs are disconnected; the jobs hold their
            // own connections, so they are released independently of the replaced Service.
            Service = new HAL.Client.HardwareService(IPCProtocol.Parse(Url));
            // A failure while disconnecting any job skips the Clear below, leaving stale entries
            // in the list; the exception is only logged.
            try
            {
                // The jobs are disconnected from a copy, outside the lock that the HAL event
                // thread takes to remove an ended job.
                List<HAL.Client.HardwareJob> jobs;
                lock (m_activeJobs)
                    jobs = m_activeJobs.ToList();
                foreach (HAL.Client.HardwareJob activeJob in jobs)
                {
                    LogHelper.Instance.Log("...Disconnect job '{0}'.", activeJob.ID);
                    activeJob.Disconnect();
                }
                LogHelper.Instance.Log("...Clear local job list.");
                lock (m_activeJobs)
                    m_activeJobs.Clear();
            }
            catch (Exception e)
            {
                LogHelper.Instance.Log("An unhandled exception was raised in HardwareService.Reset.", e);
            }

        }

        /// <summary>
        /// Writes each non-empty "halscript" resource to the file cache with a .hs extension and
        /// compiles it; returns an empty list when no resource bundle service is registered.
        /// </summary>
        public ErrorList CompileScriptResources()
        {
            var result = new ErrorList();
            var resourceBundle = Core.ServiceLocator.Instance.GetService<IResourceBundleService>();
            if (resourceBundle == null)
            {
                return result;
            }

            LogHelper.Instance.Log("Compile HAL Script resources:");
            var halService = Core.ServiceLocator.Instance.GetService<IHardwareService>();
            var fileCacheService = Core.ServiceLocator.Instance.GetService<IFileCacheService>();
                // Each failing script adds one H033 summary error followed by its detailed errors,
                // so one bad script does not stop the others from compiling.
                foreach (var resource in resourceBundle.GetResources("halscript"))
                {
                    var content = resource.GetAspect("content").GetContent();

                    string text;
                    // Byte content is decoded as ASCII, so any byte above 127 becomes a question
                    // mark in the compiled text.
                    if (content is byte[])
                    {
                        text = Encoding.ASCII.GetString((byte[])content);
                    }
                    else
                    {
                        text = (string)content;
                    }

                    if (!String.IsNullOrEmpty(text))
                    {
                        // Path.ChangeExtension replaces any existing extension, so "a.txt" and
                        // "a.hs" map to the same cached file and the later one wins.
                        var name = Path.ChangeExtension(resource.Name, ".hs");
                        fileCacheService.SetFileContent(name, text, true);
                        var path = Path.Combine(fileCacheService.GetCachePath(), name);
                        LogHelper.Instance.Log("...Compile HAL script resource '{0}'.", resource.Name);
                        var errors = halService.Compile(path, resource.Name);
                        if (errors.ContainsError())
                        {
                            result.Add(Error.NewError("H033", String.Format("The HAL Script resource '{0}' failed to compile, the errors that follow are the details.", resource.Name), "Correct the script resource and recompile."));
                            result.AddRange(errors);
                        }
                    }
                }

            return result;

        }

        #endregion Public declarations

        #region IHardwareService Members

        /// <summary>
        /// Initializes the hardware service and registers it with the service locator.
        /// </summary>
        public ErrorList Initialize()
        {
            LogHelper.Instance.Log("Initialize Hardware Service, URL: {0}", Url);
            var errors = new ErrorList();
            // Registration happens before Reset so that anything resolving IHardwareService during
            // reset gets this instance; the returned list is always empty because Reset only logs
            // its own failures.
            Core.ServiceLocator.Instance.AddService(typeof (IHardwareService), Instance);
            Reset();
            return errors;
        }

        /// <summary>
        /// Invokes the Init command on the hardware service.
        /// </summary>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList Init(out String jobId, HardwareEventHandler eventHandler,
                                            HardwareStatusChangeHandler statusChangeHandler)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.Init(new HAL.Client.HardwareJobSchedule() { Priority = HAL.Client.HardwareJobPriority.Normal }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// This function queries the hardware service for available jobs.  Based on the type of program and arguments, the service
        /// then determines whether an existing job should be used, or a new job should be created.
        /// </summary>
        /// <param name="scriptName">Name of the script type.</param>
        /// <param name="enableDebugging">An indicator that we want debugging.</param>
        /// <param name="priority">The priority of the job that should be scheduled.</param>
        /// <param name="startTimeString">The local time at which the job should be executed.</param>
        /// <param name="stackValues">A collection of values to be pushed onto the stack.</param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler</param>
        /// <returns>
        /// <see cref="ErrorList" />.
        /// </returns>
        public ErrorList ScheduleJob(String scriptName, String label, Boolean enableDebugging, String priority,
                                                   String startTimeString, ReadOnlyCollection<Object> stackValues,
                                                   HardwareEventHandler eventHandler,
                                                   HardwareStatusChangeHandler statusChangeHandler, Boolean allowMultiple, out String jobId)
        {
            // With allowMultiple false, an existing job with the same program name and label in
            // Running, Queued or Waiting state is reattached instead of scheduling a duplicate.
            jobId = null;
            var localErrors = new ErrorList();
            IHardwareJob existing = null;
            if (!allowMultiple)
            {
                ReadOnlyCollection<IHardwareJob> activeJobs;

                ErrorList errors = GetHardwareJobs(out activeJobs);
                if (errors.ContainsError())
                {
                    localErrors.AddRange(errors);
                    // If the job list cannot be read, nothing is scheduled, to avoid creating a
                    // second copy of a job that may already exist.
                    return localErrors;
                }

                var jobs = activeJobs.ToList();

                // Both comparisons ignore case, and a null label matches only a job whose label is
                // also null.
                existing = jobs.Find(item => String.Compare(scriptName, item.ProgramName, true) == 0 && (String.Compare(label, item.Label, true) == 0) &&
                                    (String.Compare(HAL.Client.HardwareJobStatus.Running.ToString(), item.Status, true) == 0 ||
                                     String.Compare(HAL.Client.HardwareJobStatus.Queued.ToString(), item.Status, true) == 0 ||
                                     String.Compare(HAL.Client.HardwareJobStatus.Waiting.ToString(), item.Status, true) == 0));
            }


            if (existing == null)
            {
                DateTime result;
                DateTime? startTime = null;
                // An unparsable or null start time leaves startTime null, which schedules the job
                // without a start time rather than failing.
                if (DateTime.TryParse(startTimeString, out result))
                {
                    startTime = result;
                }

                HAL.Client.HardwareJob job;
                HardwareCommandResult scheduleResult = Service.ScheduleJob(scriptName, label, enableDebugging,
                                                                                 new HAL.Client.HardwareJobSchedule()
                                                                                     {
                                                                                         StartTime = startTime,
                                                                                         Priority = Enum<HAL.Client.HardwareJobPriority>.ParseIgnoringCase(priority,HAL.Client.HardwareJobPriority.Low)
                                                                                     },
                                                                                 out job);
                if (!scheduleResult.Success)
                {
                    scheduleResult.Errors.AddToLocalErrorList(localErrors);
                }
                else
                {
                    // Values are pushed in collection order, so the last value ends up on top of
                    // the job stack; stackValues must not be null when scheduling succeeds. A
                    // reattached job receives no stack values.
                    foreach (Object o in stackValues)
                    {
                        job.Push(o);
                    }

                    jobId = ConfigureJob(job, eventHandler, statusChangeHandler, localErrors);
                }
            }
            else
            {
                // The reattached job is configured again, which attaches a second set of handlers
                // and adds it to m_activeJobs once more.
                HAL.Client.HardwareJob job;
                HardwareCommandResult getJobResult = Service.GetJob(existing.ID, out job);
                if (getJobResult.Success)
                {
                    jobId = ConfigureJob(job, eventHandler, statusChangeHandler, localErrors);
                }
                else
                {
                    getJobResult.Errors.AddToLocalErrorList(localErrors);
                }
            }

            return localErrors;
        }

        /// <summary>
        /// Invokes the Vend command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="barcodes">The DVD(s) to vend.</param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList Vend(HardwareEventHandler eventHandler,
                                            HardwareStatusChangeHandler statusChangeHandler, String[] barcodes,
                                            int? prepositionedDeck, int? prepositionedSlot, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result;
            // The preposition path is used only when both values are supplied.
            if (!prepositionedDeck.HasValue || !prepositionedSlot.HasValue)
            {
                result = Service.Vend(barcodes,
                                                        new HAL.Client.HardwareJobSchedule()
                                                        {
                                                            Priority = HAL.Client.HardwareJobPriority.Normal
                                                        },
                                                        out job);
            }
            else
            {
                result = Service.ScheduleJob("vend", null, false,
                                               new HAL.Client.HardwareJobSchedule()
                                               {
                                                   Priority = HAL.Client.HardwareJobPriority.Normal
                                               },
                                               out job);
                if (result.Success && prepositionedSlot.HasValue && prepositionedDeck.HasValue)
                {
                    // The push order is fixed for the "vend" script: barcodes, slot, deck, count
                    // and finally the PREPOSITION-PICKER marker on top of the stack.
                    job.Push(barcodes);
                    job.Push(prepositionedSlot.Value);
                    job.Push(prepositionedDeck.Value);
                    job.Push(barcodes.Length);
                    job.Push("PREPOSITION-PICKER");
                }
            }
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the Vend command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList PreposVend(HardwareEventHandler eventHandler,
                                                   HardwareStatusChangeHandler statusChangeHandler,
                                                   string[] barcodes, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.PreposVend(
                                                        new HAL.Client.HardwareJobSchedule()
                                                            {
                                                                Priority = HAL.Client.HardwareJobPriority.Normal
                                                            },
                                                        barcodes,
                                                        out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the CheckPicker command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList CheckPicker(HardwareEventHandler eventHandler,
                                                   HardwareStatusChangeHandler statusChangeHandler,
                                                   out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.CheckPicker(
                                                        new HAL.Client.HardwareJobSchedule()
                                                        {
                                                            Priority = HAL.Client.HardwareJobPriority.Normal
                                                        },
                                                        out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes uses the vend command on the harward sevice to dispense from a specifeid deck and slot.
        /// </summary>
        /// <param name="eventHandler">Reference to a callback to be invoked by the service.</param>
        /// <param name="statusChangeHandler">Reference to a callback that issued for status change events.</param>
        /// <param name="locations">A collection of location values.</param>
        /// <param name="jobId">The id of the hardware job submitted, it can be used to retrieve updates.</param>
        /// <returns>A descriptor of error(s) that may have occurred.</returns>
        public ErrorList VendLocations(HardwareEventHandler eventHandler,
                                                      HardwareStatusChangeHandler statusChangeHandler,
                                                      IList<int> locations, out String jobId)
        {
            jobId = null;
            // Values are consumed in pairs, deck then slot; for [3, 12, 4, 7] this yields (3,12)
            // and (4,7). A trailing odd value sets a deck that is never added.
            var i = 1;
            var loc = new HAL.Client.Location();
            var list = new List<HAL.Client.Location>();
            foreach (int value in locations)
            {
                if (i % 2 == 0)
                {
                    loc.Slot = value;
                    list.Add(loc);
                    loc = new HAL.Client.Location();
                }
                else
                {
                    loc.Deck = value;
                }

                i += 1;
            }


            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.Vend(list,
                                                        new HAL.Client.HardwareJobSchedule()
                                                        {
                                                            Priority = HAL.Client.HardwareJobPriority.High
                                                        },
                                                        out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;

        }


        /// <summary>
        /// Invokes uses the resetLocations command on the harward sevice to reset deck contents
        /// </summary>
        /// <param name="eventHandler">Reference to a callback to be invoked by the service.</param>
        /// <param name="statusChangeHandler">Reference to a callback that issued for status change events.</param>
        /// <param name="locations">A collection of location values.</param>
        /// <param name="jobId">The id of the hardware job submitted, it can be used to retrieve updates.</param>
        /// <returns>A descriptor of error(s) that may have occurred.</returns>
        public ErrorList ResetLocations(HardwareEventHandler eventHandler,
                                                       HardwareStatusChangeHandler statusChangeHandler,
                                                       IList<int> locations, out String jobId)
        {
            jobId = null;
            // Same deck/slot pairing as VendLocations; an odd final value is dropped.
            var i = 1;
            var loc = new HAL.Client.Location();
            var list = new List<HAL.Client.Location>();
            foreach (int value in locations)
            {
                if (i % 2 == 0)
                {
                    loc.Slot = value;
                    list.Add(loc);
                    loc = new HAL.Client.Location();
                }
                else
                {
                    loc.Deck = value;
                }

                i += 1;
            }


            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.ResetLocations(list,
                                                        new HAL.Client.HardwareJobSchedule()
                                                        {
                                                            Priority = HAL.Client.HardwareJobPriority.Normal
                                                        },
                                                        out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }




        /// <summary>
        /// Invokes the VendUnknown command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="deck">The deck to vend from.</param>
        /// <param name="slot">The slot to vend from.</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList VendUnknown(HardwareEventHandler eventHandler,
                                            HardwareStatusChangeHandler statusChangeHandler, int deck, int slot,
                                            out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.VendUnknown(deck, slot,
                                                        new HAL.Client.HardwareJobSchedule()
                                                            {
                                                                Priority =
                                                                    HAL.Client.HardwareJobPriority.High
                                                            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the Return command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList Return(HardwareEventHandler eventHandler,
                                           HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.Return(new HAL.Client.HardwareJobSchedule()
                                                                {
                                                                    Priority = HAL.Client.HardwareJobPriority.Normal
                                                                }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the ReturnUnknown command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList ReturnUnknown(HardwareEventHandler eventHandler,
                                                  HardwareStatusChangeHandler statusChangeHandler,
                                                  String returnTime, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.ReturnUnknown(new HAL.Client.HardwareJobSchedule()
                                                                       {
                                                                           Priority =
                                                                               HAL.Client.HardwareJobPriority.Normal
                                                                       }, returnTime, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the HardSync command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="startDeck">The deck to sync from.</param>
        /// <param name="startSlot">The slot to sync from.</param>
        /// <param name="endDeck">The deck to sync through.</param>
        /// <param name="endSlot">The slot to sync through.</param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList Sync(HardwareEventHandler eventHandler,
                                        HardwareStatusChangeHandler statusChangeHandler, String label, DateTime? startTime, int startDeck,
                                        int startSlot,
                                        int endDeck, int endSlot, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            // The sync covers decks startDeck through endDeck with the slot range applied; Highest
            // priority puts it ahead of all other scheduled work.
            HardwareCommandResult result = Service.HardSync(new SyncRange(startDeck, endDeck, new Range(startSlot, endSlot)),
                                                            new HAL.Client.HardwareJobSchedule()
                                                                {
                                                                    Priority = HAL.Client.HardwareJobPriority.Highest,
                                                                    StartTime = startTime
                                                                }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                // The label is set before ConfigureJob so it is in place when the job is connected
                // and resumed.
                job.SetLabel(label);
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }
            return resultErrors;
        }

        /// <summary>
        /// Synchronizes a list of supplied locations.  This method operate pairwise by index, which means
        /// that it will take the 0th deck, 1st slot, 2nd deck, 3rd slot and so on until it has consumed all of the
        /// pairs.  That means that the list <b>MUST</b> contain an even number of items starting with deck.
        /// </summary>
        /// <param name="eventHandler">Reference to a callback to be invoked by the service.</param>
        /// <param name="statusChangeHandler">Reference to a callback that issued for status change events.</param>
        /// <param name="label">The label to be applied to the sync job.</param>
        /// <param name="startTime">The optional time at which the sync should execute.</param>
        /// <param name="locations">A collection of deck and slot values.</param>
        /// <param name="jobId">The id of the hardware job submitted, it can be used to retrieve updates.</param>
        /// <returns>A descriptor of error(s) that may have occurred.</returns>
        public ErrorList SyncLocations(HardwareEventHandler eventHandler,
                                                      HardwareStatusChangeHandler statusChangeHandler, String label, DateTime? startTime,
                                                      IList<int> locations, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            // At least one deck and slot pair is required.
            if (locations.Count < 2)
            {
                resultErrors.Add(Error.NewError("H004", "SyncUnknowns requires at least two values in the locations list.", "Correct the values provided so that at least one deck and one slot value are provided."));
                return resultErrors;
            }

            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.ScheduleJob("sync-locations", null, false,
                                                        new HAL.Client.HardwareJobSchedule()
                                                        {
                                                            Priority =
                                                                HAL.Client.HardwareJobPriority.Highest,
                                                            StartTime = startTime
                                                        }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                foreach (int location in locations)
                {
                    job.Push(location);
                }

                // The pair count is pushed last so it sits on top of the stack; for 6 values it is
                // 3, and an odd count rounds down.
                job.Push(locations.Count/2);
                job.SetLabel(label);
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }
            return resultErrors;
        }


        /// <summary>
        /// Invokes the GetMachineInfo command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList GetMachineInfo(HardwareEventHandler eventHandler,
                                                   HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetMachineInfo(new HAL.Client.HardwareJobSchedule()
            {
                Priority = HAL.Client.HardwareJobPriority.Normal
            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the GetHardwareStatus command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList GetHardwareStatus(DateTime? startTime, HardwareEventHandler eventHandler,
                                                      HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetHardwareStatus(new HAL.Client.HardwareJobSchedule()
            {
                Priority = HAL.Client.HardwareJobPriority.Lowest,
                StartTime = startTime
            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the SoftSync command on the hardware service.
        /// </summary>
        /// <param name="eventHandler">HardwareEvent handler</param>
        /// <param name="statusChangeHandler">HardwareStatusChange handler </param>
        /// <param name="jobId">An output parameter that indicates the id of the job bound.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList SoftSync(HardwareEventHandler eventHandler,
                                            HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.SoftSync(new HAL.Client.HardwareJobSchedule()
                                                                  {
                                                                      Priority =
                                                                          HAL.Client.HardwareJobPriority.Normal
                                                                  }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }


        public ErrorList QlmUnload(String label, DateTime? startTime, HardwareEventHandler eventHandler,
                                             HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {


            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.QlmUnload(new HAL.Client.HardwareJobSchedule()
                                                            {
                                                                StartTime = startTime,
                                                                Priority =
                                                                    HAL.Client.HardwareJobPriority.Low
                                                            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
                // Here the label is set after ConfigureJob, so the job is already connected and
                // resumed when it is labelled.
                job.SetLabel(label);
            }
            return resultErrors;
        }

        public ErrorList QlmThin(String label, DateTime? startTime, string[] ids,
                                            HardwareEventHandler eventHandler,
                                            HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            // An empty barcode array is rejected with H004 before anything is scheduled; a null
            // array throws instead.
            if (ids.Length == 0)
            {
                resultErrors.Add(Error.NewError("H004", "Thin requires at least one barcode in the list.", "Correct the values provided so that at least one barcode is provided."));
                return resultErrors;
            }
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.Thin(ids, new HAL.Client.HardwareJobSchedule()
                                                                                    {
                                                                                        StartTime = startTime,
                                                                                        Priority =
                                                                                            HAL.Client.HardwareJobPriority.Idle
                                                                                    }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
                job.SetLabel(label);
            }
            return resultErrors;
        }

        public ErrorList VmzThin(String label, DateTime? startTime, string[] barcodesToBin,
                                            string[] barcodesToVmz, HardwareEventHandler eventHandler,
                                            HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            // The job is rejected only when both arrays are empty; either one alone may be empty.
            if (barcodesToBin.Length == 0 && barcodesToVmz.Length == 0)
            {
                resultErrors.Add(Error.NewError("H004", "Thin requires at least one barcode in the list.", "Correct the values provided so that at least one barcode is provided."));
                return resultErrors;
            }
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.ThinVMZ(barcodesToBin, barcodesToVmz, new HAL.Client.HardwareJobSchedule()
                                                                                {
                                                                                    StartTime = startTime,
                                                                                    Priority =
                                                                                        HAL.Client.HardwareJobPriority.Idle
                                                                                }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
                job.SetLabel(label);
            }
            return resultErrors;
        }

        public ErrorList VmzThin(String label, DateTime? startTime, string[] barcodesToBin,
                                            string[] barcodesToRebalance, string[] barcodesToVmz,
                                            HardwareEventHandler eventHandler,
                                            HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            // Rejected only when all three arrays are empty.
            if (barcodesToBin.Length == 0 && barcodesToVmz.Length == 0 && barcodesToRebalance.Length == 0)
            {
                resultErrors.Add(Error.NewError("H004", "Thin requires at least one barcode in the list.", "Correct the values provided so that at least one barcode is provided."));
                return resultErrors;
            }
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.ThinVMZ(barcodesToBin, barcodesToRebalance, barcodesToVmz, new HAL.Client.HardwareJobSchedule()
            {
                StartTime = startTime,
                Priority =
                    HAL.Client.HardwareJobPriority.Idle
            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
                job.SetLabel(label);
            }
            return resultErrors;
        }

        public ErrorList QlmUnloadAndThin(string label, DateTime? startTime, string[] ids,
                                                     HardwareEventHandler eventHandler,
                                                     HardwareStatusChangeHandler statusChangeHandler,
                                                     out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            if (ids.Length == 0)
            {
                resultErrors.Add(Error.NewError("H004", "Thin requires at least one barcode in the list.", "Correct the values provided so that at least one barcode is provided."));
                return resultErrors;
            }
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.QlmUnloadAndThin(ids,
                                                                    new HAL.Client.HardwareJobSchedule()
                                                                            {
                                                                                StartTime = startTime,
                                                                                Priority =
                                                                                    HAL.Client.HardwareJobPriority.Idle
                                                                            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
                job.SetLabel(label);
            }
            return resultErrors;
        }


        public ErrorList GetBarcodesInBin(HardwareEventHandler eventHandler,
                                                     HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetBarcodesInBin(new HAL.Client.HardwareJobSchedule()
                                                                        {
                                                                            Priority =
                                                                                HAL.Client.HardwareJobPriority.Normal
                                                                        }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;

        }

        /// <summary>
        /// Gets the VMZ's thins that are no longer in the machine.
        /// </summary>
        /// <remarks>
        /// In this case, "no longer in the machine" refers to those thins
        /// that are in the merch file, but cannot be found by searching through
        /// the VMZ.
        /// </remarks>
        /// <param name="eventHandler">The event handler to attach tto the program's job.</param>
        /// <param name="statusChangeHandler">The status change handler to attach the program's job.</param>
        /// <param name="jobId">The job's ID.</param>
        /// <returns>The error list in the case that something goes wrong.</returns>
        public ErrorList VMZRemovedThins(HardwareEventHandler eventHandler,
                                                     HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.VMZRemovedThins(new HAL.Client.HardwareJobSchedule()
            {
                Priority =
                    HAL.Client.HardwareJobPriority.Normal
            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Gets the VMZ's non thins.
        /// </summary>
        /// <param name="eventHandler">The event handler to attach tto the program's job.</param>
        /// <param name="statusChangeHandler">The status change handler to attach the program's job.</param>
        /// <param name="jobId">The job's ID.</param>
        /// <returns>The error list in the case that something goes wrong.</returns>
        public ErrorList GetNonThinsInVMZ(HardwareEventHandler eventHandler,
                                                     HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetNonThinsInVMZ(new HAL.Client.HardwareJobSchedule()
            {
                Priority =
                    HAL.Client.HardwareJobPriority.Normal
            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Generates the VMZ's merch summary file.
        /// </summary>
        /// <param name="eventHandler">The event handler to attach tto the program's job.</param>
        /// <param name="statusChangeHandler">The status change handler to attach the program's job.</param>
        /// <param name="jobId">The job's ID.</param>
        /// <returns>The error list in the case that something goes wrong.</returns>
        public ErrorList VMZMerchSummary(HardwareEventHandler eventHandler,
                                                     HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.VMZMerchSummary(new HAL.Client.HardwareJobSchedule()
            {
                Priority =
                    HAL.Client.HardwareJobPriority.Normal
            }, out job);

            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Files a marker disk.
        /// </summary>
        /// <param name="eventHandler">The event handler to attach tto the program's job.</param>
        /// <param name="statusChangeHandler">The status change handler to attach the program's job.</param>
        /// <param name="markerDeck">The deck that holds the marker disk.</param>
        /// <param name="markerSlot">The slot that holds the marker disk.</param>
        /// <param name="jobId">The job's ID.</param>
        /// <returns>The error list in the case that something goes wrong.</returns>
        public ErrorList FileMarkerDisk(HardwareEventHandler eventHandler,
                                                     HardwareStatusChangeHandler statusChangeHandler, int markerDeck, int markerSlot, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.FileMarkerDisk(markerDeck, markerSlot, new HAL.Client.HardwareJobSchedule()
            {
                Priority =
                    HAL.Client.HardwareJobPriority.Normal
            }, out job);
            // The success flag is logged before the result is checked, so both outcomes appear in
            // the log.
            LogHelper.Instance.Log(String.Format("KernelFunction result.Success| {0}" , result.Success));
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }


        /// <summary>
        /// Clears the merch status of the supplied barcodes.
        /// </summary>
        /// <param name="eventHandler">The event handler to attach tto the program's job.</param>
        /// <param name="statusChangeHandler">The status change handler to attach the program's job.</param>
        /// <param name="ids">Barcode array</param>
        /// <param name="jobId">The job's ID.</param>
        /// <returns>The error list in the case that something goes wrong.</returns>
        public ErrorList ClearMerchStatus(string[] ids, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.ClearMerchStatus(ids, new HAL.Client.HardwareJobSchedule()
            {
                Priority =
                    HAL.Client.HardwareJobPriority.Normal
            }, out job);
            LogHelper.Instance.Log(String.Format("KernelFunction result.Success| {0}", result.Success));
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }


        /// <summary>
        /// Gets the VMZ positions of the supplied barcodes.
        /// </summary>
        /// <param name="eventHandler">The event handler to attach tto the program's job.</param>
        /// <param name="statusChangeHandler">The status change handler to attach the program's job.</param>
        /// <param name="ids">Barcode array</param>
        /// <param name="jobId">The job's ID.</param>
        /// <returns>The error list in the case that something goes wrong.</returns>
        public ErrorList GetBarcodeVMZPosition(string[] ids, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetBarcodeVMZPosition(ids, new HAL.Client.HardwareJobSchedule()
            {
                Priority =
                    HAL.Client.HardwareJobPriority.Normal
            }, out job);
            LogHelper.Instance.Log(String.Format("KernelFunction result.Success| {0}", result.Success));
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the Trash command on the hardware service.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList Trash(String jobId)
        {
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetJob(jobId, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                result = job.Trash();
                if (!result.Success)
                {
                    result.Errors.AddToLocalErrorList(resultErrors);
                }
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the Resume command on the hardware service.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList Resume(String jobId)
        {
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetJob(jobId, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                result = job.Resume();
                if (!result.Success)
                {
                    result.Errors.AddToLocalErrorList(resultErrors);
                }
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the Suspend command on the hardware service.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList Suspend(String jobId)
        {
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetJob(jobId, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                result = job.Suspend();
                if (!result.Success)
                {
                    result.Errors.AddToLocalErrorList(resultErrors);
                }
            }
            return resultErrors;
        }

        /// <summary>
        /// Invokes the Terminate command on the hardware service.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList Terminate(String jobId)
        {
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetJob(jobId, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                result = job.Terminate();
                if (!result.Success)
                {
                    result.Errors.AddToLocalErrorList(resultErrors);
                }
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the ResumeAll opertion of the hardware service.
        /// </summary>
        public ErrorList ResumeAll()
        {
            var result = new ErrorList();
            HardwareCommandResult resumeAllResult = Service.ResumeAll();
            if (!resumeAllResult.Success)
            {
                resumeAllResult.Errors.AddToLocalErrorList(result);
            }

            return result;
        }

        /// <summary>
        /// Invokes the SuspendAll opertion of the hardware service.
        /// </summary>
        public ErrorList SuspendAll()
        {
            var result = new ErrorList();
            HardwareCommandResult suspendRequestResult = Service.SuspendAll();
            if (!suspendRequestResult.Success)
            {
                suspendRequestResult.Errors.AddToLocalErrorList(result);
            }

            return result;
        }


        /// <summary>
        /// Invokes the GetResults command on the hardware service's job instance.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        /// <param name="hardwareResults">The results.</param>
        /// <returns>An empty list if the command was successful, otherwise the details of the error.</returns>
        public ErrorList GetProgramResults(String jobId,
                                                          out ReadOnlyCollection<IHardwareResult> hardwareResults)
        {
            // hardwareResults is an empty collection, never null, whenever an error is returned.
            hardwareResults = new List<IHardwareResult>().AsReadOnly();
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetJob(jobId, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                ProgramResult[] programResults;
                result = job.GetResults(out programResults);
                if (!result.Success)
                {
                    result.Errors.AddToLocalErrorList(resultErrors);
                }
                else
                {
                    var list = new List<IHardwareResult>();
                    foreach (ProgramResult programResult in programResults)
                    {
                        // ItemID defaults to the barcode, or UNKNOWN when there is none; empty,
                        // unknown and UNDEFINED raw results then override it in that order.
                        String item = programResult.ItemID != null && programResult.ItemID.Barcode != null
                                          ? programResult.ItemID.Barcode
                                          : "UNKNOWN";
                        if (programResult.ItemID != null && programResult.ItemID.IsEmpty())
                        {
                            item = "EMPTY";
                        }
                        else if (programResult.ItemID != null && programResult.ItemID.IsUnknown())
                        {
                            item = "UNKNOWN";
                        }
                        else if (programResult.ItemID != null && programResult.ItemID.RawResult == "UNDEFINED")
                        {
                            item = "UNDEFINED";
                        }

                        // A missing previous item is reported as NONE, distinct from EMPTY and
                        // UNKNOWN.
                        String previousItem = programResult.PreviousItem != null
                                                  ? programResult.PreviousItem.Barcode
                                                  : "NONE";
                        if (programResult.PreviousItem != null && programResult.PreviousItem.IsEmpty())
                        {
                            previousItem = "EMPTY";
                        }
                        else if (programResult.PreviousItem != null && programResult.PreviousItem.IsUnknown())
                        {
                            previousItem = "UNKNOWN";
                        }

                        list.Add(new HardwareResult()
                                     {
                                         ID = programResult.ID.ToString(),
                                         ItemID = item,
                                         Message = programResult.Message,
                                         Code = programResult.Code,
                                         Deck = programResult.Deck,
                                         Slot = programResult.Slot,
                                         MetaData = programResult.ItemID == null ? null : programResult.ItemID.Metadata,
                                         Timestamp = programResult.TimeStamp.ToString(),
                                         PreviousItem = previousItem,
                                         ReturnTime =
                                             programResult.ReturnTime == null
                                                 ? "NONE"
                                                 : programResult.ReturnTime.ToString()
                                     });
                    }
                    hardwareResults = list.AsReadOnly();
                }
            }

            return resultErrors;
        }

        /// <summary>
        /// Invokes the GetJobErrors function on the hardware service.
        /// </summary>
        /// <param name="jobId">The id of the job.</param>
        /// <param name="errors">A collection of errors that oocurred during the job's execution.</param>
        /// <returns>A descriptor of error(s), if it occurs.</returns>
        public ErrorList GetJobErrors(String jobId, out ErrorList errors)
        {
            var resultErrors = new ErrorList();
            // errors holds the job's own execution errors, while the returned list reports only
            // failures in fetching them.
            errors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.GetJob(jobId, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                Brarito.HAL.Core.ErrorList halErrors;
                result = job.GetErrors(out halErrors);
                if (!result.Success)
                {
                    result.Errors.AddToLocalErrorList(resultErrors);
                }
                else
                {
                    halErrors.AddToLocalErrorList(errors);
                }
            }
            return resultErrors;
        }


        public ErrorList ExecuteImmediate(String command, HardwareImmediateExecutionHandler eventHandler, Boolean clearStack)
        {
            var result = new ErrorList();

            // The command runs on a thread pool thread and this method always returns an empty
            // list; results reach the caller only through the queued callback.
            ThreadPool.QueueUserWorkItem(state =>
                                             {
                                                 try
                                                 {
                                                     // The increment happens inside the work item, so
                                                     // between queueing and start CanSwitch can still
                                                     // report true.
                                                     Interlocked.Increment(ref m_working);
                                                     HAL.Client.HardwareJob job;
                                                     HardwareCommandResult commandResult = Service.ExecuteImmediate(command, out job);
                                                     // The command still executes when no handler is
                                                     // given; only the callback is skipped, and the
                                                     // finally block still decrements m_working.
                                                     if (eventHandler == null)
                                                     {
                                                         return;
                                                     }

                                                     //
                                                     // The job can be null in the case that the script has no parameter.
                                                     //
                                                     var errorList = new List<String>();

                                                     commandResult.Errors.ForEach(error => errorList.Add(error.Description));
                                                     // An empty stack is reported when no job comes back;
                                                     // the stack is read before clearing so the callback
                                                     // gets the values left by the command.
                                                     Stack<String> stack = new Stack<string>();
                                                     if (job != null)
                                                     {
                                                         job.GetStack(out stack);
                                                         if (clearStack)
                                                         {
                                                             job.ClearStack();
                                                         }
                                                     }

                                                     var service = Core.ServiceLocator.Instance.GetService<ICallbackService>();
                                                     if (service != null)
                                                     {
                                                         service.EnqueueCallback(new HardwareImmediateExecutionCallback()
                                                         {
                                                             EventHandler = eventHandler,
                                                             Command = command,
                                                             Stack = stack,
                                                             Errors = errorList,
                                                             Success = commandResult.Success
                                                         });
                                                     }
                                                 }
                                                 finally
                                                 {
                                                     Interlocked.Decrement(ref m_working);
                                                 }
                                             });

            return result;
        }

        public ErrorList ExecuteServiceCommand(String command)
        {
            var resultErrors = new ErrorList();
            HardwareCommandResult result = Service.ExecuteServiceCommand(command);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }

            return resultErrors;
        }

        public ErrorList GetSchedulerStatus(out String status)
        {
            var resultErrors = new ErrorList();
            HardwareCommandResult result = Service.GetSchedulerStatus(out status);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }

            return resultErrors;
        }

        public ErrorList GetHardwareJobs(out ReadOnlyCollection<IHardwareJob> hardwareJobs)
        {
            // An empty collection is returned, not null, when the service reports no jobs or
            // fails.
            hardwareJobs = new List<IHardwareJob>().AsReadOnly();
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob[] jobs;
            HardwareCommandResult result = Service.GetJobs(out jobs);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                if (jobs == null || jobs.Length == 0)
                {
                    return resultErrors;
                }

                List<IHardwareJob> list = new List<IHardwareJob>();
                foreach (HAL.Client.HardwareJob job in jobs)
                {
                    list.Add(new HardwareJob()
                    {
                        ID = job.ID,
                        Label = job.Label,
                        StartTime = job.StartTime.HasValue ? job.StartTime.Value.ToString("MM/dd/yyyy hh:mm tt") : null,
                        ExecutionTime =
                            job.ExecutionTime.HasValue ? job.ExecutionTime.Value.ToString() : null,
                        ProgramName = job.ProgramName,
                        Status = job.Status.ToString(),
                        Priority = job.Priority.ToString()
                    });
                }

                hardwareJobs = list.AsReadOnly();
            }

            return resultErrors;
        }

        /// <summary>
        /// Suspends the active HAL jobs below normal priority.
        /// </summary>
        public ErrorList SuspendAllJobsForMaintenance()
        {
            ErrorList local = new ErrorList();
            // A second call while jobs are still recorded as suspended does nothing, so the first
            // suspended set is not overwritten before it is resumed.
            if (SuspendedMaintenanceModeJobs != null && SuspendedMaintenanceModeJobs.Length > 0)
            {
                //
                // We have already performed a suspend.
                // This would occur for the scenario where
                // a hardware operation is still running when
                // the calling functionality that initiates
                // maintenance mode is suspended.
                //
                return local;
            }

            // Only jobs below Normal priority are suspended; the array is filled directly by the
            // service and kept for the later resume.
            var result = Service.SuspendJobsBelowPriority(HAL.Client.HardwareJobPriority.Normal, out SuspendedMaintenanceModeJobs);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(local);
            }

            return local;
        }

        /// <summary>
        /// Returns an empty collection when nothing is recorded as suspended.
        /// </summary>
        public ErrorList GetSuspendedMaintenanceModeJobs(out ReadOnlyCollection<IHardwareJob> suspendedJobs)
        {
            ErrorList local = new ErrorList();
            List<IHardwareJob> list = new List<IHardwareJob>();
            if (SuspendedMaintenanceModeJobs != null)
            {
                foreach (HAL.Client.HardwareJob job in SuspendedMaintenanceModeJobs)
                {
                    list.Add(new Proxy.HardwareJob()
                                   {
                                       ID = job.ID,
                                       Label = job.Label,
                                       StartTime = job.StartTime.HasValue ? job.StartTime.Value.ToString("MM/dd/yyyy hh:mm tt") : null,
                                       ExecutionTime =
                                           job.ExecutionTime.HasValue ? job.ExecutionTime.Value.ToString() : null,
                                       ProgramName = job.ProgramName,
                                       Status = job.Status.ToString(),
                                       Priority = job.Priority.ToString()
                                   });
                }
            }

            suspendedJobs = list.AsReadOnly();
            return local;
        }

        /// <summary>
        /// Resumes all suspended maintenance mode jobs.
        /// </summary>
        public ErrorList ResumeAllMaintenanceSuspendedJobs()
        {
            ErrorList local = new ErrorList();
            if (SuspendedMaintenanceModeJobs == null || SuspendedMaintenanceModeJobs.Length == 0)
            {
                return local;
            }
            var result = Service.ResumeJobs(SuspendedMaintenanceModeJobs);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(local);
            }

            // The record is cleared even if resuming failed, so a failed resume is not retried by
            // a later call.
            SuspendedMaintenanceModeJobs = null;
            return local;
        }

        public ErrorList GetInitStatus(out String status)
        {
            var resultErrors = new ErrorList();
            HardwareCommandResult result = Service.GetInitStatus(out status);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }

            return resultErrors;
        }

        public ErrorList GetQuickReturnStatus(out String status)
        {
            var resultErrors = new ErrorList();
            HardwareCommandResult result = Service.GetQuickReturnStatus(out status);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }

            return resultErrors;

        }

        public ErrorList NotifyMaintModeState(Boolean goingIntoMM)
        {
            var resultErrors = new ErrorList();
            HardwareCommandResult result = Service.NotifyMaintModeState(goingIntoMM);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }

            return resultErrors;
        }

        public ErrorList ReadFraudDisc(HardwareEventHandler eventHandler,
                                                     HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.ReadFraudDisc(new HAL.Client.HardwareJobSchedule()
            {
                Priority = HAL.Client.HardwareJobPriority.High
            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }

            return resultErrors;
        }

        public ErrorList PrepForRedeploy(string[] decksToChange,HardwareEventHandler eventHandler,
                                                     HardwareStatusChangeHandler statusChangeHandler, out String jobId)
        {
            jobId = null;
            var resultErrors = new ErrorList();
            if (decksToChange.Length == 0)
            {
                resultErrors.Add(Error.NewError("H004", "PrepForRedeploy requires at least one deck in the list.", "Correct the values provided so that at least one deck is provided."));
                return resultErrors;
            }
            HAL.Client.HardwareJob job;
            HardwareCommandResult result = Service.PrepForRedeploy(decksToChange, new HAL.Client.HardwareJobSchedule()
            {
                Priority = HAL.Client.HardwareJobPriority.Normal
            }, out job);
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }
            else
            {
                jobId = ConfigureJob(job, eventHandler, statusChangeHandler, resultErrors);
            }
            return resultErrors;


        }

        /// <summary>
        /// Compiles the script which is supplied.
        /// </summary>
        /// <param name="path">The path of the script file on the disk.</param>
        /// <returns>An error list containing error resulting from the operation.</returns>
        public ErrorList Compile(String path, String name)
        {
            var resultErrors = new ErrorList();
            // The path is passed as a verbatim string so backslashes are not treated as escapes by
            // the command parser.
            HardwareCommandResult result = Service.ExecuteServiceCommand(String.Format("PROGRAM compile path: @'{0}' name: '{1}' requires-client-connection: false", path, name));
            if (!result.Success)
            {
                result.Errors.AddToLocalErrorList(resultErrors);
            }

            return resultErrors;
        }

        #endregion IHardwareService Members

        #region Protocol properties

        /// <summary>
        /// Reads the URL of the hardware service from the store.
        /// </summary>
        public String Url
        {
            get
            {
                var store = Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Falls back to the local default URL when the setting is absent.
                return store.GetValue("Remote Services\\Store Services", "HardwareServiceURL",
                                      DefaultHardwareServiceUrl);
            }
            set
            {
                var store = Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Store Services", "HardwareServiceURL", value);
                // Setting the URL rebuilds the client and drops every tracked job.
                Reset();
            }
        }

        /// <summary>
        /// The connection timeout.
        /// </summary>
        public Int32 Timeout
        {
            get
            {
                var store = Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return store.GetValue("Remote Services\\Store Services", "HardwareServiceTimeout",
                                      DefaultHardwareServiceTimeout);
            }
            set
            {
                var store = Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Store Services", "HardwareServiceTimeout", value);
                // Changing the timeout also triggers a full Reset, disconnecting all tracked jobs,
                // even though Reset itself does not read Timeout.
                Reset();
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Configure the event handling and start locally executing the job on the service.
        /// </summary>
        /// <param name="job">The harware job instance.</param>
        /// <param name="eventHandler">The event handling callback.</param>
        /// <param name="errors">The list of errors which will be updated by invoking this function.</param>
        /// <returns>The id of the hardware job.</returns>
        internal String ConfigureJob(HAL.Client.HardwareJob job, HardwareEventHandler eventHandler,
                                    HardwareStatusChangeHandler statusChangeHandler, ErrorList errors)
        {
            // The job is tracked before its handlers are attached so that Reset and CanSwitch see
            // it; a terminal status change removes it again, so a job that never reaches
            // Cancelled, Completed, Failed or Succeeded stays in this list until the next Reset.
            lock (m_activeJobs)
                m_activeJobs.Add(job);
            job.EventRaised += (j, timeStamp, message) =>
                                   {
                                       // Exceptions are caught and logged here because they would
                                       // otherwise escape into the HAL client's event thread.
                                       try
                                       {
                                           var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
                                           if (eventHandler != null && callbackService != null)
                                           {
                                               switch (message)
                                               {
                                                   // ReturnEnd and DisableCancel are invoked
                                                   // synchronously on the raising thread instead of
                                                   // being queued, so the handler sees them immediately
                                                   // rather than behind any callbacks already waiting
                                                   // in the callback queue.
                                                   case "ReturnEnd":
                                                   case "DisableCancel":
                                                       new HardwareEventCallback()
                                                           {
                                                               EventHandler = eventHandler,
                                                               TimeStamp = timeStamp.ToString(),
                                                               JobId = j.ID,
                                                               Message = message
                                                           }.Invoke();
                                                       break;
                                                   default:
                                                       callbackService.EnqueueCallback(new HardwareEventCallback()
                                                           {
                                                               EventHandler = eventHandler,
                                                               TimeStamp = timeStamp.ToString(),
                                                               JobId = j.ID,
                                                               Message = message
                                                           });
                                                       break;
                                               }
                                           }
                                       }
                                       catch (Exception e)
                                       {
                                           LogHelper.Instance.Log("An unhandled exception was raised in job.EventRaised handler.",e);
                                       }
                                   };
            job.StatusChanged += (j, jobStatus) =>
                                     {
                                         try
                                         {
                                             var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
                                             // The status callback is queued before the
                                             // terminal-status cleanup below, so the handler still
                                             // receives the final status of a job that is about to
                                             // be disconnected.
                                             if (statusChangeHandler != null && callbackService != null)
                                             {
                                                 callbackService.EnqueueCallback(
                                                     new HardwareStatusChangeCallback()
                                                         {
                                                             EventHandler = statusChangeHandler,
                                                             JobId = j.ID,
                                                             Status = jobStatus.ToString()
                                                         });

                                             }
                                             // Only the four terminal states disconnect and
                                             // untrack the job; Running, Queued, Waiting and other
                                             // states keep the connection open for further events.
                                             switch (jobStatus)
                                             {
                                                 case HAL.Client.HardwareJobStatus.Cancelled:
                                                 case HAL.Client.HardwareJobStatus.Completed:
                                                 case HAL.Client.HardwareJobStatus.Failed:
                                                 case HAL.Client.HardwareJobStatus.Succeeded:
                                                     {
                                                         LogHelper.Instance.Log("Disconnect from job '{0}', removing from active job list.", j.ID);
                                                         j.Disconnect();
                                                         lock (m_activeJobs)
                                                             m_activeJobs.Remove(j);
                                                         break;
                                                     }
                                             }
                                        }
                                         catch (Exception e)
                                         {
                                             LogHelper.Instance.Log("An unhandled exception was raised in job.StatusChanged handler.", e);
                                         }
                                     };

            // The stack is read only for logging; a failure is recorded in the error list but the
            // job is still connected and resumed.
            Stack<String> stack;
            HardwareCommandResult getStackResult = job.GetStack(out stack);
            if (!getStackResult.Success)
            {
                getStackResult.Errors.AddToLocalErrorList(errors);
                LogHelper.Instance.Log("The call to HAL's GetStack failed.");
            }
            else
            {
                LogHelper.Instance.Log("HAL stack for job: {0}, script: {1}", job.ID, job.ProgramName);
                foreach (String item in stack)
                {
                    LogHelper.Instance.Log("...{0}", item);
                }
                if (stack.Count == 0)
                {
                    LogHelper.Instance.Log("...The HAL stack is empty for this job.");
                }
            }

            // Connect comes after both handlers are attached so no event raised during connection
            // is missed.
            var connectResult = job.Connect();
            if (!connectResult.Success)
            {
                connectResult.Errors.AddToLocalErrorList(errors);
            }

            // Resume is attempted even if Connect failed, and the job id is returned either way,
            // so a caller can get a non-null id together with errors.
            var resumeResult = job.Resume();
            if (!resumeResult.Success)
            {
                resumeResult.Errors.AddToLocalErrorList(errors);
            }

            // The id returned is the HAL job id that Trash, Resume, Suspend, Terminate,
            // GetProgramResults and GetJobErrors look up again through Service.GetJob.
            return job.ID;
        }

        #endregion internal methods
    }
}
