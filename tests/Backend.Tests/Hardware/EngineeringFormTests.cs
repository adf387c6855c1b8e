/*
 * Presses the engineering form's buttons against the simulated HAL machine, reached through a
 * hardware service on the loopback address, and reads what the form writes to its output list.
 * Arrange sends immediate instructions to put the machine in a known state, and Click presses a
 * named button. The form is built and shown only when an X display exists. Without one, the
 * WindowFact tests are skipped, so they never touch the null form.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Brarito.HAL.Client;
using Brarito.HAL.Common.GUI.Functions;
using Brarito.HAL.MSHALTester;
using Brarito.IPC.Framework;
using Xunit;

namespace Backend.Tests.Hardware
{
    [Collection("HAL")]
    public class EngineeringFormTests
    {
        private readonly HardwareService m_service = new HardwareService(IPCProtocol.Parse("rcp://127.0.0.1:7001"));
        private readonly EngineeringForm m_form;

        public EngineeringFormTests()
        {
            if (Environment.GetEnvironmentVariable("DISPLAY") == null)
                return;
            m_form = new EngineeringForm(new ClientHelper(), m_service, new ButtonAspectsManager());
            m_form.Show();
        }

        private ListBox Output
        {
            // Controls are found by their designer names, so renaming one on the form breaks these
            // lookups.
            get { return (ListBox)m_form.Controls["m_outputBox"]; }
        }

        private void Click(string button)
        {
            ((Button)m_form.Controls[button]).PerformClick();
        }

        /// <summary>
        /// The test fails at once if the service refuses the instructions, so later assertions
        /// never run against an unprepared machine.
        /// </summary>
        private void Arrange(string instructions)
        {
            HardwareJob job;
            Assert.True(m_service.ExecuteImmediate(instructions, out job).Success);
        }

        [WindowFact]
        public void TakeReadAndVendReadsTheDiscAtTheDoorOrSaysWhyNot()
        {
            // GET then GIVE presents the disc from deck 3 slot 6 at the door. The simulated
            // barcodes end in their deck and slot, which is why the read finds 100000000036.
            Arrange("GET 3 6; GIVE");
            Click("m_takeReadVendButton");
            Assert.StartsWith("Found 1 barcodes (100000000036), time=", (string)Output.Items[0]);
            // Putting the disc back in its slot leaves the door empty, so read-and-vend reports
            // that nothing was placed.
            Arrange("TAKE; PUT 3 6");
            Click("m_takeReadVendButton");
            Assert.Equal("Disk not placed into picker: No disc was placed at the door.", Output.Items[0]);
            Arrange("GET 3 6");
            Click("m_takeReadVendButton");
            Assert.Equal("There was a HW error: The picker already holds a disc.", Output.Items[0]);
            // Returns the disc to deck 3 slot 6 so the shared machine is left in the state the
            // other HAL tests expect.
            Arrange("PUT 3 6");
        }

        [WindowFact]
        public void RotationTestInstallsAndRunsTheProgramRefusesASecondAndStopTerminatesIt()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            // The rotation-test button opens a NumberPad. This timer ticks on the UI thread while
            // that dialog is up, types 999 and confirms it.
            timer.Tick += (s, e) =>
            {
                var pad = Application.OpenForms.OfType<NumberPad>().FirstOrDefault();
                if (pad == null) return;
                foreach (var key in new[] { "key9", "key9", "key9", "keyOK" })
                    ((Button)pad.Controls[key]).PerformClick();
            };
            timer.Start();
            Click("m_rotationTestButton");
            Assert.Contains("rotation-test", m_service.GetPrograms().CommandMessages);
            var id = ((string)Output.Items[0]).Replace("Scheduling rotation test job ID ", "");
            HardwareJob job;
            Assert.True(m_service.GetJob(id, out job).Success);
            // Polls up to 100 times at 50 ms, about five seconds, for the job to start running.
            for (var i = 0; i < 100 && job.Status != HardwareJobStatus.Running; i++)
                Thread.Sleep(50);
            Assert.Equal(HardwareJobStatus.Running, job.Status);
            Click("m_rotationTestButton");
            Assert.Equal("A rotation test is already running.", Output.Items[0]);
            Click("m_stopRotationButton");
            Assert.Equal("Terminating job " + id, Output.Items[0]);
            HardwareJob trashed;
            // Waits until the service stops returning the job, then checks the status on the job
            // object fetched earlier.
            for (var i = 0; i < 100 && m_service.GetJob(id, out trashed).Success; i++)
                Thread.Sleep(50);
            Assert.Equal(HardwareJobStatus.Cancelled, job.Status);
            timer.Stop();
        }

        [WindowFact]
        public void ClearOutputEmptiesTheListAndExitCloses()
        {
            Output.Items.Add("line");
            Click("m_clearOutputButton");
            Assert.Empty(Output.Items);
            Click("m_exitButton");
            Assert.Equal(DialogResult.OK, m_form.DialogResult);
            Assert.False(m_form.Visible);
        }
    }
}
