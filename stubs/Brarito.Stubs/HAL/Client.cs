// Stand-in for the HAL's Brarito.HAL.Client library: the service client, its jobs and helpers, talking to the simulated machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Brarito.HAL.Core;
using Brarito.IPC.Framework;

namespace Brarito.HAL.Client
{
    public enum HardwareJobPriority
    {
        Idle,
        Lowest,
        Low,
        Normal,
        High,
        Highest
    }

    public enum HardwareJobStatus
    {
        Created,
        Waiting,
        Queued,
        Running,
        Suspended,
        Cancelled,
        Completed,
        Failed,
        Succeeded
    }

    public class HardwareJobSchedule
    {
        public HardwareJobPriority Priority { get; set; }
        public DateTime? StartTime { get; set; }
    }

    public class Location
    {
        public int Deck { get; set; }
        public int Slot { get; set; }
    }

    public delegate void HardwareJobEventRaised(HardwareJob job, DateTime timeStamp, string message);

    public delegate void HardwareJobStatusChanged(HardwareJob job, HardwareJobStatus status);

    /// <summary>
    /// A client's handle on a HAL job. New jobs are held until pended or resumed; events reach the
    /// handle only while it is connected.
    /// </summary>
    public class HardwareJob
    {
        private readonly SimMachine m_machine;
        private readonly SimJob m_job;
        private bool m_connected;

        internal HardwareJob(SimMachine machine, SimJob job)
        {
            m_machine = machine;
            m_job = job;
        }

        public event HardwareJobEventRaised EventRaised;
        public event HardwareJobStatusChanged StatusChanged;

        public string ID { get { return m_job.Id; } }
        public string ProgramName { get { return m_job.Program; } }
        public string Label { get { return m_job.Label; } }
        public HardwareJobStatus Status { get { return m_job.Status; } }
        public HardwareJobPriority Priority { get { return m_job.Priority; } }
        public DateTime? StartTime { get { return m_job.StartTime; } }
        public DateTime? ExecutionTime { get { return m_job.ExecutionTime; } }

        internal SimJob Job
        {
            get { return m_job; }
        }

        public HardwareCommandResult Connect()
        {
            if (!m_connected)
            {
                m_connected = true;
                m_job.EventRaised += OnEvent;
                m_job.StatusChanged += OnStatus;
            }
            return new HardwareCommandResult();
        }

        public HardwareCommandResult Disconnect()
        {
            m_connected = false;
            m_job.EventRaised -= OnEvent;
            m_job.StatusChanged -= OnStatus;
            return new HardwareCommandResult();
        }

        private void OnEvent(DateTime timeStamp, string message)
        {
            var handler = EventRaised;
            if (handler != null) handler(this, timeStamp, message);
        }

        private void OnStatus(HardwareJobStatus status)
        {
            var handler = StatusChanged;
            if (handler != null) handler(this, status);
        }

        /// <summary>Pushes a value onto the job's stack; the items of an array are pushed one by one, in order.</summary>
        public HardwareCommandResult Push(object value)
        {
            var result = Act(null);
            if (!result.Success) return result;
            lock (m_machine.Lock)
            {
                var items = value is IEnumerable && !(value is string) ? ((IEnumerable)value).Cast<object>() : new[] { value };
                foreach (var item in items)
                    m_job.Stack.Push(Convert.ToString(item, CultureInfo.InvariantCulture) ?? string.Empty);
            }
            return result;
        }

        public HardwareCommandResult SetLabel(string label)
        {
            m_job.Label = label;
            return new HardwareCommandResult();
        }

        public HardwareCommandResult GetStack(out Stack<string> stack)
        {
            lock (m_machine.Lock) stack = new Stack<string>(m_job.Stack.Reverse());
            return new HardwareCommandResult();
        }

        public HardwareCommandResult ClearStack()
        {
            lock (m_machine.Lock) m_job.Stack.Clear();
            return new HardwareCommandResult();
        }

        public HardwareCommandResult GetResults(out ProgramResult[] results)
        {
            lock (m_machine.Lock) results = m_job.Results.ToArray();
            return new HardwareCommandResult();
        }

        public HardwareCommandResult GetErrors(out ErrorList errors)
        {
            errors = new ErrorList();
            lock (m_machine.Lock) errors.AddRange(m_job.Errors);
            return new HardwareCommandResult();
        }

        public HardwareCommandResult Pend() { return Act(m_machine.Pend); }
        public HardwareCommandResult Resume() { return Act(m_machine.Resume); }
        public HardwareCommandResult Suspend() { return Act(m_machine.Suspend); }
        public HardwareCommandResult Terminate() { return Act((j, r) => m_machine.Terminate(j)); }
        public HardwareCommandResult Trash() { return Act((j, r) => m_machine.Trash(j)); }

