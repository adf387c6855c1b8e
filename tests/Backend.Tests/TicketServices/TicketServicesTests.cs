/*
 * Exercises the ticket services extension through the engine's text callbacks, its preference
 * pages and its proxy. The engine-driven tests open a TicketServer and a TicketEngine, optionally
 * run a session line, then call kernel.ticketsvcs_* with text argument lists and match fragments
 * of the text replies and of the server's log. One test runs with a settings document and no
 * server, so every reply comes from the simulated-call switches. The remaining tests register the
 * in-memory Services class on the process-wide ServiceLocator and drive pages and proxy calls
 * through it.
 */
extern alias tickets;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using tickets::Brarito.KioskServices.Proxy.ComponentModel;
using tickets::Brarito.TicketServices.KernelExtension;
using tickets::Brarito.TicketServices.Proxy;
using Brarito.UpdateServices.KernelExtension;
using Xunit;

namespace Backend.Tests.TicketServices
{
    /// <summary>
    /// xUnit runs every test in this named collection one at a time, which matters here because the
    /// tests register services on the shared ServiceLocator singleton and open servers.
    /// </summary>
    [Collection("TicketServices")]
    public class TicketServicesTests
    {
        /// <summary>
        /// Running this line gives the engine a card holder. Its store, id, name and postal code
        /// reappear in the placeorder arguments and the expected order log, so a change here must
        /// be mirrored there.
        /// </summary>
        private const string Session = "session {\"id\":\"s1\",\"store\":\"1001\",\"track2\":\"4111111111111111=3012\",\"first_name\":\"Jane\",\"last_name\":\"Smith\",\"postal_code\":\"62701\"}";

        [Fact]
        public void GetTicketsOffersTheGroupsHoldingEveryPriceCodeOrSaysWhyNot()
        {
            // Nested using blocks dispose the engine first and the server after it, so the server
            // outlives every call the engine makes.
            using (new TicketServer())
            using (var engine = new TicketEngine())
            {
                // The arguments are the kiosk id, a second id, a JSON list of price code and
                // quantity pairs, and an empty list. The reply is a table rendered with = between
                // keys and values.
                var offered = engine.Callback("kernel.ticketsvcs_gettickets", "\"1001\", \"101\", [{\"PriceCodeId\":\"1\",\"Quantity\":\"2\"},{\"PriceCodeId\":\"2\",\"Quantity\":\"1\"}], []");
                Assert.Contains("\"success\"=true", offered);
                // Group 1011 must be offered and 1012 must not, because only groups holding both
                // requested price codes qualify.
                Assert.Contains("\"TicketGroups\"={\"1011\"={\"DeliveryMethods\"={\"1\"=", offered);
                Assert.DoesNotContain("\"1012\"", offered);
                // The price breakdown is matched as one contiguous fragment, so it also fixes the
                // key order of the rendered table.
                Assert.Contains("\"OrderTaxCollection\"={\"1\"={\"TaxAmt\"=\"8.00\", \"TaxTypeId\"=\"1\"}}, \"PriceCodeId\"=\"1\", \"PricePerTicket\"=\"45.00\", \"PricePerTicketTax\"=\"3.60\", \"Quantity\"=\"2\"", offered);
                Assert.Contains("\"SupplierDisclaimers\"={\"71\"={\"SupplierNote\"=\"Floor tickets are standing only.\"", offered);

                // Each of these second ids draws a different failure reason from the server, and
                // each reply must carry success false.
                Assert.Contains("\"response\"=\"TicketsAreSoldOut\"}, \"success\"=false", engine.Callback("kernel.ticketsvcs_gettickets", "\"1001\", \"201\", [{\"PriceCodeId\":\"1\",\"Quantity\":\"1\"}], []"));
                Assert.Contains("\"response\"=\"NoContiguousSeats\"}, \"success\"=false", engine.Callback("kernel.ticketsvcs_gettickets", "\"1001\", \"301\", [{\"PriceCodeId\":\"1\",\"Quantity\":\"4\"}], []"));
                Assert.Contains("\"response\"=\"TicketsNotAvailable\"}, \"success\"=false", engine.Callback("kernel.ticketsvcs_gettickets", "\"1001\", \"999\", [{\"PriceCodeId\":\"1\",\"Quantity\":\"1\"}], []"));
            }
        }

