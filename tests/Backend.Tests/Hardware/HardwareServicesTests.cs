using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Brarito.Core;
using Brarito.HardwareServices.Kernel;
using Brarito.HardwareServices.KernelExtension;
using Brarito.HardwareServices.Proxy;
using Brarito.HardwareServices.Proxy.ComponentModel;
using Brarito.KioskEngine.ComponentModel;
using Brarito.Lua;
using Xunit;

namespace Backend.Tests.Hardware
{
    [Collection("HAL")]
    public class HardwareServicesTests
    {
        private readonly HardwareEngine m_engine = new HardwareEngine();
        private readonly HardwareServicesHost m_host = new HardwareServicesHost();
        private readonly List<string> m_statuses = new List<string>();
        private readonly HardwareEventHandler m_events = (id, time, message) => { };
        private readonly HardwareStatusChangeHandler m_status;

        public HardwareServicesTests()
        {
            m_status = (id, status) => m_statuses.Add(id + " " + status);
            Assert.Empty(m_host.Load());
        }

        private static IHardwareService Service
        {
            get { return ServiceLocator.Instance.GetService<IHardwareService>(); }
        }

        private static LuaTable Table(params object[] items)
        {
            var table = new LuaTable();
            for (var i = 0; i < items.Length; i++)
                table[i + 1] = items[i];
            return table;
        }

        private static LuaTable Row(string key, object value, string key2 = null, object value2 = null)
        {
            var row = new LuaTable();
            row[key] = value;
            if (key2 != null)
                row[key2] = value2;
            return row;
        }

        private static string JobId(LuaTable result)
        {
            Assert.True((bool)result["success"]);
            return (string)result["job_id"];
        }

        private static string ErrorCode(LuaTable result)
        {
            Assert.False((bool)result["success"]);
            return (string)((LuaTable)result["errors"]).Keys.Cast<object>().Single();
        }

        private static string Status(string jobId)
        {
            ReadOnlyCollection<IHardwareJob> jobs;
            Service.GetHardwareJobs(out jobs);
            var job = jobs.FirstOrDefault(j => j.ID == jobId);
            return job == null ? null : job.Status;
        }

        private static List<IHardwareResult> Results(LuaTable scheduled)
        {
            var id = JobId(scheduled);
            for (var i = 0; i < 400 && !new[] { "Succeeded", "Completed", "Failed", "Cancelled" }.Contains(Status(id)); i++)
                Thread.Sleep(25);
            ReadOnlyCollection<IHardwareResult> results;
            Assert.Empty(Service.GetProgramResults(id, out results));
            return results.ToList();
        }

        private static string Summary(IEnumerable<IHardwareResult> results)
        {
            return string.Join(" ", results.Select(r => string.Format("{0}:{1}@{2}/{3}", r.Code, r.ItemID, r.Deck, r.Slot)));
        }

        [Fact]
        public void ResetRegistersTheFunctionsCompilesTheScriptsAndAReturnBlocksSwitching()
        {
            m_engine.Scripts["scan-one-six"] = "GET 1 6\nSCAN\nRESULT Scanned\nPUT 1 6";
            System.IO.File.WriteAllText(System.IO.Path.Combine(m_engine.GetCachePath(), "stale.hs"), "x");
            Assert.Empty(m_host.Reset());
            Assert.Contains(typeof(HardwareFunctions).Assembly, m_engine.Registered);
            Assert.Equal(new[] { "scan-one-six.hs" }, System.IO.Directory.GetFiles(m_engine.GetCachePath()).Select(System.IO.Path.GetFileName));
            var scanned = HardwareFunctions.ScheduleJob("scan-one-six", "x", false, "Normal", null, null, m_events, m_status, true);
            Assert.Equal("Scanned:100000000016@1/6", Summary(Results(scanned)));

            ErrorList errors;
            Assert.True(m_host.CanSwitch(out errors));
            HardwareFunctions.HardwareVend(m_events, m_status, null, null, Table("100000000011"));
            var returned = HardwareFunctions.HardwareReturn(m_events, m_status);
            Assert.False(m_host.CanSwitch(out errors));
            Assert.Equal("E246", errors.Single().Code);
            Assert.Equal("ItemReturned 100000000011", Results(returned).Select(r => r.Code + " " + r.ItemID).Single());
            Assert.True(m_host.CanSwitch(out errors));
        }