        private HardwareCommandResult Act(Action<SimJob, HardwareCommandResult> action)
        {
            var result = new HardwareCommandResult();
            if (m_job.Trashed)
                result.Errors.Add(Error.NewError("J003", string.Format("Job {0} was trashed.", m_job.Id), null));
            else if (action != null)
                action(m_job, result);
            return result;
        }
    }

    /// <summary>
    /// The HAL service client. Every operation schedules a held job of the program of that name, its
    /// arguments pushed on the job's stack (each deck/slot pair as slot then deck, each list followed by its count).
    /// </summary>
    public class HardwareService
    {
        private readonly IPCProtocol m_protocol;
        private readonly SimMachine m_machine;

        internal SimMachine Machine
        {
            get { return m_machine; }
        }

        public HardwareService(IPCProtocol protocol)
        {
            m_protocol = protocol;
            m_machine = SimMachine.Connect(protocol);
        }

        private HardwareCommandResult Connected()
        {
            var result = new HardwareCommandResult();
            if (m_machine == null)
                result.Errors.Add(Error.NewError("C001", string.Format("No HAL service answers at {0}.", m_protocol),
                                                 "Point the hardware service URL at the HAL."));
            return result;
        }

        private HardwareCommandResult Schedule(string program, string label, HardwareJobSchedule schedule, out HardwareJob job, params object[] stack)
        {
            job = null;
            var result = Connected();
            if (!result.Success) return result;
            var simJob = m_machine.Create(program, label, schedule, result);
            if (simJob == null) return result;
            job = new HardwareJob(m_machine, simJob);
            foreach (var value in stack) job.Push(value);
            return result;
        }

        private static object[] List(ICollection<string> values)
        {
            return new object[] { values, values.Count };
        }

        private static object[] Locations(IList<Location> locations)
        {
            return locations.SelectMany(l => new object[] { l.Slot, l.Deck }).Concat(new object[] { locations.Count }).ToArray();
        }

        public HardwareCommandResult ScheduleJob(string programName, string label, bool enableDebugging, HardwareJobSchedule schedule, out HardwareJob job)
        {
            return Schedule(programName, label, schedule, out job);
        }

        public HardwareCommandResult Init(HardwareJobSchedule s, out HardwareJob job) { return Schedule("init", null, s, out job); }
        public HardwareCommandResult CheckPicker(HardwareJobSchedule s, out HardwareJob job) { return Schedule("check-picker", null, s, out job); }
        public HardwareCommandResult Vend(string[] barcodes, HardwareJobSchedule s, out HardwareJob job) { return Schedule("vend", null, s, out job, List(barcodes)); }
        public HardwareCommandResult Vend(List<Location> locations, HardwareJobSchedule s, out HardwareJob job) { return Schedule("vend-locations", null, s, out job, Locations(locations)); }
        public HardwareCommandResult PreposVend(HardwareJobSchedule s, string[] barcodes, out HardwareJob job) { return Schedule("preposvend", null, s, out job, List(barcodes)); }
        public HardwareCommandResult VendUnknown(int deck, int slot, HardwareJobSchedule s, out HardwareJob job) { return Schedule("vend-unknown", null, s, out job, slot, deck); }
        public HardwareCommandResult ResetLocations(List<Location> locations, HardwareJobSchedule s, out HardwareJob job) { return Schedule("reset-locations", null, s, out job, Locations(locations)); }
        public HardwareCommandResult Return(HardwareJobSchedule s, out HardwareJob job) { return Schedule("return", null, s, out job); }
        public HardwareCommandResult ReturnUnknown(HardwareJobSchedule s, string returnTime, out HardwareJob job) { return Schedule("return-unknown", null, s, out job, returnTime); }
        public HardwareCommandResult SoftSync(HardwareJobSchedule s, out HardwareJob job) { return Schedule("soft-sync", null, s, out job); }
        public HardwareCommandResult HardSync(SyncRange range, HardwareJobSchedule s, out HardwareJob job)
        {
            return Schedule("hard-sync", null, s, out job, range.Slots.End, range.Slots.Start, range.EndDeck, range.StartDeck);
        }
        public HardwareCommandResult GetMachineInfo(HardwareJobSchedule s, out HardwareJob job) { return Schedule("get-machine-info", null, s, out job); }
        public HardwareCommandResult GetHardwareStatus(HardwareJobSchedule s, out HardwareJob job) { return Schedule("get-hardware-status", null, s, out job); }
        public HardwareCommandResult QlmUnload(HardwareJobSchedule s, out HardwareJob job) { return Schedule("qlm-unload", null, s, out job); }
        public HardwareCommandResult Thin(string[] barcodes, HardwareJobSchedule s, out HardwareJob job) { return Schedule("thin", null, s, out job, List(barcodes)); }
        public HardwareCommandResult QlmUnloadAndThin(string[] barcodes, HardwareJobSchedule s, out HardwareJob job) { return Schedule("qlm-unload-and-thin", null, s, out job, List(barcodes)); }
        public HardwareCommandResult ThinVMZ(string[] toBin, string[] toVmz, HardwareJobSchedule s, out HardwareJob job) { return ThinVMZ(toBin, new string[0], toVmz, s, out job); }
        public HardwareCommandResult ThinVMZ(string[] toBin, string[] rebalance, string[] toVmz, HardwareJobSchedule s, out HardwareJob job)
        {
            return Schedule("thin-vmz", null, s, out job, List(toBin).Concat(List(rebalance)).Concat(List(toVmz)).ToArray());
        }
        public HardwareCommandResult GetBarcodesInBin(HardwareJobSchedule s, out HardwareJob job) { return Schedule("get-barcodes-in-bin", null, s, out job); }
        public HardwareCommandResult VMZRemovedThins(HardwareJobSchedule s, out HardwareJob job) { return Schedule("vmz-removed-thins", null, s, out job); }
        public HardwareCommandResult GetNonThinsInVMZ(HardwareJobSchedule s, out HardwareJob job) { return Schedule("get-nonthins-in-vmz", null, s, out job); }
        public HardwareCommandResult VMZMerchSummary(HardwareJobSchedule s, out HardwareJob job) { return Schedule("vmz-merch-summary", null, s, out job); }
        public HardwareCommandResult FileMarkerDisk(int deck, int slot, HardwareJobSchedule s, out HardwareJob job) { return Schedule("file-marker-disk", null, s, out job, slot, deck); }
        public HardwareCommandResult ClearMerchStatus(string[] barcodes, HardwareJobSchedule s, out HardwareJob job) { return Schedule("clear-merch-status", null, s, out job, List(barcodes)); }
        public HardwareCommandResult GetBarcodeVMZPosition(string[] barcodes, HardwareJobSchedule s, out HardwareJob job) { return Schedule("get-barcode-vmz-position", null, s, out job, List(barcodes)); }
        public HardwareCommandResult ReadFraudDisc(HardwareJobSchedule s, out HardwareJob job) { return Schedule("read-fraud-disc", null, s, out job); }
        public HardwareCommandResult PrepForRedeploy(string[] decks, HardwareJobSchedule s, out HardwareJob job) { return Schedule("prep-for-redeploy", null, s, out job, List(decks)); }