        [Fact]
        public void LocksAreHeldUpdatedAndSoldToTheCardHolder()
        {
            using (var server = new TicketServer())
            using (var engine = new TicketEngine())
            {
                // The session must run before placeorder, which reads the card holder's name and
                // postal code from it.
                engine.Run(Session);
                var offered = engine.Callback("kernel.ticketsvcs_gettickets", "\"1001\", \"301\", [{\"PriceCodeId\":\"1\",\"Quantity\":\"2\"}], []");
                // If the pattern does not match, Value is an empty string and the lock calls below
                // fail their assertions.
                var lockGuid = Regex.Match(offered, "\"LockGuid\"=\"([0-9a-f-]+)\"").Groups[1].Value;
                // A lock update with the captured guid must succeed while the lock is still held.
                Assert.Contains("\"LockDuration\"=\"10\"}, \"success\"=true", engine.Callback("kernel.ticketsvcs_updateticketlock", "\"1001\", 3011, \"" + lockGuid + "\", 3"));

                // The totals must add up: subtotal 110 is 2 x 55, fee 11 is 2 x 5.50, tax 9.68 is
                // 2 x (4.40 + 0.44), and the total 130.68 is 110 + 11 + 9.68.
                var ordered = engine.Callback("kernel.ticketsvcs_placeorder", "\"1001\", \"s1\", {\"Email\":\"jane@example.com\"}, {\"Subtotal\":\"110\",\"TotalFee\":\"11\",\"TotalTax\":\"9.68\",\"Total\":\"130.68\",\"OrderId\":\"0\"}, "
                    + "[{\"DeliveryMethodId\":1,\"DeliverToName\":\"Jane Smith\",\"LockGuid\":\"" + lockGuid + "\",\"TicketGroupId\":3011,\"SuggestionTypeId\":1,\"PriceCodes\":[{\"PriceCodeId\":1,\"Quantity\":2,"
                    + "\"PricePerTicket\":\"55\",\"PricePerTicketTax\":\"4.40\",\"FeePerTicket\":\"5.50\",\"FeePerTicketTax\":\"0.44\",\"OrderTaxCollection\":[{\"TaxTypeId\":1,\"TaxAmt\":\"9.68\"}]}]}], [], []");
                Assert.Contains("\"order_id\"=\"5001\"}, \"success\"=true", ordered);
                // The server writes this log line from the session fields and the order arguments,
                // so it checks that the contact details and the group list reached the server
                // intact.
                Assert.Contains("PlaceOrder kiosk 1001 for Jane Smith (jane@example.com, 62701) total 130.68: group 3011 x2 by 1 to Jane Smith -> order 5001", server.Log);

                // The order took the lock, so there is none left to release.
                Assert.Contains("\"success\"=false", engine.Callback("kernel.ticketsvcs_releaseticketlock", "\"1001\", 3011, \"" + lockGuid + "\", 3"));
                // An update after the order must fail as well, because the same lock is gone.
                Assert.Contains("\"success\"=false", engine.Callback("kernel.ticketsvcs_updateticketlock", "\"1001\", 3011, \"" + lockGuid + "\", 1"));
            }
        }

        [Fact]
        public void TheCardsEmailIsFoundAndNotificationsAreSent()
        {
            using (var server = new TicketServer())
            using (var engine = new TicketEngine())
            {
                // Before any session runs there is no card to look up, so the lookup must fail.
                Assert.Contains("\"success\"=false", engine.Callback("kernel.ticketsvcs_getemailbycard", "\"1001\""));
                engine.Run(Session);
                Assert.Contains("\"Email\"=\"jane.smith@example.com\"", engine.Callback("kernel.ticketsvcs_getemailbycard", "\"1001\""));
                Assert.Contains("\"success\"=true", engine.Callback("kernel.ticketsvcs_sendnotification",
                    "\"1001\", [{\"SubscriptionType\":\"Event\",\"NotificationType\":\"SMS\",\"SubscriptionValue\":\"101\"}], \"jane.smith@example.com\""));
                // The server log confirms that the subscription reached the server with its type,
                // value and channel.
                Assert.Contains("SendNotification jane.smith@example.com: Event 101 by SMS: success", server.Log);
            }
        }