        [Fact]
        public void VendGivesTheBarcodesFromTheirSlots()
        {
            var vended = HardwareFunctions.HardwareVend(m_events, m_status, null, null, Table("100000000032", "100000000031"));
            Assert.Equal("ItemVended:100000000031@3/1 ItemVended:100000000032@3/2", Summary(Results(vended)));
            Results(HardwareFunctions.HardwarePreposVend(m_events, m_status, Table("100000000041")));
            Assert.Equal("ItemVended:100000000041@4/1", Summary(Results(HardwareFunctions.HardwareVend(m_events, m_status, 4, 1, Table("100000000041")))));
            Assert.Equal("ItemVended:100000000022@2/2", Summary(Results(HardwareFunctions.HardwareVendLocations(m_events, m_status, Table(Row("deck", 2, "slot", 2))))));
            Assert.Equal("ItemVended:UNKNOWN@2/3", Summary(Results(HardwareFunctions.HardwareVendUnknown(m_events, m_status, 2, 3))));

            Assert.Equal("H034", ErrorCode(HardwareFunctions.HardwareVend(m_events, m_status, null, null, Table())));
            Assert.Equal("H034", ErrorCode(HardwareFunctions.HardwarePreposVend(m_events, m_status, Table())));
            Assert.Equal("H034", ErrorCode(HardwareFunctions.HardwareVendLocations(m_events, m_status, Table())));
            Assert.Equal("H034", ErrorCode(HardwareFunctions.HardwareVendUnknown(m_events, m_status, 0, 3)));
        }

