using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Kernel;
using Brarito.KioskServices.KernelExtension;
using Brarito.KioskServices.Proxy;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;
using Xunit;
using Dict = System.Collections.Generic.IDictionary<string, object>;

namespace Backend.Tests.KioskServices
{
    [Collection("KioskServices")]
    public class KioskServicesTests
    {
        private const string Health = "Remote Services\\Health Services", Store = "Remote Services\\Store Services", Auth = "Remote Services\\Authentication Services";

        private static object P(LuaTable result, string name)
        {
            return ((LuaTable)result["properties"])[name];
        }

        [Fact]
        public void HostRegistersEverythingAndSendsACrashAlertThroughTheQueue()
        {
            using (var e = new FakeEngine())
            {
                var host = new KioskServicesHost();
                Assert.Empty(host.Load());
                Assert.Equal(10, e.Pages.Count);
                Assert.Same(MerchantServicesProxy.Instance, ServiceLocator.Instance.GetService<IMerchantServices>());
                Assert.Empty(host.Reset());
                Assert.Same(typeof(KioskServicesHost).Assembly, Assert.Single(e.Registered));
                Assert.Empty(host.Activate());
                try
                {
                    e.SetValue(Health, "LiveCall", true);
                    host.HandleHostCrash(new Exception("boom"));
                    FakeEngine.WaitFor(() => e.Queue.Count == 1);
                    ErrorList errors;
                    Assert.True(host.CanSwitch(out errors));
                    Assert.Equal(1, e.Drain());
                    Assert.Equal("ApplicationCrash", e.Sent("KioskAlert").Single()["AlertType"]);
                }
                finally
                {
                    Assert.Empty(host.Deactivate());
                }
                e.Enqueue(0, "KioskAlert", new { DateTime = "KioskAlert" });
                Assert.Equal(0, e.Drain());
            }
        }

        [Fact]
        public void QueuedMessagesLeaveOnlyWhenOnlineNotBusyNotStandAloneAndTaken()
        {
            using (var e = new FakeEngine())
            {
                var host = new KioskServicesHost();
                host.Activate();
                try
                {
                    e.Enqueue(0, "KioskAlert", new { DateTime = "KioskAlert" });
                    foreach (var gate in new[] { "Health|IsOnline", "Health|IsServerBusy", "Store|StandAlone" })
                    {
                        var path = gate.StartsWith("Health") ? Health : "Store";
                        var key = gate.Split('|')[1];
                        e.SetValue(path, key, key != "IsOnline");
                        Assert.Equal(0, e.Drain());
                        e.SetValue(path, key, key == "IsOnline");
                    }
                    e.Reply = q => new { Success = false };
                    Assert.Equal(0, e.Drain());
                    e.Reply = q => new { Success = true };
                    Assert.Equal(1, e.Drain());
                    Assert.Equal(2, e.Sent("KioskAlert").Count);
                }
                finally
                {
                    host.Deactivate();
                }
            }
        }

        [Fact]
        public void PendingStatesComeBackFromTheServerAsATable()
        {
            using (var e = new FakeEngine())
            {
                e.SetValue(Store, "LiveCall", true);
                e.Reply = q => new { Success = true, States = new[] { new { Id = 1, Description = "Texas" } } };
                var result = e.Call(f => StoreServicesFunctions.GetPendingStates(f));
                Assert.Equal("Texas", ((LuaTable)((LuaTable)P(result, "states"))[1])["name"]);
                Assert.True(StoreServicesFunctions.IsSingleBilling(3));
                Assert.False(StoreServicesFunctions.IsSingleBilling(2));
            }
        }

        [Fact]
        public void PingSendsTheStatisticsAndTakesTheOnlineStatusFromTheReply()
        {
            using (var e = new FakeEngine())
            {
                e.SetValue(Health, "LiveCall", true);
                e.Reply = q => new { Success = true, IsOnline = true, ServerBusy = true };
                HealthServicesFunctions.EnqueueStatistic("Vends", "3");
                HealthServicesFunctions.Ping("1001");
                FakeEngine.WaitFor(() => HealthServicesProxy.Instance.RemoteServicesStatus == "Busy");
                Assert.Equal("3", ((Dict)e.Sent("KioskPing").Single()["Statistics"])["Vends"]);
                Assert.True(HealthServicesFunctions.IsOnline());
                e.SetValue(Store, "KioskServicesURL", "http://127.0.0.1:1/");
                HealthServicesFunctions.Ping("1001");
                FakeEngine.WaitFor(() => !HealthServicesFunctions.IsOnline());
                Assert.False(HealthServicesFunctions.IsOnline());
            }
        }