        [Fact]
        public void SimulatedCallsAnswerFromThePagesSettings()
        {
            // Settings are keyed by the page path. Each LiveCall flag set to false makes that call
            // answer from the neighbouring values. SelectedTicketGroupIds is itself a JSON string
            // array, so its quotes are escaped twice.
            const string settings = "{\"Remote Services\\\\Ticket Services\": {\"LiveCallGetTickets\": false, \"SelectedTicketGroupIds\": \"[\\\"2\\\"]\", "
                + "\"LiveCallPlaceOrder\": false, \"PlaceOrderResponseCode\": 12, \"PlaceOrderOrderId\": 77, "
                + "\"LiveCallUpdateTicketLock\": false, \"ServerBusyUpdateTicketLock\": false, \"CommFailureUpdateTicketLock\": true, "
                + "\"LiveCallReleaseTicketLock\": false, \"ServerBusyReleaseTicketLock\": true, \"CommFailureReleaseTicketLock\": false, "
                + "\"LiveCallGetEmailByCardID\": false, \"GetEmailByCardReturnValue\": \"sim@example.com\", \"LiveCallSendNotification\": false, \"CommFailureSendNotification\": true}}";
            // No TicketServer is opened, so any call that went live would have nothing to answer
            // it.
            using (var engine = new TicketEngine(settings))
            {
                engine.Run(Session);
                var offered = engine.Callback("kernel.ticketsvcs_gettickets", "\"1001\", \"301\", [], []");
                // Group 2 comes from SelectedTicketGroupIds, not from a server.
                Assert.Contains("\"TicketGroups\"={\"2\"={\"DeliveryMethods\"={\"2\"={", offered);
                Assert.Contains("\"PricePerTicket\"=\"50\"", offered);
                // The reply carries order id 77 and response code 12, which comes back as
                // CardDeclined with success false.
                Assert.Contains("\"order_id\"=\"77\", \"response\"=\"CardDeclined\"}, \"success\"=false", engine.Callback("kernel.ticketsvcs_placeorder", "\"1001\", \"s1\", {}, {}, [], [], []"));

                // A fresh guid is enough because the simulated lock calls hold no real lock.
                var guid = "\"" + Guid.NewGuid() + "\"";
                // The CommFailure flag makes the update answer Communications Failure with a
                // WaitForSuccessfulPing retry, while ServerBusy on the release answers Server Busy
                // with WaitAbsolute.
                Assert.Contains("\"type\"=\"WaitForSuccessfulPing\"}}, \"properties\"={\"is_online\"=true, \"response\"=\"Communications Failure\"}",
                    engine.Callback("kernel.ticketsvcs_updateticketlock", "\"1001\", 2, " + guid + ", 1"));
                Assert.Contains("\"type\"=\"WaitAbsolute\"}}, \"properties\"={\"is_online\"=true, \"response\"=\"Server Busy\"}",
                    engine.Callback("kernel.ticketsvcs_releaseticketlock", "\"1001\", 2, " + guid + ", 1"));
                Assert.Contains("\"Email\"=\"sim@example.com\"", engine.Callback("kernel.ticketsvcs_getemailbycard", "\"1001\""));
                Assert.Contains("\"response\"=\"Communications Failure\"", engine.Callback("kernel.ticketsvcs_sendnotification", "\"1001\", [], \"a@example.com\""));

                // Each preference page is opened through the engine and must close with OK.
                foreach (var key in new[] { "General", "Email", "Locking", "PlaceOrder", "GetTickets" })
                    Assert.Contains("page TicketServices_" + key + " closed with OK", engine.Run("page TicketServices_" + key + " 1"));
            }
        }

        /// <summary>The engine services the pages and the proxy call, in memory; callbacks run at once.</summary>
        private sealed class Services : IMachineSettingsStore, ICallbackService, IDataStoreService
        {
            /// <summary>
            /// Settings are stored under the path and the key joined by a vertical bar.
            /// </summary>
            private readonly System.Collections.Generic.Dictionary<string, object> m_values = new System.Collections.Generic.Dictionary<string, object>();
            /// <summary>
            /// Rows ignore the data store and table names, so every table shares this one
            /// dictionary keyed only by row key.
            /// </summary>
            private readonly System.Collections.Generic.Dictionary<string, object> m_rows = new System.Collections.Generic.Dictionary<string, object>();
            public T GetValue<T>(string path, string key) { return GetValue(path, key, default(T)); }
            /// <summary>
            /// The stored object is cast straight to T, so a value stored as one type and read as
            /// another throws instead of falling back to the default.
            /// </summary>
            public T GetValue<T>(string path, string key, T defaultValue) { object value; return m_values.TryGetValue(path + "|" + key, out value) ? (T)value : defaultValue; }
            public void SetValue<T>(string path, string key, T value) { m_values[path + "|" + key] = value; }
            /// <summary>
            /// The callback is invoked at once on the calling thread, so it has run before
            /// EnqueueCallback returns.
            /// </summary>
            public void EnqueueCallback(ICallbackEntry entry) { entry.Invoke(); }
            public void Set(string dataStore, string table, string key, string value) { m_rows[key] = value; }
            public void Remove(string dataStore, string table, string key) { m_rows.Remove(key); }
            /// <summary>
            /// The live dictionary is returned, so later Set and Remove calls show through it.
            /// </summary>
            public System.Collections.Generic.Dictionary<string, object> GetAll(string dataStore, string table) { return m_rows; }
        }

