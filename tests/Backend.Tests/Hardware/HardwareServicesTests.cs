/*
 * Starts the kiosk engine with the hardware-services extension over a fresh temp data folder,
 * calls its kernel functions the way a Lua script would, and checks what the simulated HAL machine
 * reports. Call invokes kernel.<name> and returns the reply table, and JobId and ErrorCode assert
 * success or failure on it. Results polls IHardwareService until a job reaches a final status, and
 * Summary flattens those results to Code:ItemID@Deck/Slot. Status callbacks wait on the callback
 * service and only reach m_statuses when RunCallbacks drains them. xUnit builds a new instance per
 * test, so each test starts the engine again over its own folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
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
using KioskEngine;
using Xunit;

namespace Backend.Tests.Hardware
{
    [Collection("HAL")]
    public class HardwareServicesTests
    {
        /// <summary>
        /// A new folder per instance keeps the compiled scripts and cache of one test out of the
        /// next.
        /// </summary>
        private readonly string m_data = Path.Combine(Path.GetTempPath(), "hardware-engine-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> m_statuses = new List<string>();
        /// <summary>
        /// Event callbacks are ignored here; only status changes are recorded.
        /// </summary>
        private readonly HardwareEventHandler m_events = (id, time, message) => { };
        private readonly HardwareStatusChangeHandler m_status;

        /// <summary>Starts the engine with 003 over a data folder holding two halscript resources and a stale cached script.</summary>
        public HardwareServicesTests()
        {
            // This is assigned in the constructor because a field initializer cannot read the
            // instance field m_statuses. Entries look like "<job id> Cancelled".
            m_status = (id, status) => m_statuses.Add(id + " " + status);
            var scripts = Directory.CreateDirectory(Path.Combine(m_data, "bundles/hardware/halscript")).FullName;
            File.WriteAllText(Path.Combine(scripts, "scan-one-six.hs"), "GET 1 6\nSCAN\nRESULT Scanned\nPUT 1 6");
            // spin pops its argument n and runs its MOVE pair n times, so Table(500) keeps it busy
            // long enough to suspend or terminate.
            File.WriteAllText(Path.Combine(scripts, "spin.hs"), "POP n\nLOOP $n\nMOVE 1 1\nMOVE $decks 1\nEND");
            // The stale file is placed in the cache before start, so the first test can check that
            // only the two scripts remain.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(m_data, "cache")).FullName, "stale.hs"), "x");
            Start(m_data);
        }

        /// <summary>Starts the engine with 003.</summary>
        private static void Start(string data)
        {
            // Loads only the assembly that holds HardwareServicesHost as an extension, over the
            // given data folder.
            Engine.Start(data, new[] { typeof(HardwareServicesHost).Assembly.Location });
        }

        private static LuaTable Call(string function, params object[] args)
        {
            // The reply is cast to LuaTable, so a function returning anything else fails here with
            // InvalidCastException.
            return (LuaTable)Engine.CallFunction("kernel." + function, args);
        }

        private static void RunCallbacks(Func<bool> until)
        {
            // Drains the callback queue for up to 100 rounds until the condition holds, then
            // asserts it. A callback that never arrives fails the test instead of hanging it.
            for (var i = 0; i < 100 && !until(); i++)
                ((CallbackService)Engine.Get<ICallbackService>()).Drain(100);
            Assert.True(until());
        }

        private static IHardwareService Service
        {
            // The service is resolved from the locator on each use, so it follows whatever the
            // current engine registered.
            get { return ServiceLocator.Instance.GetService<IHardwareService>(); }
        }

        private static LuaTable Table(params object[] items)
        {
            var table = new LuaTable();
            // Lua arrays are 1-based, so item 0 goes under key 1.
            for (var i = 0; i < items.Length; i++)
                table[i + 1] = items[i];
            return table;
        }

        /// <summary>
        /// Builds one record: for example, Row("deck", 2, "slot", 2) gives {deck = 2, slot = 2}.
        /// The second pair is left out when key2 is null.
        /// </summary>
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
            // The errors table is keyed by error code. Exactly one key is required, and that key
            // is returned as the code.
            return (string)((LuaTable)result["errors"]).Keys.Cast<object>().Single();
        }

        private static string Status(string jobId)
        {
            ReadOnlyCollection<IHardwareJob> jobs;
            Service.GetHardwareJobs(out jobs);
            var job = jobs.FirstOrDefault(j => j.ID == jobId);
            // A trashed job is no longer listed, so null here means the job is gone.
            return job == null ? null : job.Status;
        }

        private static List<IHardwareResult> Results(LuaTable scheduled)
        {
            var id = JobId(scheduled);
            // Waits up to 400 × 25 ms, about ten seconds, for any of the four final statuses, then
            // reads the results whether or not one arrived.
            for (var i = 0; i < 400 && !new[] { "Succeeded", "Completed", "Failed", "Cancelled" }.Contains(Status(id)); i++)
                Thread.Sleep(25);
            ReadOnlyCollection<IHardwareResult> results;
            // The collection that GetProgramResults returns must be empty for the results to
            // count.
            Assert.Empty(Service.GetProgramResults(id, out results));
            return results.ToList();
        }

        private static string Summary(IEnumerable<IHardwareResult> results)
        {
            // For example, a vend of 100000000031 from deck 3 slot 1 becomes
            // ItemVended:100000000031@3/1.
            return string.Join(" ", results.Select(r => string.Format("{0}:{1}@{2}/{3}", r.Code, r.ItemID, r.Deck, r.Slot)));
        }

        [Fact]
        public void ResetRegistersTheFunctionsCompilesTheScriptsAndAReturnBlocksSwitching()
        {
            var functions = ((KernelFunctionRegistry)Engine.Get<IKernelFunctionRegistryService>()).Functions;
            Assert.Equal(typeof(HardwareFunctions), functions["kernel.hardwareschedulejob"].DeclaringType);
            var cache = ((FileCacheService)Engine.Get<IFileCacheService>()).GetCachePath();
            // Only the two halscript files are left in the cache, so starting the engine removed
            // stale.hs and compiled both resources.
            Assert.Equal(new[] { "scan-one-six.hs", "spin.hs" }, Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(n => n));
            var scanned = Call("hardwareschedulejob", "scan-one-six", "x", false, "Normal", null, null, m_events, m_status, true);
            Assert.Equal("Scanned:100000000016@1/6", Summary(Results(scanned)));

            // CanSwitch on the host of the single loaded extension fills errors with its reasons
            // when it returns false.
            var host = ((KernelExtensionService)Engine.Get<IKernelExtensionService>()).Loaded.Single().Host;
            ErrorList errors;
            Assert.True(host.CanSwitch(out errors));
            Call("hardwarevend", m_events, m_status, null, null, Table("100000000011"));
            var returned = Call("hardwarereturn", m_events, m_status);
            // While the return job is pending the host refuses with E246. Once Results has waited
            // for that job to finish, switching is allowed again.
            Assert.False(host.CanSwitch(out errors));
            Assert.Equal("E246", errors.Single().Code);
            Assert.Equal("ItemReturned 100000000011", Results(returned).Select(r => r.Code + " " + r.ItemID).Single());
            Assert.True(host.CanSwitch(out errors));
        }

        [Fact]
        public void VendGivesTheBarcodesFromTheirSlots()
        {
            var vended = Call("hardwarevend", m_events, m_status, null, null, Table("100000000032", "100000000031"));
            // Barcode 32 was asked for first, yet the results come back with deck 3 slot 1 before
            // slot 2.
            Assert.Equal("ItemVended:100000000031@3/1 ItemVended:100000000032@3/2", Summary(Results(vended)));
            // After 41 is prepositioned, the vend below names deck 4 slot 1 directly.
            Results(Call("hardwarepreposvend", m_events, m_status, Table("100000000041")));
            Assert.Equal("ItemVended:100000000041@4/1", Summary(Results(Call("hardwarevend", m_events, m_status, 4, 1, Table("100000000041")))));
            Assert.Equal("ItemVended:100000000022@2/2", Summary(Results(Call("hardwarevendlocations", m_events, m_status, Table(Row("deck", 2, "slot", 2))))));
            Assert.Equal("ItemVended:UNKNOWN@2/3", Summary(Results(Call("hardwarevendunknown", m_events, m_status, 2, 3))));

            // Empty barcode or location lists, and deck 0, fail with H034 instead of scheduling a
            // job.
            Assert.Equal("H034", ErrorCode(Call("hardwarevend", m_events, m_status, null, null, Table())));
            Assert.Equal("H034", ErrorCode(Call("hardwarepreposvend", m_events, m_status, Table())));
            Assert.Equal("H034", ErrorCode(Call("hardwarevendlocations", m_events, m_status, Table())));
            Assert.Equal("H034", ErrorCode(Call("hardwarevendunknown", m_events, m_status, 0, 3)));
        }

        [Fact]
        public void ReturnFilesTheDiscAtTheDoor()
        {
            Results(Call("hardwarevend", m_events, m_status, null, null, Table("100000000025")));
            var returned = Results(Call("hardwarereturn", m_events, m_status)).Single();
            Assert.Equal("ItemReturned 100000000025", returned.Code + " " + returned.ItemID);
            Results(Call("hardwarevend", m_events, m_status, null, null, Table("100000000021")));
            // The disc at the door is filed as UNKNOWN, and its ReturnTime is the time string
            // passed in.
            returned = Results(Call("hardwarereturnunknown", m_events, m_status, "2026-01-02 03:04")).Single();
            Assert.Equal("ItemReturned UNKNOWN", returned.Code + " " + returned.ItemID);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 0), DateTime.Parse(returned.ReturnTime));
            // With no disc left at the door, a third return yields ReceiveFailure.
            Assert.Equal("ReceiveFailure", Results(Call("hardwarereturn", m_events, m_status)).Single().Code);
        }

        [Fact]
        public void SyncReadsTheLocationsThatWereReset()
        {
            // Resetting 1/1 and 1/4 makes the sync below report UNKNOWN as the previous item of
            // both slots.
            Results(Call("hardwareresetlocations", m_events, m_status, Table(Row("deck", 1, "slot", 1), Row("deck", 1, "slot", 4))));
            var synced = Results(Call("hardwaresync", m_events, m_status, "sync", Row("year", 2020), 1, 1, 1, 4));
            Assert.Equal(new[] { "UNKNOWN", "UNKNOWN" }, synced.Where(r => r.Slot == 1 || r.Slot == 4).Select(r => r.PreviousItem));
            var located = Results(Call("hardwaresynclocations", m_events, m_status, "spot", new LuaTable(), Table(Row("deck", 4, "slot", 3))));
            Assert.Equal("SyncResult:100000000043@4/3", Summary(located));

            // Empty location lists give H004, and so does prepforredeploy with an empty table.
            Assert.Equal("H004", ErrorCode(Call("hardwaresynclocations", m_events, m_status, "spot", new LuaTable(), Table())));
            Assert.Equal("H004", ErrorCode(Call("prepforredeploy", Table(), m_events, m_status)));
        }

        [Fact]
        public void ThinningMovesTheBarcodesToTheQlmTheBinAndTheVmz()
        {
            var thinned = Results(Call("hardwareqlmthin", m_events, m_status, "thin", new LuaTable(), Table(Row("barcode", "100000000033"))));
            // Split('/') keeps only Code:ItemID@Deck, so this checks that the barcode went to deck
            // 6, whatever slot it took.
            Assert.Equal("ItemThinned:100000000033@6", Summary(thinned).Split('/')[0]);
            // The barcode in the first table is binned and the one in the second is merchandised,
            // in that order.
            var vmz = Results(Call("hardwarevmzthin", m_events, m_status, "vmz", new LuaTable(), Table(Row("barcode", "100000000034")), Table(Row("barcode", "100000000042"))));
            Assert.Equal(new[] { "ItemBinned", "ItemMerchandised" }, vmz.Select(r => r.Code));

            Assert.Equal("H004", ErrorCode(Call("hardwareqlmthin", m_events, m_status, "thin", new LuaTable(), Table())));
            Assert.Equal("H004", ErrorCode(Call("hardwareqlmunloadandthin", m_events, m_status, "thin", new LuaTable(), Table())));
            Assert.Equal("H004", ErrorCode(Call("hardwarevmzthin", m_events, m_status, "vmz", new LuaTable(), Table(), Table())));
            Assert.Equal("H004", ErrorCode(Call("hardwarevmzthin2", m_events, m_status, "vmz", new LuaTable(), Table(), Table(), Table())));
        }

        [Fact]
        public void JobsAreReattachedSuspendedAndTerminatedWithTheirStatusReachingTheScript()
        {
            var id = JobId(Call("hardwareschedulejob", "spin", "spin", false, "Low", "", Table(500), m_events, m_status, false));
            // Scheduling the same name and label again while the job exists returns the existing
            // id instead of making a new job.
            Assert.Equal(id, JobId(Call("hardwareschedulejob", "spin", "spin", false, "Low", "", Table(500), m_events, m_status, false)));
            Assert.True((bool)Call("hardwaresuspendjob", id)["success"]);
            Assert.Equal("Suspended", Status(id));
            // A job already suspended by hand is not listed among the jobs suspended by
            // maintenance mode.
            Call("hardwaremaintenancemodesuspendjobs");
            Assert.Empty((LuaTable)Call("hardwaregetsuspendedmaintenancemodejobs")["results"]);
            Assert.True((bool)Call("hardwareresumejob", id)["success"]);
            // Once resumed, the job is suspended by maintenance mode instead, and maintenance
            // resume releases it before it is terminated.
            Call("hardwaremaintenancemodesuspendjobs");
            Assert.Equal("Suspended", Status(id));
            Call("hardwaremaintenancemoderesumejobs");
            Assert.True((bool)Call("hardwareterminatejob", id)["success"]);
            // The Cancelled status arrives through a queued callback, so the queue is drained
            // until it shows up.
            RunCallbacks(() => m_statuses.Contains(id + " Cancelled"));
            Assert.True((bool)Call("hardwaretrashjob", id)["success"]);
            Assert.Null(Status(id));
            // Trashing the same id a second time fails with J004.
            Assert.Equal("J004", ErrorCode(Call("hardwaretrashjob", id)));
        }

        [Fact]
        public void CanSwitchWhileJobsEndOnTheHalThread()
        {
            // A Highest-priority spin of 500 loops holds the HAL thread while 300 machine-info
            // jobs queue behind it.
            var spin = JobId(Call("hardwareschedulejob", "spin", "hold", false, "Highest", "", Table(500), m_events, m_status, true));
            var ids = new List<string>();
            for (var i = 0; i < 300; i++)
            {
                string id;
                Assert.Empty(Service.GetMachineInfo(m_events, m_status, out id));
                ids.Add(id);
            }
            Assert.True((bool)Call("hardwareterminatejob", spin)["success"]);
            // After the spin is terminated, the queued jobs finish on the HAL thread. CanSwitch is
            // called 100 times per check while they do, and every call must return true.
            for (var n = 0; n < 400 && Status(ids.Last()) != "Succeeded"; n++)
                for (var i = 0; i < 100; i++)
                    Assert.True(HardwareService.Instance.CanSwitch());
            Assert.Equal("Succeeded", Status(ids.Last()));
        }

        [Fact]
        public void InitImmediateCommandsAndStatusAnswerFromTheMachine()
        {
            // Initialization runs as a job; once it ends, the status call reports Initialized.
            Results(Call("hardwareinint", m_events, m_status));
            Assert.Equal("Initialized", Call("hardwaregetinitstatus")["status"]);
            LuaTable stack = null;
            // The handler receives the stack left by the immediate commands. GET 4 4 then SCAN
            // puts 100000000044 at its first, 1-based position.
            Call("hardwareexecuteimmediate", "GET 4 4; SCAN; PUT 4 4", new HardwareImmediateExecutionHandler((command, success, s, errors) => stack = s), true);
            RunCallbacks(() => stack != null);
            Assert.Equal("100000000044", stack[1]);
            // An unknown PROGRAM command fails with C002.
            Assert.Equal("C002", ErrorCode(Call("hardwareexecuteservicecommand", "PROGRAM nonsense")));
        }

        [WindowFact]
        public void PagesRefuseBadValuesSaveGoodOnesAndEditKeepsWhatWasTyped()
        {
            var pages = ((PreferenceService)Engine.Get<IPreferenceService>()).Pages;
            var page = pages.Single(p => p.Key == "HardwareServices_General");
            var general = (GeneralPreferencePage)page.Host;
            general.LoadValues(page);
            // A non-numeric timeout fails. With the timeout still "abc", clearing the URL fails
            // again, and only once both are valid does the save pass and reach the service's
            // Timeout.
            general.Controls["m_hardwareServiceTimeoutTextBox"].Text = "abc";
            Assert.False(general.SaveValues(page));
            general.Controls["m_hardwareServiceUrlTextBox"].Text = "";
            Assert.False(general.SaveValues(page));
            general.Controls["m_hardwareServiceUrlTextBox"].Text = HardwareService.DefaultHardwareServiceUrl;
            general.Controls["m_hardwareServiceTimeoutTextBox"].Text = "30000";
            Assert.True(general.SaveValues(page));
            Assert.Equal(30000, HardwareService.Instance.Timeout);

            var scripts = pages.Single(p => p.Key == "HardwareServices_Mock");
            var mock = (MockPreferencePage)scripts.Host;
            // Seeds one mock script, stored as a JSON string, with RunTime 2.
            scripts.SetValue("MockScripts", new[] { "{\"Name\":\"vend\",\"Scenario\":\"jam\",\"RunTime\":\"2\",\"Code\":\"RESULT x\"}" });
            mock.LoadValues(scripts);
            // The page is hosted in a shown form so that selecting the item and clicking Edit act
            // on live controls. DoEvents lets the selection be processed before the click.
            new Form { Controls = { mock } }.Show();
            ((ListView)mock.Controls["m_listView"]).Items[0].Selected = true;
            Application.DoEvents();
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            // The Edit click opens a ScriptEditorForm. This timer finds it, stops itself, and
            // closes the form with OK after setting RunTime to 9.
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
            // Saving writes the edited entry back, so the stored JSON now carries RunTime 9.
            Assert.True(mock.SaveValues(scripts));
            Assert.Contains("\"RunTime\":\"9\"", scripts.GetValue("MockScripts", new string[0]).Single());
        }
    }
}