        [Fact]
        public void EveryPageLoadsAndSavesAndTheHealthPageRefreshesAndPings()
        {
            using (var e = new FakeEngine())
            {
                new KioskServicesHost().Load();
                foreach (var page in e.Pages)
                {
                    page.LoadValues(null);
                    Assert.True(page.SaveValues(null));
                }
                var health = e.Pages.OfType<HealthServicesPreferencePage>().Single();
                const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                Assert.True(((Timer)typeof(HealthServicesPreferencePage).GetField("m_timer", flags).GetValue(health)).Enabled);
                e.SetValue(Health, "LiveCall", true);
                typeof(HealthServicesPreferencePage).GetMethod("OnPing", flags).Invoke(health, new object[] { null, EventArgs.Empty });
                FakeEngine.WaitFor(() => e.Sent("KioskPing").Count == 1);
                Assert.Equal(1001, e.Sent("KioskPing").Single()["StoreNumber"]);
            }
        }

        [Fact]
        public void ReturnsAreQueuedWithTheTimeNowWhenUnreadableAndEmptyBarcodesDropped()
        {
            using (var e = new FakeEngine())
            {
                InventoryServicesFunctions.Return("1001", "KioskReturn", "", 1, 1, "2026-01-01");
                Assert.True((bool)e.Call(f => InventoryServicesFunctions.Return("1001", "odd", "0123", 2, 5, "not a time", f))["success"]);
                var message = Encoding.ASCII.GetString(Assert.Single(e.Queue).Data).ToDictionary();
                Assert.Equal((int)ReturnType.KioskReturn, message["ReturnType"]);
                Assert.InRange((DateTime)message["Time"], DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            }
        }

        [Fact]
        public void PromotionCodesAreValidatedFromThePageListAndLive()
        {
            using (var e = new FakeEngine())
            {
                e.SetValue("Remote Services\\Promotion Services", "PromoCodes", new[] { "SAVE1|1.50|FixedValue|Valid" });
                var simulated = e.Call(f => PromotionServicesFunctions.ValidatePromotionCode("1001", "save1", f));
                Assert.Equal("Valid", P(simulated, "response"));
                Assert.Equal(1.50m, P(simulated, "amount"));
                e.SetValue("Remote Services\\Promotion Services", "LiveCall", true);
                e.Reply = q => new { Success = false, IsOnline = true, Errors = new[] { new { Code = "CodeExpired" } } };
                Assert.Equal("CodeExpired", P(e.Call(f => PromotionServicesFunctions.ValidatePromotionCode("1001", "OLD", f)), "response"));
            }
        }

        [Fact]
        public void OptInIsQueuedWithTheCardHashAndLoggedMasked()
        {
            using (var e = new FakeEngine())
            {
                var item = new LuaTable { ["item_id"] = "42", ["item_type"] = "Title", ["optin_method_type"] = "Email", ["optin_method_data"] = "ann@example.com" };
                e.Call(f => PromotionServicesFunctions.KioskOptIn("1001", new LuaTable { [1] = item }, true, f));
                var message = Encoding.ASCII.GetString(e.Queue.Single().Data);
                Assert.Contains("\"HashId\":\"HASH\"", message);
                var log = Path.GetTempFileName();
                var previous = Environment.GetEnvironmentVariable("BRARITO_LOG");
                Environment.SetEnvironmentVariable("BRARITO_LOG", log);
                try
                {
                    Assert.True((bool)KioskServicesProxy.Instance.ExecuteMessage(message)["Success"]);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BRARITO_LOG", previous);
                }
                Assert.Equal("ann@example.com", ((Dict)((IList)e.Sent("KioskOptIn").Single()["Items"])[0])["OptInMethodData"]);
                Assert.DoesNotContain("ann@example.com", File.ReadAllText(log));
            }
        }

        [Fact]
        public void EmailConfirmationComesFromTheServerOrTheSimulationAndAFailureReadsOffline()
        {
            using (var e = new FakeEngine())
            {
                Func<LuaTable> lookup = () => e.Call(f => MerchantServicesFunctions.EmailLookup("1001", "ann@example.com", f));
                e.Reply = q => new { Success = true, ConfirmationStatus = 1 };
                Assert.Equal("Show", P(lookup(), "confirmation_status"));
                e.SetValue(Store, "KioskServicesURL", "http://127.0.0.1:1/");
                Assert.Equal(false, P(lookup(), "is_online"));
                e.SetValue("Remote Services\\Marketing Optin Services", "LiveCall", false);
                e.SetValue("Remote Services\\Marketing Optin Services", "ConfirmationStatusCode", "Show");
                Assert.Equal("Show", P(lookup(), "confirmation_status"));
            }
        }

        [Fact]
        public void UsersAreAuthenticatedLiveWithTheSharedEncodingStandAloneAndFromThePageList()
        {
            using (var e = new FakeEngine())
            {
                Func<string, bool, object> authenticate = (user, ldap) => P(e.Call(f => AuthenticationServicesFunctions.AuthenticateUser("1001", user, "tech123", ldap, f)), "response");
                e.SetValue(Auth, "LiveCall", true);
                Assert.Equal("Valid", authenticate("tech", false));
                var password = Convert.FromBase64String((string)e.Sent("Authenticate").Single()["Password"]);
                using (var des = new TripleDESCryptoServiceProvider())
                using (var decryptor = des.CreateDecryptor(new Guid("{11111111-2222-3333-4444-555555555555}").ToByteArray(), new Guid("{66666666-7777-8888-9999-AAAAAAAAAAAA}").ToByteArray()))
                    Assert.Equal("tech123", Encoding.Default.GetString(decryptor.TransformFinalBlock(password, 0, password.Length)));
                e.SetValue("Store", "StandAlone", true);
                Assert.Equal("AuthenticationFailed", authenticate("tech", false));
                Assert.Equal("Valid", authenticate("tech", true));
                e.SetValue(Auth, "LiveCall", false);
                e.SetValue(Auth, "Users", new[] { "tech|Valid" });
                Assert.Equal("Valid", authenticate("TECH", false));
            }
        }

        [Fact]
        public void AuthorizeReadsProfileOffersAndReferenceAndReconcileQueuesIt()
        {
            using (var e = new FakeEngine())
            {
                var session = new FakeSession();
                e.Sessions["s1"] = session;
                Func<LuaTable> authorize = () => e.Call(f => MerchantServicesFunctions.Authorize("s1", f));
                e.SetValue("Remote Services\\Merchant Services", "LiveCall", true);
                e.Reply = q => new { Success = true, ReferenceNumber = 500001, CustomerProfile = new { Valid = true, FirstName = "Ann" }, Offers = new[] { new { Name = "Free night" } } };
                var result = authorize();
                Assert.Equal("Approved", P(result, "response"));
                Assert.Equal("Free night", ((LuaTable)P(result, "offers"))["offer_1"]);
                Assert.Equal(500001L, session.ReferenceNumber);
                Assert.Equal("Error", P(e.Call(f => MerchantServicesFunctions.ReservationAuthorize("s1", "400001", f)), "response"));
                e.Reply = q => new { Success = false, Errors = new[] { new { Code = "Declined" } } };
                Assert.Equal("Declined", P(authorize(), "response"));
                e.SetValue("Store", "StandAlone", true);
                var offline = authorize();
                Assert.Equal("Approved", P(offline, "response"));
                Assert.Equal(false, P(offline, "is_online"));
                e.Call(f => MerchantServicesFunctions.Reconcile("s1", f));
                Assert.Contains("\"ReferenceNumber\":500001", Encoding.ASCII.GetString(e.Queue.Single().Data));
            }
        }

        [Fact]
        public void DigitalCallsReadCreditsCustomerAndFreeTrialFromTheServer()
        {
            using (var e = new FakeEngine())
            {
                e.Sessions["s1"] = new FakeSession();
                e.Reply = q => new { Success = true, CustomerProfile = new { Valid = true, FirstName = "Ann" }, CreditAllocations = new[] { new { Barcode = "0123", Amount = 1.99m, NumberApplied = 1 } } };
                var credits = e.Call(f => DigitalServicesFunctions.GetCustomerCredits("s1", f));
                Assert.Equal("0123", ((LuaTable)((LuaTable)P(credits, "credit_allocations"))[0])["barcode"]);
                e.Reply = q => new { Success = true, CustomerProfile = new { HasCustomerProfile = true, CPFirstName = "Ann", CPLastName = "Lee" } };
                Assert.Equal("Ann", P(e.Call(f => DigitalServicesFunctions.GetCustomer("s1", "card", f)), "cp_first_name"));
                e.Reply = q => new { Success = true, CanCreateProfile = false, CustomerProfile = new { CanCreateProfile = true } };
                Assert.Equal(true, P(e.Call(f => DigitalServicesFunctions.CreateRBIFreeTrial("s1", "a@b.c", "New", f)), "can_create_profile"));
            }
        }
    }
}
