// Stand-in for the HAL service and its robot: a simulated machine (decks of slots holding barcodes, a
// picker, a door, a bin) read from HAL/machine.txt, with a job scheduler, the named programs and a small
// compiled program language. It runs inside the client's process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Brarito.HAL.Core;
using Brarito.IPC.Framework;

namespace Brarito.HAL.Client
{
    internal class HardwareFault : Exception
    {
        public HardwareFault(string message) : base(message)
        {
        }
    }

    internal class JobCancelled : Exception
    {
    }

    internal class SimJob
    {
        public string Id;
        public string Program;
        public string Label;
        public HardwareJobPriority Priority;
        public DateTime? StartTime;
        public DateTime? ExecutionTime;
        public DateTime Created = DateTime.Now;
        public HardwareJobStatus Status = HardwareJobStatus.Created;
        public HardwareJobStatus ResumeTo;
        public bool TerminateRequested;
        public bool Trashed;
        public readonly Stack<string> Stack = new Stack<string>();
        public readonly List<ProgramResult> Results = new List<ProgramResult>();
        public readonly ErrorList Errors = new ErrorList();
        public event Action<DateTime, string> EventRaised;
        public event Action<HardwareJobStatus> StatusChanged;

        public bool IsEnded
        {
            get { return SimMachine.IsTerminal(Status); }
        }

        public void RaiseEvent(string message)
        {
            var handler = EventRaised;
            if (handler != null) handler(DateTime.Now, message);
        }

        public void RaiseStatus(HardwareJobStatus status)
        {
            var handler = StatusChanged;
            if (handler != null) handler(status);
        }
    }

    internal class Slot
    {
        public string Disc;     // barcode of the disc in the slot, "?" for an unreadable label, null when empty
        public bool Unknown;    // the HAL has not read this slot since it was reset
    }

    /// <summary>
    /// The simulated HAL. One machine answers at the URL named in its file (HAL/machine.txt beside this
    /// assembly, or the file HAL_MACHINE_FILE names), for every client in the process.
    /// Jobs are created held; Pend or Resume queues them, and one worker runs the queued job of highest
    /// priority (then earliest start time) whose start time has come. Each move of the robot takes step-ms.
    /// </summary>
    internal class SimMachine
    {
        private static readonly List<SimMachine> s_machines = new List<SimMachine>();

        private readonly object m_lock = new object();
        private readonly object m_events = new object();
        private readonly List<SimJob> m_jobs = new List<SimJob>();
        private readonly Dictionary<string, Action<Run>> m_builtins = new Dictionary<string, Action<Run>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<string[]>> m_compiled = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);
        private int m_nextJob;
        private int m_nextResult;
        private SimJob m_running;

        internal IPCProtocol Url;
        internal string Model = "SIM";
        internal int Decks, Slots, QlmDeck, VmzDeck, StepMs;
        internal Slot[,] Inventory;
        internal string Picker, Door;
        internal int PickerDeck = 1, PickerSlot = 1;
        internal readonly List<string> Bin = new List<string>();
        internal readonly List<string> Merch = new List<string>();
        internal string InitStatus = "NotInitialized";
        internal bool MaintenanceMode;

        /// <summary>The machine that answers at the URL, or null when nothing does.</summary>
        public static SimMachine Connect(IPCProtocol url)
        {
            lock (s_machines)
            {
                if (s_machines.Count == 0)
                    s_machines.Add(Load(Environment.GetEnvironmentVariable("HAL_MACHINE_FILE")
                                        ?? Path.Combine(Path.GetDirectoryName(new Uri(typeof(SimMachine).Assembly.CodeBase).LocalPath), "HAL", "machine.txt")));
                return s_machines.FirstOrDefault(m => Matches(m.Url, url));
            }
        }

        private static bool Matches(IPCProtocol a, IPCProtocol b)
        {
            Func<string, string> host = h => h == "localhost" ? "127.0.0.1" : h;
            return string.Equals(a.Scheme, b.Scheme, StringComparison.OrdinalIgnoreCase) && a.Port == b.Port && host(a.Host) == host(b.Host);
        }