        public HardwareCommandResult GetJob(string id, out HardwareJob job)
        {
            job = null;
            var result = Connected();
            if (!result.Success) return result;
            var simJob = m_machine.Find(id);
            if (simJob == null)
                result.Errors.Add(Error.NewError("J004", string.Format("No job has the ID '{0}'.", id), null));
            else
                job = new HardwareJob(m_machine, simJob);
            return result;
        }

        public HardwareCommandResult TrashJob(string id)
        {
            HardwareJob job;
            var result = GetJob(id, out job);
            return result.Success ? job.Trash() : result;
        }

        public HardwareCommandResult GetJobs(out HardwareJob[] jobs)
        {
            var result = Connected();
            jobs = result.Success ? m_machine.Jobs().Select(j => new HardwareJob(m_machine, j)).ToArray() : new HardwareJob[0];
            return result;
        }

        public HardwareCommandResult SuspendAll()
        {
            HardwareJob[] suspended;
            return SuspendJobsBelowPriority((HardwareJobPriority)int.MaxValue, out suspended);
        }

        public HardwareCommandResult ResumeAll()
        {
            HardwareJob[] jobs;
            var result = GetJobs(out jobs);
            return result.Success ? ResumeJobs(jobs.Where(j => j.Status == HardwareJobStatus.Suspended).ToArray()) : result;
        }

        /// <summary>Suspends the queued, waiting and running jobs of lower priority, and gives them.</summary>
        public HardwareCommandResult SuspendJobsBelowPriority(HardwareJobPriority priority, out HardwareJob[] suspended)
        {
            HardwareJob[] jobs;
            var result = GetJobs(out jobs);
            suspended = jobs.Where(j => j.Priority < priority && (j.Status == HardwareJobStatus.Queued || j.Status == HardwareJobStatus.Waiting
                                                                 || j.Status == HardwareJobStatus.Running)).ToArray();
            foreach (var job in suspended) result.Errors.AddRange(job.Suspend().Errors);
            return result;
        }

        public HardwareCommandResult ResumeJobs(HardwareJob[] jobs)
        {
            var result = Connected();
            foreach (var job in jobs) result.Errors.AddRange(job.Resume().Errors);
            return result;
        }

        /// <summary>Gives the ID of the running job, or Idle.</summary>
        public HardwareCommandResult GetSchedulerStatus(out string status)
        {
            var result = Connected();
            status = result.Success ? m_machine.SchedulerStatus() : null;
            return result;
        }