        [Fact]
        public void ReturnFilesTheDiscAtTheDoor()
        {
            Results(HardwareFunctions.HardwareVend(m_events, m_status, null, null, Table("100000000025")));
            var returned = Results(HardwareFunctions.HardwareReturn(m_events, m_status)).Single();
            Assert.Equal("ItemReturned 100000000025", returned.Code + " " + returned.ItemID);
            Results(HardwareFunctions.HardwareVend(m_events, m_status, null, null, Table("100000000021")));
            returned = Results(HardwareFunctions.HardwareReturnUnknown(m_events, m_status, "2026-01-02 03:04")).Single();
            Assert.Equal("ItemReturned UNKNOWN", returned.Code + " " + returned.ItemID);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 0), DateTime.Parse(returned.ReturnTime));
            Assert.Equal("ReceiveFailure", Results(HardwareFunctions.HardwareReturn(m_events, m_status)).Single().Code);
        }

        [Fact]
        public void SyncReadsTheLocationsThatWereReset()
        {
            Results(HardwareFunctions.HardwareResetLocations(m_events, m_status, Table(Row("deck", 1, "slot", 1), Row("deck", 1, "slot", 4))));
            var synced = Results(HardwareFunctions.HardwareSync(m_events, m_status, "sync", Row("year", 2020), 1, 1, 1, 4));
            Assert.Equal(new[] { "UNKNOWN", "UNKNOWN" }, synced.Where(r => r.Slot == 1 || r.Slot == 4).Select(r => r.PreviousItem));
            var located = Results(HardwareFunctions.HardwareSyncLocations(m_events, m_status, "spot", new LuaTable(), Table(Row("deck", 4, "slot", 3))));
            Assert.Equal("SyncResult:100000000043@4/3", Summary(located));

            Assert.Equal("H004", ErrorCode(HardwareFunctions.HardwareSyncLocations(m_events, m_status, "spot", new LuaTable(), Table())));
            Assert.Equal("H004", ErrorCode(HardwareFunctions.PrepForRedeploy(Table(), m_events, m_status)));
        }

        [Fact]
        public void ThinningMovesTheBarcodesToTheQlmTheBinAndTheVmz()
        {
            var thinned = Results(HardwareFunctions.QlmThin(m_events, m_status, "thin", new LuaTable(), Table(Row("barcode", "100000000033"))));
            Assert.Equal("ItemThinned:100000000033@6", Summary(thinned).Split('/')[0]);
            var vmz = Results(HardwareFunctions.VmzThin(m_events, m_status, "vmz", new LuaTable(), Table(Row("barcode", "100000000034")), Table(Row("barcode", "100000000042"))));
            Assert.Equal(new[] { "ItemBinned", "ItemMerchandised" }, vmz.Select(r => r.Code));

            Assert.Equal("H004", ErrorCode(HardwareFunctions.QlmThin(m_events, m_status, "thin", new LuaTable(), Table())));
            Assert.Equal("H004", ErrorCode(HardwareFunctions.QlmUnloadAndThin(m_events, m_status, "thin", new LuaTable(), Table())));
            Assert.Equal("H004", ErrorCode(HardwareFunctions.VmzThin(m_events, m_status, "vmz", new LuaTable(), Table(), Table())));
            Assert.Equal("H004", ErrorCode(HardwareFunctions.VmzThin2(m_events, m_status, "vmz", new LuaTable(), Table(), Table(), Table())));
        }

        [Fact]
        public void JobsAreReattachedSuspendedAndTerminatedWithTheirStatusReachingTheScript()
        {
            m_engine.Scripts["spin"] = "POP n\nLOOP $n\nMOVE 1 1\nMOVE $decks 1\nEND";
            m_host.Reset();
            var id = JobId(HardwareFunctions.ScheduleJob("spin", "spin", false, "Low", "", Table(500), m_events, m_status, false));
            Assert.Equal(id, JobId(HardwareFunctions.ScheduleJob("spin", "spin", false, "Low", "", Table(500), m_events, m_status, false)));
            Assert.True((bool)HardwareFunctions.HardwareSuspendJob(id)["success"]);
            Assert.Equal("Suspended", Status(id));
            HardwareFunctions.HardwareMaintenanceModeSuspendJobs();
            Assert.Empty((LuaTable)HardwareFunctions.HardwareGetSuspendedMaintenanceModeJobs()["results"]);
            Assert.True((bool)HardwareFunctions.HardwareResumeJob(id)["success"]);
            HardwareFunctions.HardwareMaintenanceModeSuspendJobs();
            Assert.Equal("Suspended", Status(id));
            HardwareFunctions.HardwareMaintenanceModeResumeJobs();
            Assert.True((bool)HardwareFunctions.HardwareTerminateJob(id)["success"]);
            m_engine.RunCallbacks(() => m_statuses.Contains(id + " Cancelled"));
            Assert.True((bool)HardwareFunctions.HardwareTrashJob(id)["success"]);
            Assert.Null(Status(id));
            Assert.Equal("J004", ErrorCode(HardwareFunctions.HardwareTrashJob(id)));
        }

        [Fact]
        public void InitImmediateCommandsAndStatusAnswerFromTheMachine()
        {
            Results(HardwareFunctions.HardwareInit(m_events, m_status));
            Assert.Equal("Initialized", HardwareFunctions.HardwareGetInitStatus()["status"]);
            LuaTable stack = null;
            HardwareFunctions.HardwareExecuteImmediate("GET 4 4; SCAN; PUT 4 4", (command, success, s, errors) => stack = s, true);
            m_engine.RunCallbacks(() => stack != null);
            Assert.Equal("100000000044", stack[1]);
            Assert.Equal("C002", ErrorCode(HardwareFunctions.HardwareExecuteServiceCommand("PROGRAM nonsense")));
        }

        [Fact]
        public void AHalThatDoesNotAnswerIsReportedInTheResult()
        {
            HardwareService.Instance.Url = "rcp://127.0.0.1:7999";
            try
            {
                Assert.Equal("C001", ErrorCode(HardwareFunctions.HardwareReturn(m_events, m_status)));
            }
            finally
            {
                HardwareService.Instance.Url = HardwareService.DefaultHardwareServiceUrl;
            }
        }

        [WindowFact]
        public void PagesRefuseBadValuesSaveGoodOnesAndEditKeepsWhatWasTyped()
        {
            new HardwareEngine(true);
            Assert.Empty(m_host.Load());
            var pages = ((HardwareEngine)ServiceLocator.Instance.GetService<IPreferenceService>()).Pages;
            var general = (GeneralPreferencePage)pages[0];
            general.LoadValues(new Page());
            general.Controls["m_hardwareServiceTimeoutTextBox"].Text = "abc";
            Assert.False(general.SaveValues(new Page()));
            general.Controls["m_hardwareServiceUrlTextBox"].Text = "";
            Assert.False(general.SaveValues(new Page()));
            general.Controls["m_hardwareServiceUrlTextBox"].Text = HardwareService.DefaultHardwareServiceUrl;
            general.Controls["m_hardwareServiceTimeoutTextBox"].Text = "30000";
            Assert.True(general.SaveValues(new Page()));
            Assert.Equal(30000, HardwareService.Instance.Timeout);

            var mock = (MockPreferencePage)pages[1];
            new Page().SetValue("MockScripts", new[] { "{\"Name\":\"vend\",\"Scenario\":\"jam\",\"RunTime\":\"2\",\"Code\":\"RESULT x\"}" });
            mock.LoadValues(new Page());
            new Form { Controls = { mock } }.Show();
            ((ListView)mock.Controls["m_listView"]).Items[0].Selected = true;
            Application.DoEvents();
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<ScriptEditorForm>().FirstOrDefault();
                if (form == null) return;
                timer.Stop();
                form.RunTime = "9";
                form.DialogResult = DialogResult.OK;
            };
            timer.Start();
            ((ToolStrip)mock.Controls["m_toolStrip"]).Items["m_editToolStripButton"].PerformClick();
            Assert.True(mock.SaveValues(new Page()));
            Assert.Contains("\"RunTime\":\"9\"", new Page().GetValue("MockScripts", new string[0]).Single());
        }
    }
}
