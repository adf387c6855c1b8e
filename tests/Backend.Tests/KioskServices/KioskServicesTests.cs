/*
 * Exercises the kiosk services host end to end: most tests build a Kiosk, change machine settings
 * such as LiveCall, StandAlone or the service URL, then call kernel functions or the queue and
 * check both the returned Lua tables and what the server printed. With LiveCall on, a service asks
 * the server; with it off, answers come from the values held in its preference page settings.
 * Pointing KioskServicesURL at port 1 makes calls fail so results read as offline, and StandAlone
 * keeps queued messages on the kiosk. One test checks response code matching without any kiosk.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.KernelExtension;
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;
using KioskEngine;
using Xunit;

namespace Backend.Tests.KioskServices
{
    public class KioskServicesTests
    {
        /// <summary>
        /// Setting paths for the health, store and authentication services used across the tests.
        /// </summary>
        private const string Health = "Remote Services\\Health Services", Store = "Remote Services\\Store Services", Auth = "Remote Services\\Authentication Services";

        /// <summary>
        /// Reads one named entry from the "properties" subtable of a callback result.
        /// </summary>
        private static object P(LuaTable result, string name)
        {
            return ((LuaTable)result["properties"])[name];
        }

        [Fact]
        public void HostRegistersEverythingAndSendsACrashAlertThroughTheQueue()
        {
            using (var k = new Kiosk())
            {
                // The host registers ten preference pages.
                Assert.Equal(10, ((PreferenceService)Engine.Get<IPreferenceService>()).Pages.Count);
                Assert.Same(MerchantServicesProxy.Instance, ServiceLocator.Instance.GetService<IMerchantServices>());
                var functions = ((KernelFunctionRegistry)Engine.Get<IKernelFunctionRegistryService>()).Functions;
                // Every registered kernel function is declared in the host's assembly.
                Assert.Same(typeof(KioskServicesHost).Assembly, functions.Values.Select(m => m.DeclaringType.Assembly).Distinct().Single());
                k.Set(Health, "LiveCall", true);
                // The crash alert goes through the queue, so the test waits until the depth
                // reaches one.
                k.Host.HandleHostCrash(new Exception("boom"));
                Kiosk.WaitFor(() => k.Depth == 1);
                ErrorList errors = null;
                // Waits until the host allows switching. Any reasons it refuses are returned in
                // errors.
                Kiosk.WaitFor(() => k.Host.CanSwitch(out errors));
                Assert.True(k.Host.CanSwitch(out errors));
                // Exactly one message is handed to the server.
                Assert.Equal(1, k.Queue.Process());
                Assert.True(k.Served("KioskAlert", "ApplicationCrash/: System.Exception: boom"));
                // After Deactivate returns no errors, a freshly queued alert is no longer sent.
                Assert.Empty(k.Host.Deactivate());
                k.Queue.Enqueue(0, "KioskAlert", new { MessageType = "KioskAlert" });
                Assert.Equal(0, k.Queue.Process());
            }
        }

        [Fact]
        public void QueuedMessagesLeaveOnlyWhenOnlineNotBusyNotStandAloneAndTaken()
        {
            using (var k = new Kiosk())
            {
                k.Queue.Enqueue(0, "KioskAlert", new { MessageType = "KioskAlert", AlertType = "Test" });
                k.Queue.Enqueue(0, "Unknown", new { MessageType = "Unknown" });
                // Each gate reads "path|key|blocking value". The value is set, nothing must leave
                // the queue, and then the opposite value is restored. The StandAlone gate uses the
                // plain "Store" path, not the Store constant.
                foreach (var gate in new[] { Health + "|IsOnline|False", Health + "|IsServerBusy|True", "Store|StandAlone|True" })
                {
                    var part = gate.Split('|');
                    k.Set(part[0], part[1], bool.Parse(part[2]));
                    Assert.Equal(0, k.Queue.Process());
                    k.Set(part[0], part[1], !bool.Parse(part[2]));
                }
                // The server takes the alert and answers the unknown message with Success false, which stays queued.
                Assert.Equal(1, k.Queue.Process());
                // The unknown message is the one left behind.
                Assert.Equal(1, k.Depth);
                Assert.True(k.Served("KioskAlert", "Success=True Test/"));
            }
        }

        [Fact]
        public void PendingStatesComeBackFromTheServerAsATable()
        {
            using (var k = new Kiosk())
            {
                k.Set(Store, "LiveCall", true);
                var result = k.Call("kernel.storesvcs_getpendingstates");
                // The states table is indexed from 1, as in Lua arrays.
                Assert.Equal("Texas", ((LuaTable)((LuaTable)P(result, "states"))[1])["name"]);
                // Single billing answers true for 3 and false for 2.
                Assert.True((bool)Engine.CallFunction("kernel.storesvcs_issinglebilling", 3));
                Assert.False((bool)Engine.CallFunction("kernel.storesvcs_issinglebilling", 2));
            }
        }

        [Fact]
        public void PingSendsTheStatisticsAndTakesTheOnlineStatusFromTheReply()
        {
            // Every reply from this server reports ServerBusy.
            using (var k = new Kiosk(serverBusy: true))
            {
                Func<bool> isOnline = () => (bool)Engine.CallFunction("kernel.healthsvcs_isonline");
                k.Set(Health, "LiveCall", true);
                Engine.CallFunction("kernel.healthsvcs_enqueuestatistic", "Vends", "3");
                Engine.CallFunction("kernel.healthsvcs_ping", "1001");
                // The ping reply sets the status to "Busy".
                Kiosk.WaitFor(() => HealthServicesProxy.Instance.RemoteServicesStatus == "Busy");
                Assert.Equal("Busy", HealthServicesProxy.Instance.RemoteServicesStatus);
                Assert.True(k.Served("KioskPing", "1 statistics"));
                // The kiosk still counts as online even though the server is busy.
                Assert.True(isOnline());
                // Nothing listens on loopback port 1, so the next ping fails and online turns
                // false.
                k.Set(Store, "KioskServicesURL", "http://127.0.0.1:1/");
                Engine.CallFunction("kernel.healthsvcs_ping", "1001");
                Kiosk.WaitFor(() => !isOnline());
                Assert.False(isOnline());
            }
        }

        [Fact]
        public void EveryPageLoadsAndSavesAndTheHealthPageRefreshesAndPings()
        {
            using (var k = new Kiosk())
            {
                var pages = ((PreferenceService)Engine.Get<IPreferenceService>()).Pages;
                // Every page must load its values and then save them successfully.
                foreach (var page in pages)
                {
                    page.Host.LoadValues(page);
                    Assert.True(page.Host.SaveValues(page));
                }
                var health = pages.Select(p => p.Host).OfType<HealthServicesPreferencePage>().Single();
                const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                // Reads the private m_timer field by reflection: the page's refresh timer is
                // running after load.
                Assert.True(((Timer)typeof(HealthServicesPreferencePage).GetField("m_timer", flags).GetValue(health)).Enabled);
                k.Set(Health, "LiveCall", true);
                // Calls the private OnPing handler directly, as a click would, with a null sender.
                typeof(HealthServicesPreferencePage).GetMethod("OnPing", flags).Invoke(health, new object[] { null, EventArgs.Empty });
                Assert.True(k.Served("KioskPing", "store=1001"));
            }
        }

        [Fact]
        public void ReturnsAreQueuedWithTheTimeNowWhenUnreadableAndEmptyBarcodesDropped()
        {
            using (var k = new Kiosk())
            {
                // StandAlone keeps queued returns on the kiosk, so Peek can inspect them.
                k.Set("Store", "StandAlone", true);
                // A return with an empty barcode is dropped and never queued.
                Engine.CallFunction("kernel.invsvcs_return", "1001", "KioskReturn", "", 1, 1, "2026-01-01");
                // An unknown return type and an unreadable time are still accepted.
                Assert.True((bool)k.Call("kernel.invsvcs_return2", "1001", "odd", "0123", 2, 5, "not a time")["success"]);
                // Only the second return is in the queue.
                var message = Assert.Single(k.Peek());
                // The unknown type "odd" is stored as KioskReturn, and the unreadable time is
                // replaced by the current UTC time.
                Assert.Equal((int)ReturnType.KioskReturn, message["ReturnType"]);
                Assert.InRange((DateTime)message["Time"], DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            }
        }

        [Fact]
        public void QueuedCallsThatThrowReportFailure()
        {
            using (var k = new Kiosk())
            {
                k.Set(Health, "LiveCall", true);
                // Store number "abc" makes each queued call throw, which is reported as success
                // false.
                Assert.False((bool)k.Call("kernel.invsvcs_return2", "abc", "KioskReturn", "0123", 2, 5, "2026-01-01")["success"]);
                Assert.False((bool)k.Call("kernel.healthsvcs_sendalert3", "abc", "Test", null, "boom")["success"]);
                Assert.False((bool)k.Call("kernel.healthsvcs_sendauditevent2", "abc", "Login", "tech", "kiosk", "signed in")["success"]);
                Assert.False((bool)k.Call("kernel.promosvcs_kioskoptin2", "abc", new LuaTable(), false)["success"]);
                k.Open("s1", "4111111111111111=3012");
                ((ShoppingSession)Engine.Get<IShoppingSessionService>().GetSession("s1")).StoreNumber = "abc";
                Assert.False((bool)k.Call("kernel.merchsvcs_reconcile", "s1")["success"]);
                k.Set(Health, "LiveCall", false);
                // With LiveCall off and a valid store, the audit event succeeds.
                Assert.True((bool)k.Call("kernel.healthsvcs_sendauditevent2", "1001", "Login", "tech", "kiosk", "signed in")["success"]);
            }
        }

        /// <summary>
        /// "*" is the wildcard code, and Declined has an exact code.
        /// </summary>
        private enum Coded
        {
            [ResponseCode(Name = "*")] Other,
            [ResponseCode(Name = "Declined")] Declined
        }

        [Fact]
        public void ExactResponseCodesWinOverTheWildcard()
        {
            // "declined" matches the exact code regardless of case. "Expired" has no exact match,
            // so it falls to the wildcard.
            Assert.Equal(Coded.Declined, ResponseCodeAttribute.GetFieldsForResponseCode(typeof(Coded), "declined"));
            Assert.Equal(Coded.Other, ResponseCodeAttribute.GetFieldsForResponseCode(typeof(Coded), "Expired"));
        }

        [Fact]
        public void AMessageWithANullCardIsSent()
        {
            using (var k = new Kiosk())
            {
                // The card property is null, yet the server still answers Success true.
                var reply = KioskServicesProxy.Instance.ExecuteMessage(new { MessageType = "KioskAlert", StoreNumber = 1001, AlertType = "Null", CreditCard = (object)null });
                Assert.Equal(true, reply["Success"]);
                Assert.True(k.Served("KioskAlert", "Null/"));
            }
        }

        [Fact]
        public void PromotionCodesAreValidatedFromThePageListAndLive()
        {
            using (var k = new Kiosk())
            {
                // Each page list entry reads code|amount|type|response.
                k.Set("Remote Services\\Promotion Services", "PromoCodes", new[] { "SAVE1|1.50|FixedValue|Valid" });
                // "save1" finds the entry "SAVE1", so codes match regardless of case.
                var simulated = k.Call("kernel.promosvcs_validatecode", "1001", "save1");
                Assert.Equal("Valid", P(simulated, "response"));
                Assert.Equal(1.50m, P(simulated, "amount"));
                k.Set("Remote Services\\Promotion Services", "LiveCall", true);
                // Live, the server answers CodeExpired for "OLD".
                Assert.Equal("CodeExpired", P(k.Call("kernel.promosvcs_validatecode", "1001", "OLD"), "response"));
            }
        }

        [Fact]
        public void OptInIsQueuedWithTheCardHashAndLoggedMasked()
        {
            using (var k = new Kiosk())
            {
                k.Open("s1", "4111111111111111=3012");
                // One opt-in item, built as a Lua table keyed by field name.
                var item = new LuaTable { ["item_id"] = "42", ["item_type"] = "Title", ["optin_method_type"] = "Email", ["optin_method_data"] = "ann@example.com" };
                k.Call("kernel.promosvcs_kioskoptin2", "1001", new LuaTable { [1] = item }, true);
                Assert.Equal(1, k.Queue.Process());
                // The server confirms one item and that a card hash came with it.
                Assert.True(k.Served("KioskOptIn", "1 opt-in items, card hash given"));
                var log = File.ReadAllText(k.Log);
                // The log shows the card only in masked form and never shows the opt-in method
                // data.
                Assert.Contains("axxxxxxxxxxxxxx", log);
                Assert.DoesNotContain("ann@example.com", log);
            }
        }

        [Fact]
        public void EmailConfirmationComesFromTheServerOrTheSimulationAndAFailureReadsOffline()
        {
            using (var k = new Kiosk())
            {
                k.Open("s1", "4111111111111111=3012");
                Func<LuaTable> lookup = () => k.Call("kernel.merchsvcs_emaillookup", "1001", "ann@example.com");
                // The server sends ConfirmationStatus 0, which reads as DoNotShow.
                Assert.Equal("DoNotShow", P(lookup(), "confirmation_status"));
                Assert.True(k.Served("EmailConfirm", "ConfirmationStatus=0"));
                k.Set(Store, "KioskServicesURL", "http://127.0.0.1:1/");
                // With the URL unreachable, the lookup reports is_online false.
                Assert.Equal(false, P(lookup(), "is_online"));
                k.Set("Remote Services\\Marketing Optin Services", "LiveCall", false);
                k.Set("Remote Services\\Marketing Optin Services", "ConfirmationStatusCode", "Show");
                // With LiveCall off, the status comes from the ConfirmationStatusCode setting.
                Assert.Equal("Show", P(lookup(), "confirmation_status"));
            }
        }

        [Fact]
        public void UsersAreAuthenticatedLiveWithTheSharedEncodingStandAloneAndFromThePageList()
        {
            using (var k = new Kiosk())
            {
                // Returns the "response" property for a user, with a fixed password and an LDAP
                // flag.
                Func<string, bool, object> authenticate = (user, ldap) => P(k.Call("kernel.authsvcs_authenticateuser", "1001", user, "tech123", ldap), "response");
                k.Set(Auth, "LiveCall", true);
                Assert.Equal("Valid", authenticate("tech", false));
                Assert.True(k.Served("Authenticate", "tech signed in"));
                k.Set("Store", "StandAlone", true);
                // When StandAlone, a plain user fails but an LDAP user is accepted.
                Assert.Equal("AuthenticationFailed", authenticate("tech", false));
                Assert.Equal("Valid", authenticate("tech", true));
                k.Set(Auth, "LiveCall", false);
                k.Set(Auth, "Users", new[] { "tech|Valid" });
                // The page list is consulted, and "TECH" matches "tech", so user names ignore
                // case.
                Assert.Equal("Valid", authenticate("TECH", false));
            }
        }

        [Fact]
        public void AuthorizeReadsProfileOffersAndReferenceAndReconcileQueuesIt()
        {
            using (var k = new Kiosk())
            {
                var cart = k.Open("s1", "4111111111111111=3012");
                k.Set("Remote Services\\Merchant Services", "LiveCall", true);
                var result = k.Call("kernel.merchsvcs_authorize", "s1");
                Assert.Equal("Approved", P(result, "response"));
                Assert.Equal("Free night rental", ((LuaTable)P(result, "offers"))["offer_1"]);
                // Authorize writes the server's reference number into the cart.
                Assert.Equal(500001L, cart.ReferenceNumber);
                // Reservation authorize with "400001" answers Error.
                Assert.Equal("Error", P(k.Call("kernel.merchsvcs_resvauthorize", "s1", "400001"), "response"));
                k.Open("s2", "4000000000000002=3012");
                // The server declines the second card.
                Assert.Equal("Declined", P(k.Call("kernel.merchsvcs_authorize", "s2"), "response"));
                k.Set("Store", "StandAlone", true);
                // When StandAlone, authorize approves without the server and reports is_online
                // false.
                var offline = k.Call("kernel.merchsvcs_authorize", "s1");
                Assert.Equal("Approved", P(offline, "response"));
                Assert.Equal(false, P(offline, "is_online"));
                k.Set("Store", "StandAlone", false);
                // Reconcile queues a message carrying the cart's reference, which Process then
                // sends.
                k.Call("kernel.merchsvcs_reconcile", "s1");
                Assert.Equal(1, k.Queue.Process());
                Assert.True(k.Served("Reconcile", "reference 500001"));
            }
        }

        [Fact]
        public void DigitalCallsReadCreditsCustomerAndFreeTrialFromTheServer()
        {
            using (var k = new Kiosk())
            {
                k.Open("s1", "4111111111111111=3012");
                var credits = k.Call("kernel.digitalsvcs_getcustomercredits", "s1");
                // The credit allocations table is indexed from 0.
                Assert.Equal("001234567890", ((LuaTable)((LuaTable)P(credits, "credit_allocations"))[0])["barcode"]);
                Assert.Equal("Ann", P(k.Call("kernel.digitalsvcs_getcustomer", "s1", "4111111111111111"), "cp_first_name"));
                k.Open("s2", "5500000000000004=3012");
                // A free trial profile can be created for the new customer.
                Assert.Equal(true, P(k.Call("kernel.digitalsvcs_createrbifreetrial", "s2", "bob@example.com", "New"), "can_create_profile"));
            }
        }
    }
}
