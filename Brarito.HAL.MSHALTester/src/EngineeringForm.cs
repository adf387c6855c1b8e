/*
 * Runs engineering tests on a hardware service by scheduling jobs and writing their results into a
 * list box. The take, read and vend handler chains two jobs with a barcode read between them. It
 * waits for each job and trashes it afterwards. The rotation test installs a program from embedded
 * resource bytes unless the service already lists it, then schedules it with a count from a number
 * pad and hands the waiting to a background thread. That thread and the UI share RotationJob and
 * the form's monitor, and output from either thread goes through WriteToOutput.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Brarito.HAL.Client;
using Brarito.HAL.Common.GUI.Functions;
using Brarito.HAL.Core;
using Brarito.HAL.MSHALTester.Properties;

namespace Brarito.HAL.MSHALTester
{
    public partial class EngineeringForm : Form
    {
        #region Construction

        /// <summary>
        /// The dependencies are kept in private properties that the click handlers read.
        /// InitializeComponent runs first, so the controls exist before any handler can fire.
        /// </summary>
        public EngineeringForm(ClientHelper helper, HardwareService service, ButtonAspectsManager manager)
        {
            InitializeComponent();

            Service = service;
            Manager = manager;
            Helper = helper;
        }

        #endregion

        #region Properties

        private HardwareService Service { get; set; }
        /// <summary>
        /// The rotation click sets this on the UI thread through ScheduleJob's out argument, and
        /// the wait thread clears it after the job ends. It is non-null only while a test is
        /// scheduled or running, or after a failed wait.
        /// </summary>
        private HardwareJob RotationJob;

        #endregion

        #region GUI Code

        /// <summary>
        /// Can be called from the wait thread: Invoke re-enters this method on the UI thread and
        /// blocks the caller until the insert is done.
        /// </summary>
        private void WriteToOutput(string msg)
        {
            if (m_outputBox.InvokeRequired)
            {
                SetTextCallback callback = WriteToOutput;
                Invoke(callback, new object[] { msg });
            }
            else
            {
                // Inserting at index 0 keeps the newest message at the top of the list.
                m_outputBox.Items.Insert(0, msg);
            }
        }

        private delegate void SetTextCallback(string s);

        private void m_takeReadVendButton_Click(object sender, EventArgs e)
        {
            // The aspect from Manager wraps the whole sequence and is disposed on every return
            // path below.
            using (Manager.MakeAspect(sender))
            {
                // Schedule the job to move a disk to the door of the machine, take the disk, then drop it.
                HardwareJob j = null;
                HardwareCommandResult result = Service.ScheduleJob("ms-take-disk-at-door", String.Empty, false,
                    MakeSchedule(), out j);
                if (!result.Success)
                {
                    WriteToOutput("Can't communicate with service.");
                    return;
                }

                // Wait for the job to finish, otherwise we'll add something weird to the job queue.
                HardwareJobStatus status = HardwareJobStatus.Created;
                // If the wait fails, the handler returns without output and without trashing the
                // job.
                if (!Helper.WaitForJob(j, out status))
                {
                    return;
                }

                // Is there a disk?
                ProgramResult[] programResults;
                if (!j.GetResults(out programResults).Success)
                {
                    WriteToOutput("Failed to get vend-disk job results.");
                    return;
                }

                // Scanning stops at the first ItemReceived, so a HardwareError or ReceiveFailure
                // ends the handler only if it comes earlier in the array. If none of the three
                // codes appears, the loop falls through and the barcode read still runs.
                // ReceiveFailure is matched case-sensitively, while the other two ignore case.
                foreach (ProgramResult pr in programResults)
                {
                    if (pr.Code.Equals("ItemReceived", StringComparison.CurrentCultureIgnoreCase))
                    {
                        break;
                    }
                    if (pr.Code.Equals("HardwareError", StringComparison.CurrentCultureIgnoreCase))
                    {
                        WriteToOutput("There was a HW error: " + pr.Message);
                        return;
                    }
                    if (pr.Code == "ReceiveFailure")
                    {
                        WriteToOutput(String.Format("Disk not placed into picker: {0}", pr.Message));
                        return;
                    }
                }

                // Read the DVD.
                ReadBarcodeResult readResult = ReadBarcodeResult.ReadBarcodeOfDiskInPicker(Service);
                // When IsDuplicate is false, the line ends with a trailing space in place of the
                // word DUPLICATE.
                WriteToOutput(String.Format("Found {0} barcodes ({1}), time={2} {3}", readResult.Count,
                    readResult.Barcode, readResult.ScanTime, readResult.IsDuplicate ? "DUPLICATE" : String.Empty));

                // Now put the disk back
                Service.TrashJob(j.ID);
                // The take job is trashed before the vend job is scheduled. j is then reused for
                // the vend job, which is trashed the same way after its wait.
                result = Service.ScheduleJob("ms-vend-disk-in-picker", String.Empty, false, MakeSchedule(), out j);
                if (!result.Success)
                {
                    WriteToOutput("Can't communicate with service.");
                    return;
                }
                if (!Helper.WaitForJob(j, out status))
                {
                    return;
                }
                Service.TrashJob(j.ID);
            }
        }

        private void m_rotationTestButton_Click(object sender, EventArgs e)
        {
            using (Manager.MakeAspect(sender))
            {
                // The wait thread holds the lock for the whole test; blocking here would stall the
                // UI thread and deadlock its Invoke, so a click during a test is refused.
                if (!Monitor.TryEnter(this))
                {
                    WriteToOutput("A rotation test is already running.");
                    return;
                }
                try
                {
                    // I want to play with the programs.
                    byte[] data = Resources.RotationTest;
                    // The service's program list comes back in CommandMessages, one string per
                    // entry, which the loop below scans.
                    HardwareCommandResult cResult = Service.GetPrograms();
                    bool installed = false;

                    const string PROGRAM_NAME = "rotation-test";

                    // Did I already compile this?
                    foreach (string m in cResult.CommandMessages)
                    {
                        // A listed program counts as installed when its message starts with the
                        // name, and the write and compile below are skipped.
                        if (!m.StartsWith(PROGRAM_NAME)) continue;
                        installed = true;
                        break;
                    }

                    // If I haven't inserted the program yet, then do so.
                    string finalProgram = Path.Combine(RuntimeService.Instance.AssemblyDirectory, "rotation-test.hs");
                    // The file is created empty, overwritten with the resource bytes and compiled
                    // under PROGRAM_NAME. It is deleted only after a successful compile, so a
                    // failed compile returns and leaves the file on disk.
                    if (!installed)
                    {
                        // Write out
                        using (File.CreateText(finalProgram))
                        {
                        }
                        File.WriteAllBytes(finalProgram, data);

                        // Now install this.
                        HardwareCommandResult result = Service.CompileProgram(finalProgram, PROGRAM_NAME, false);
                        if (!result.Success)
                        {
                            WriteToOutput("Failed to compile program.");
                            return;
                        }

                        Core.FileHelper.SafeDeleteFile(finalProgram);
                    }

                    // Pop up a number pad.
                    int n = 1000;
                    // If the pad is cancelled or closed, n keeps its default of 1000.
                    NumberPad pad = new NumberPad();
                    if (pad.ShowDialog() == DialogResult.OK)
                    {
                        n = pad.Number;
                    }
                    pad.Dispose();

                    // Now go fire these off for a while. 
                    HardwareCommandResult scheduleResult = Service.ScheduleJob(PROGRAM_NAME, "Engineering rotation test", false,
                        new HardwareJobSchedule
                        {
                            Priority = HardwareJobPriority.Highest,
                            StartTime = DateTime.Now
                        }, out RotationJob);

                    if (!scheduleResult.Success)
                    {
                        WriteToOutput("Unable to schedule test job - tell Pat he's a dumbass.");
                        return;
                    }

                    // Add the arg.
                    RotationJob.Push(new object[] {n});
                    WriteToOutput(String.Format("Scheduling rotation test job ID {0}", RotationJob.ID));
                    // Pend follows Push, so the job is pended with the count already in place as
                    // its single argument.
                    RotationJob.Pend();
                }
                finally
                {
                    // Releasing the monitor here lets the wait thread take the lock. A return
                    // inside the try skips the thread start below, so a wait thread exists only
                    // for a successfully scheduled job.
                    Monitor.Exit(this);
                }

                (new Thread(WaitForRotation)).Start();
            }
        }

        /// <summary>
        /// Runs on the background thread started after scheduling. WaitForJob blocks here until the
        /// job ends or the wait fails, and any output reaches the UI through Invoke.
        /// </summary>
        private void WaitForRotation()
        {
            lock (this)
            {
                HardwareJobStatus status;
                if (!Helper.WaitForJob(RotationJob, out status))
                {
                    // On a failed wait the job is neither trashed nor cleared, so RotationJob
                    // still points at it and the stop button can still terminate it.
                    WriteToOutput("Pat's shame - wait for job failed.");
                    return;
                }
                if (RotationJob != null)
                {
                    RotationJob.Trash();
                }
                // Clearing the field after Trash makes a later stop click a no-op.
                RotationJob = null;
            }
        }

        private void m_stopRotationButton_Click(object sender, EventArgs e)
        {
            // Read once: the wait thread clears the field when the job ends.
            HardwareJob job = RotationJob;
            // With no active test this handler does nothing and writes no output.
            if (job != null)
            {
                job.Terminate();
                WriteToOutput(String.Format("Terminating job {0}", job.ID));
            }
        }

        private void m_clearOutputButton_Click(object sender, EventArgs e)
        {
            m_outputBox.Items.Clear();
        }

        private void m_exitButton_Click(object sender, EventArgs e)
        {
            // DialogResult is set before Close, so a caller using ShowDialog receives OK.
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Each call builds a fresh schedule with the current time and highest priority, the same
        /// values m_rotationTestButton_Click sets inline.
        /// </summary>
        private HardwareJobSchedule MakeSchedule()
        {
            return new HardwareJobSchedule
            {
                Priority = HardwareJobPriority.Highest,
                StartTime = DateTime.Now
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set once in the constructor. Each button handler wraps its work in an aspect that
        /// Manager makes from the clicked control.
        /// </summary>
        private ButtonAspectsManager Manager { get; set; }
        private ClientHelper Helper { get; set; }

        #endregion
    }
}