        private static SimMachine Load(string path)
        {
            var m = new SimMachine();
            var slots = new List<string[]>();
            foreach (var raw in File.ReadAllLines(path))
            {
                var t = raw.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length < 2 || t[0].StartsWith("#")) continue;
                switch (t[0])
                {
                    case "url": m.Url = IPCProtocol.Parse(t[1]); break;
                    case "model": m.Model = t[1]; break;
                    case "decks": m.Decks = int.Parse(t[1]); break;
                    case "slots": m.Slots = int.Parse(t[1]); break;
                    case "qlm": m.QlmDeck = int.Parse(t[1]); break;
                    case "vmz": m.VmzDeck = int.Parse(t[1]); break;
                    case "step-ms": m.StepMs = int.Parse(t[1]); break;
                    case "door": m.Door = t[1]; break;
                    case "picker": m.Picker = t[1]; break;
                    case "bin": m.Bin.Add(t[1]); break;
                    case "merch": m.Merch.Add(t[1]); break;
                    case "slot": slots.Add(t); break;
                }
            }
            m.Inventory = new Slot[m.Decks + 1, m.Slots + 1];
            for (int d = 1; d <= m.Decks; d++)
                for (int s = 1; s <= m.Slots; s++)
                    m.Inventory[d, s] = new Slot();
            foreach (var t in slots)
                m.Inventory[int.Parse(t[1]), int.Parse(t[2])].Disc = t[3];
            Programs.AddBuiltins(m.m_builtins);
            new Thread(m.Work) { IsBackground = true, Name = "HAL scheduler" }.Start();
            return m;
        }

        internal static bool IsTerminal(HardwareJobStatus s)
        {
            return s == HardwareJobStatus.Cancelled || s == HardwareJobStatus.Completed || s == HardwareJobStatus.Failed || s == HardwareJobStatus.Succeeded;
        }

        internal object Lock
        {
            get { return m_lock; }
        }

        #region Jobs

        public SimJob Create(string program, string label, HardwareJobSchedule schedule, HardwareCommandResult result)
        {
            lock (m_lock)
            {
                if (!m_builtins.ContainsKey(program) && !m_compiled.ContainsKey(program))
                {
                    result.Errors.Add(Error.NewError("J001", string.Format("The program '{0}' is not installed.", program), "Compile the program first."));
                    return null;
                }
                var job = new SimJob
                {
                    Id = (++m_nextJob).ToString(CultureInfo.InvariantCulture),
                    Program = program,
                    Label = label,
                    Priority = schedule == null ? HardwareJobPriority.Normal : schedule.Priority,
                    StartTime = schedule == null ? null : schedule.StartTime
                };
                m_jobs.Add(job);
                return job;
            }
        }

        public SimJob Find(string id)
        {
            lock (m_lock)
                return m_jobs.FirstOrDefault(j => j.Id == id);
        }

        public SimJob[] Jobs()
        {
            lock (m_lock)
                return m_jobs.ToArray();
        }

        public string SchedulerStatus()
        {
            lock (m_lock)
                return m_running == null ? "Idle" : m_running.Id;
        }

        /// <summary>Changes and reports a status; m_events keeps the reports in the order of the changes.</summary>
        private void SetStatus(SimJob job, HardwareJobStatus status)
        {
            lock (m_events)
            {
                lock (m_lock)
                {
                    job.Status = status;
                    Monitor.PulseAll(m_lock);
                }
                job.RaiseStatus(status);
            }
        }

        private HardwareJobStatus Queued(SimJob job)
        {
            return job.StartTime.HasValue && job.StartTime.Value > DateTime.Now ? HardwareJobStatus.Waiting : HardwareJobStatus.Queued;
        }

        /// <summary>Queues a held job; a job already queued, waiting or running is left as it is.</summary>
        public void Pend(SimJob job, HardwareCommandResult result)
        {
            if (job.Status == HardwareJobStatus.Created)
                SetStatus(job, Queued(job));
            else if (job.Status == HardwareJobStatus.Suspended)
                Resume(job, result);
            else if (job.IsEnded)
                result.Errors.Add(Error.NewError("J002", string.Format("Job {0} has ended ({1}).", job.Id, job.Status), null));
        }

        public void Resume(SimJob job, HardwareCommandResult result)
        {
            if (job.Status == HardwareJobStatus.Suspended)
                SetStatus(job, job.ResumeTo == HardwareJobStatus.Running ? HardwareJobStatus.Running : Queued(job));
            else
                Pend(job, result);
        }

        public void Suspend(SimJob job, HardwareCommandResult result)
        {
            if (job.IsEnded)
            {
                result.Errors.Add(Error.NewError("J002", string.Format("Job {0} has ended ({1}).", job.Id, job.Status), null));
                return;
            }
            if (job.Status == HardwareJobStatus.Suspended) return;
            job.ResumeTo = job.Status;
            SetStatus(job, HardwareJobStatus.Suspended);
        }

        public void Terminate(SimJob job)
        {
            lock (m_lock)
            {
                if (job.IsEnded) return;
                if (job == m_running)
                {
                    // the running program stops at its next step
                    job.TerminateRequested = true;
                    Monitor.PulseAll(m_lock);
                    return;
                }
            }
            SetStatus(job, HardwareJobStatus.Cancelled);
        }

        public void Trash(SimJob job)
        {
            Terminate(job);
            lock (m_lock)
            {
                job.Trashed = true;
                m_jobs.Remove(job);
            }
        }

        private void Work()
        {
            while (true)
            {
                SimJob next;
                lock (m_events)
                {
                    var started = new List<SimJob>();
                    lock (m_lock)
                    {
                        foreach (var j in m_jobs.Where(j => j.Status == HardwareJobStatus.Waiting && Queued(j) == HardwareJobStatus.Queued))
                        {
                            j.Status = HardwareJobStatus.Queued;
                            started.Add(j);
                        }
                        next = m_jobs.Where(j => j.Status == HardwareJobStatus.Queued)
                                     .OrderByDescending(j => j.Priority).ThenBy(j => j.StartTime ?? j.Created).ThenBy(j => int.Parse(j.Id))
                                     .FirstOrDefault();
                        if (next != null)
                        {
                            next.Status = HardwareJobStatus.Running;
                            next.ExecutionTime = DateTime.Now;
                            m_running = next;
                        }
                    }
                    foreach (var j in started) j.RaiseStatus(HardwareJobStatus.Queued);
                    if (next != null) next.RaiseStatus(HardwareJobStatus.Running);
                }
                if (next == null)
                {
                    lock (m_lock) Monitor.Wait(m_lock, 200);
                    continue;
                }
                var end = Execute(next);
                lock (m_lock) m_running = null;
                SetStatus(next, end);
            }
        }

        /// <summary>Runs the job's program and gives the status it ends in.</summary>
        internal HardwareJobStatus Execute(SimJob job)
        {
            var run = new Run(this, job);
            try
            {
                Action<Run> builtin;
                List<string[]> program;
                if (m_builtins.TryGetValue(job.Program, out builtin))
                    builtin(run);
                else if (m_compiled.TryGetValue(job.Program, out program))
                    Programs.Interpret(program, run);
                else
                    throw new HardwareFault(string.Format("The program '{0}' is not installed.", job.Program));
                return job.Errors.ContainsError() ? HardwareJobStatus.Completed : HardwareJobStatus.Succeeded;
            }
            catch (JobCancelled)
            {
                return HardwareJobStatus.Cancelled;
            }
            catch (HardwareFault f)
            {
                run.Result("HardwareError", f.Message, null);
                job.Errors.Add(Error.NewError("HardwareError", f.Message, string.Format("Program '{0}', job {1}.", job.Program, job.Id)));
                return HardwareJobStatus.Failed;
            }
        }

        internal void Wait(SimJob job)
        {
            lock (m_lock)
            {
                while (job.Status == HardwareJobStatus.Suspended && !job.TerminateRequested)
                    Monitor.Wait(m_lock);
                if (job.TerminateRequested) throw new JobCancelled();
            }
        }

        internal int NextResultId()
        {
            return Interlocked.Increment(ref m_nextResult);
        }

        #endregion

        #region Programs

        public IEnumerable<string> ProgramNames()
        {
            lock (m_lock)
                return m_builtins.Keys.Concat(m_compiled.Keys).OrderBy(n => n).ToList();
        }

        public void Compile(string path, string name, HardwareCommandResult result)
        {
            if (!File.Exists(path))
            {
                result.Errors.Add(Error.NewError("P001", string.Format("The program file '{0}' does not exist.", path), null));
                return;
            }
            var program = Programs.Compile(File.ReadAllText(path), result.Errors);
            if (result.Success)
            {
                lock (m_lock) m_compiled[name] = program;
                result.CommandMessages.Add(string.Format("{0} compiled, {1} instructions.", name, program.Count));
            }
        }

        public void RemoveProgram(string name, HardwareCommandResult result)
        {
            lock (m_lock)
                if (!m_compiled.Remove(name))
                    result.Errors.Add(Error.NewError("P002", string.Format("No compiled program is named '{0}'.", name), null));
        }

        /// <summary>Runs a few instructions at once, outside the scheduler, in a job of its own.</summary>
        public SimJob Immediate(string command, HardwareCommandResult result)
        {
            var program = Programs.Compile(command.Replace(';', '\n'), result.Errors);
            if (!result.Success) return null;
            var job = new SimJob { Id = "immediate-" + NextResultId(), Program = "immediate", Priority = HardwareJobPriority.Highest, Status = HardwareJobStatus.Running, ExecutionTime = DateTime.Now };
            try
            {
                Programs.Interpret(program, new Run(this, job));
                job.Status = HardwareJobStatus.Succeeded;
            }
            catch (HardwareFault f)
            {
                job.Status = HardwareJobStatus.Failed;
                result.Errors.Add(Error.NewError("HardwareError", f.Message, command));
            }
            return job;
        }

        #endregion
    }
}