        public HardwareCommandResult GetInitStatus(out string status)
        {
            var result = Connected();
            status = result.Success ? m_machine.InitStatus : null;
            return result;
        }

        /// <summary>Busy while a return is queued or running, else Ready.</summary>
        public HardwareCommandResult GetQuickReturnStatus(out string status)
        {
            var result = Connected();
            status = !result.Success ? null
                : m_machine.Jobs().Any(j => j.Program.StartsWith("return", StringComparison.OrdinalIgnoreCase)
                                            && (j.Status == HardwareJobStatus.Queued || j.Status == HardwareJobStatus.Running)) ? "Busy" : "Ready";
            return result;
        }

        public HardwareCommandResult NotifyMaintModeState(bool goingIntoMaintenanceMode)
        {
            var result = Connected();
            if (result.Success) m_machine.MaintenanceMode = goingIntoMaintenanceMode;
            return result;
        }

        public HardwareCommandResult GetPrograms()
        {
            var result = Connected();
            if (result.Success) result.CommandMessages.AddRange(m_machine.ProgramNames());
            return result;
        }

        public HardwareCommandResult CompileProgram(string path, string name, bool requiresClientConnection)
        {
            var result = Connected();
            if (result.Success) m_machine.Compile(path, name, result);
            return result;
        }

        /// <summary>Runs instructions (separated by ';') at once; the job handed back holds what they left on the stack.</summary>
        public HardwareCommandResult ExecuteImmediate(string command, out HardwareJob job)
        {
            job = null;
            var result = Connected();
            if (!result.Success) return result;
            var simJob = m_machine.Immediate(command, result);
            if (simJob != null) job = new HardwareJob(m_machine, simJob);
            return result;
        }

        /// <summary>
        /// Service commands: PROGRAM list, PROGRAM compile path: @'file' name: 'name' [requires-client-connection: bool],
        /// PROGRAM remove name: 'name'.
        /// </summary>
        public HardwareCommandResult ExecuteServiceCommand(string command)
        {
            var result = Connected();
            if (!result.Success) return result;
            var verb = Regex.Match(command, @"^\s*PROGRAM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value.ToLowerInvariant();
            var path = Regex.Match(command, @"path:\s*@?'([^']*)'").Groups[1].Value;
            var name = Regex.Match(command, @"name:\s*'([^']*)'").Groups[1].Value;
            if (verb == "list")
                result.CommandMessages.AddRange(m_machine.ProgramNames());
            else if (verb == "compile" && path.Length > 0 && name.Length > 0)
                m_machine.Compile(path, name, result);
            else if (verb == "remove" && name.Length > 0)
                m_machine.RemoveProgram(name, result);
            else
                result.Errors.Add(Error.NewError("C002", string.Format("Unknown service command: {0}", command), null));
            return result;
        }
    }

    public class ClientHelper
    {
        /// <summary>
        /// Pends a held job and waits for it to end; false when there is no job or it can't be pended.
        /// </summary>
        public bool WaitForJob(HardwareJob job, out HardwareJobStatus status)
        {
            status = HardwareJobStatus.Created;
            if (job == null || (job.Status == HardwareJobStatus.Created && !job.Pend().Success))
                return false;
            while (!SimMachine.IsTerminal(status = job.Status))
                Thread.Sleep(50);
            return true;
        }
    }

    /// <summary>The barcode read off the disc in the picker, through the HAL's SCAN instruction.</summary>
    public class ReadBarcodeResult
    {
        public int Count { get; private set; }
        public string Barcode { get; private set; }
        public TimeSpan ScanTime { get; private set; }
        public bool IsDuplicate { get; private set; }

        /// <summary>
        /// Scans the picker's disc; Count is 1 when a barcode was read, and IsDuplicate tells that a slot
        /// already holds a disc with that barcode.
        /// </summary>
        public static ReadBarcodeResult ReadBarcodeOfDiskInPicker(HardwareService service)
        {
            var read = new ReadBarcodeResult { Barcode = "EMPTY" };
            var watch = Stopwatch.StartNew();
            HardwareJob job;
            var result = service.ExecuteImmediate("SCAN", out job);
            read.ScanTime = watch.Elapsed;
            Stack<string> stack;
            if (!result.Success || !job.GetStack(out stack).Success || stack.Count == 0)
            {
                read.Barcode = "ERROR";
                return read;
            }
            read.Barcode = stack.Pop();
            if (read.Barcode == "EMPTY" || read.Barcode == "UNKNOWN") return read;
            read.Count = 1;
            var machine = service.Machine;
            lock (machine.Lock)
                read.IsDuplicate = new Run(machine, job.Job).Find(read.Barcode) != null;
            return read;
        }
    }
}