        /// <summary>
        /// Turns a callback-style proxy call into a blocking one. The test fails if no result
        /// arrives within 30 seconds, and a second callback would throw from SetResult.
        /// </summary>
        private static IRemoteServiceResult Call(Action<RemoteServiceCallback> call)
        {
            var done = new System.Threading.Tasks.TaskCompletionSource<IRemoteServiceResult>();
            call(r => done.SetResult(r));
            Assert.True(done.Task.Wait(30000));
            return done.Task.Result;
        }

        private static T Find<T>(Control page, string name) where T : Control
        {
            // The search includes nested controls, and Single throws unless exactly one control
            // has that name.
            return (T)page.Controls.Find(name, true).Single();
        }

        [Fact]
        public void PageSwitchesSteerTheSimulatedCalls()
        {
            var services = new Services();
            // These registrations stay on the process-wide locator after the test ends.
            ServiceLocator.Instance.AddService(typeof(IMachineSettingsStore), services);
            ServiceLocator.Instance.AddService(typeof(ICallbackService), services);

            var locking = new LockingPrefPage();
            // The test expects flipping the boxes, without calling SaveValues, to be enough to
            // steer the proxy.
            locking.LoadValues(null);
            Find<CheckBox>(locking, "m_liveCallUpdateTicketLock").Checked = false;
            Find<CheckBox>(locking, "m_simServerBusyUpdateTicketLock").Checked = false;
            Find<CheckBox>(locking, "m_simComFailureUpdateTicketLock").Checked = false;
            // With live, server-busy and comm-failure all off, the simulated update must report
            // success.
            Assert.True(Call(cb => TicketServiceProxy.Instance.UpdateTicketLock("1001", 1, Guid.NewGuid().ToString(), 2, cb)).Success);

            var email = new EmailPrefPage();
            email.LoadValues(null);
            Find<CheckBox>(email, "m_liveCallGetEmailByCard").Checked = false;
            Find<CheckBox>(email, "m_simServerBusyGetEmailByCard").Checked = true;
            Assert.Equal("Server Busy", Call(cb => TicketServiceProxy.Instance.GetEmailByCard("1001", cb)).Properties["response"]);

            // Loading the update services host provides the IConfigurationService used below.
            new UpdateServicesHost().Load();
            var ini = System.IO.Path.GetTempFileName();
            // The temporary INI file points the general page at the test server's address.
            System.IO.File.WriteAllText(ini, "[general]\nTicketServicesURL=" + TicketEngine.ServerUrl + "\n");
            ServiceLocator.Instance.GetService<IConfigurationService>().Add("system", ini, "general");
            var general = new GeneralPrefPage();
            general.LoadValues(null);
            Assert.Equal(TicketEngine.ServerUrl, Find<TextBox>(general, "m_urlTextBox").Text);
            Find<TextBox>(general, "m_timeoutTextBox").Text = "soon";
            // A timeout that is not a number must be refused by SaveValues.
            Assert.False(general.SaveValues(null));
            Find<TextBox>(general, "m_timeoutTextBox").Text = "45000";
            Assert.True(general.SaveValues(null));
            // A valid timeout must be saved and applied to the proxy.
            Assert.Equal(45000, TicketServiceProxy.Instance.Timeout);
        }

        [Fact]
        public void ExcludedProductionsBeyondTheInt32RangeAreReadBack()
        {
            var services = new Services();
            // The key 3000000000 is above Int32.MaxValue (2147483647), so reading it back needs a
            // long.
            services.Set("local", "ExcludedProductions", "3000000000", "{production_id=3000000000}");
            ServiceLocator.Instance.AddService(typeof(IDataStoreService), services);
            Assert.Equal(new long[] { 3000000000 }, ExcludedProductions.Instance.GetList());
        }
    }
}
