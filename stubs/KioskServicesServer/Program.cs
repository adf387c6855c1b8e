// Stand-in for the kiosk services server: serves Brarito.REDS.Framework.IMessageService over .NET Remoting
// (HttpChannel, binary formatters) and the REST form post on 127.0.0.1, answering the 004 proxies'
// messages from the request and its own small data (KioskServicesServer.data.json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using Brarito.REDS.Framework;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace Brarito.KioskServicesServer
{
    internal class MessageService : MarshalByRefObject, IMessageService
    {
        public string Process(string message)
        {
            return Program.Handle("Remoting", message);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    // Mono's remoting HTTP client never closes the reply stream, so each call holds one of the two
    // connections a process may open to a server and the third call times out. A reply sent with
    // status 500 (which remoting clients read as an ordinary reply message) makes Mono read the reply
    // through and free its connection.
    internal class ReleaseConnectionSinkProvider : IServerChannelSinkProvider
    {
        public IServerChannelSinkProvider Next { get; set; }

        public void GetChannelData(IChannelDataStore channelData)
        {
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            return new Sink { NextChannelSink = Next.CreateSink(channel) };
        }

        private class Sink : BaseChannelSinkWithProperties, IServerChannelSink
        {
            public IServerChannelSink NextChannelSink { get; set; }

            public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
                out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                var processing = NextChannelSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
                if (responseHeaders != null)
                {
                    responseHeaders["__HttpStatusCode"] = 500;
                    responseHeaders["__HttpReasonPhrase"] = "Remoting Reply";
                }
                return processing;
            }

            public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
            {
                sinkStack.AsyncProcessResponse(msg, headers, stream);
            }

            public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
            {
                return null;
            }
        }
    }

    internal static class Program
    {
        // The key and IV the authentication proxy encrypts passwords with (shared protocol encoding).
        private static readonly byte[] PasswordKey = new Guid("{11111111-2222-3333-4444-555555555555}").ToByteArray();
        private static readonly byte[] PasswordIV = new Guid("{66666666-7777-8888-9999-AAAAAAAAAAAA}").ToByteArray();
        private static readonly string[] NameKeys = { "Action", "Command", "Function", "MessageType", "DateTime" };
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private static readonly object Sync = new object();
        private static Row Data;

        private static int Main(string[] args)
        {
            int remotingPort = 18091, restPort = 18092;
            string uri = "KioskServices/MessageService.rem";
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KioskServicesServer.data.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--remoting-port": remotingPort = int.Parse(args[i + 1]); break;
                    case "--rest-port": restPort = int.Parse(args[i + 1]); break;
                    case "--uri": uri = args[i + 1].TrimStart('/'); break;
                    case "--data": dataFile = args[i + 1]; break;
                    default: Console.Error.WriteLine("usage: KioskServicesServer.exe [--remoting-port N] [--rest-port N] [--uri OBJECT_URI] [--data FILE]"); return 2;
                }
            }

            Data = Json.Deserialize<Row>(File.ReadAllText(dataFile));
            foreach (var key in Data.Keys.ToList())
            {
                if (Data[key] is IList list && !(Data[key] is ArrayList))
                    Data[key] = new ArrayList(list);
            }

            var properties = new Hashtable { { "name", "KioskServices" }, { "port", remotingPort }, { "bindTo", "127.0.0.1" }, { "machineName", "127.0.0.1" } };
            ChannelServices.RegisterChannel(new HttpChannel(properties, new BinaryClientFormatterSinkProvider(), new ReleaseConnectionSinkProvider { Next = new BinaryServerFormatterSinkProvider() }), false);
            RemotingServices.Marshal(new MessageService(), uri, typeof(IMessageService));

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", restPort));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(o => ServeRest(context));
                }
            }) { IsBackground = true }.Start();

            Console.WriteLine("Kiosk services stand-in server, data {0}", dataFile);
            Console.WriteLine("  Remoting (KioskServicesProtocol=Remoting): http://127.0.0.1:{0}/{1}", remotingPort, uri);
            Console.WriteLine("  REST form post (KioskServicesProtocol=Rest): http://127.0.0.1:{0}/{1}", restPort, uri);
            Console.WriteLine("Waiting for messages; Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static void ServeRest(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string json = HttpUtility.ParseQueryString(body)["payload"];
            byte[] reply = Encoding.UTF8.GetBytes(json == null ? string.Empty : HttpUtility.UrlEncode(Handle("REST", json)));
            context.Response.StatusCode = json == null ? 400 : 200;
            context.Response.ContentType = "application/x-www-form-urlencoded";
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        internal static string Handle(string protocol, string json)
        {
            var reply = new Row { { "Success", false }, { "ServerName", Str(Data, "ServerName") }, { "IsOnline", true }, { "ServerBusy", Bool(Data, "ServerBusy") } };
            string name = "?", note;
            Row request = null;
            lock (Sync)
            {
                try
                {
                    request = Json.Deserialize<Row>(json);
                    name = NameKeys.Where(request.ContainsKey).Select(k => Str(request, k)).FirstOrDefault() ?? "?";
                    note = Dispatch(name, request, reply);
                }
                catch (Exception ex)
                {
                    note = Fail(reply, "Error", ex.GetType().Name + ": " + ex.Message);
                }
            }
            string store = request == null ? "" : Str(request, request.ContainsKey("StoreNumber") ? "StoreNumber" : "OriginalStoreNumber");
            Console.WriteLine("{0:HH:mm:ss} {1,-8} {2,-22} store={3,-5} Success={4} {5}", DateTime.Now, protocol, name, store, reply["Success"], note);
            return Json.Serialize(reply);
        }

        private static string Dispatch(string name, Row q, Row r)
        {
            switch (name)
            {
                // Store
                case "GetPendingStates":
                    var stateIds = PendingKiosks().Select(k => Int(k, "StateGroupId")).ToList();
                    r["States"] = Rows("States").Where(s => stateIds.Contains(Int(s, "Id"))).Select(s => Pick(s, "Id", "Description")).ToList();
                    return Ok(r, Count(r["States"]) + " states with pending kiosks");
                case "GetPendingBanners":
                    var bannerIds = PendingKiosks().Where(k => Int(k, "StateGroupId") == Int(q, "StateGroupId")).Select(k => Int(k, "BannerId")).ToList();
                    r["Banners"] = Rows("Banners").Where(b => bannerIds.Contains(Int(b, "Id"))).Select(b => Pick(b, "Id", "Name")).ToList();
                    return Ok(r, Count(r["Banners"]) + " banners in state group " + Int(q, "StateGroupId"));
                case "GetPendingKiosks":
                    r["PendingKiosks"] = PendingKiosks().Where(k => Int(k, "StateGroupId") == Int(q, "StateGroupId") && Int(k, "BannerId") == Int(q, "BannerId"))
                        .Select(k => Pick(k, "Id", "City", "State", "ZipCode", "DueTime", "Address", "MarketName", "KaseyaMarketName")).ToList();
                    return Ok(r, Count(r["PendingKiosks"]) + " pending kiosks");

                // Health
                case "KioskPing":
                    r["ServerTime"] = DateTime.UtcNow;
                    Record("Pings", q);
                    return Ok(r, string.Format("{0} versions, {1} statistics", Dict(q, "Versions").Count, Dict(q, "Statistics").Count));
                case "KioskAlert":
                    Record("Alerts", q);
                    return Ok(r, Str(q, "AlertType") + "/" + Str(q, "SubType") + ": " + Short(Str(q, "Message")));
                case "AuditEvent":
                    Record("AuditEvents", q);
                    return Ok(r, Str(q, "EventType") + " by " + Str(q, "UserName") + " from " + Str(q, "Source") + ": " + Short(Str(q, "Message")));

                // Inventory
                case "Return":
                    var returned = Disc(Str(q, "Barcode"), true);
                    returned["Deck"] = Int(q, "Deck");
                    returned["Slot"] = Int(q, "Slot");
                    returned["Status"] = "InStock";
                    Table("Rentals").Remove(Rows("Rentals").FirstOrDefault(x => Str(x, "Barcode") == Str(q, "Barcode")));
                    return Ok(r, string.Format("{0} (return type {1}) to deck {2} slot {3}; {4} rentals out", Str(q, "Barcode"), Str(q, "ReturnType"), Int(q, "Deck"), Int(q, "Slot"), Table("Rentals").Count));
                case "SoftSync":
                    foreach (var item in List(q, "Items"))
                    {
                        var disc = Disc(Str(item, "Barcode"), true);
                        disc["Deck"] = Int(item, "Deck");
                        disc["Slot"] = Int(item, "Slot");
                        disc["Status"] = Str(item, "Status");
                    }
                    return Ok(r, List(q, "Items").Count() + " items synchronised");
                case "RentalCount":
                    r["Count"] = Rows("Rentals").Count(x => Int(x, "StoreNumber") == Int(q, "StoreNumber"));
                    return Ok(r, "Count=" + r["Count"]);
                case "UnplayableReturn":
                    var unplayable = Disc(Str(q, "Barcode"), false);
                    if (unplayable == null)
                        return Fail(r, "UnknownBarcode", Str(q, "Barcode"));
                    unplayable["UnplayableReports"] = Int(unplayable, "UnplayableReports") + 1;
                    r["IsUnplayable"] = Int(unplayable, "UnplayableReports") >= Int(Data, "UnplayableThreshold");
                    if ((bool)r["IsUnplayable"])
                        unplayable["Status"] = "Unplayable";
                    return Ok(r, string.Format("{0} reported {1} time(s), IsUnplayable={2}", Str(q, "Barcode"), unplayable["UnplayableReports"], r["IsUnplayable"]));
                case "DiscFraud":
                    var suspect = Disc(Str(q, "Barcode"), false);
                    if (suspect == null)
                        return Fail(r, "UnknownBarcode", Str(q, "Barcode"));
                    suspect["IsFraud"] = Bool(q, "IsFraud");
                    return Ok(r, Str(q, "Barcode") + " IsFraud=" + Bool(q, "IsFraud"));
                case "DiscAction":
                    var unknown = List(q, "Actions").Where(a => Disc(Str(a, "Barcode"), false) == null).Select(a => Str(a, "Barcode")).ToList();
                    if (unknown.Count > 0)
                        return Fail(r, "UnknownBarcode", string.Join(",", unknown));
                    foreach (var action in List(q, "Actions"))
                        Disc(Str(action, "Barcode"), false)["LastAction"] = Str(action, "Action");
                    return Ok(r, string.Format("'{0}' by {1}: {2} actions applied", Str(q, "Description"), Str(q, "UserGuid"), List(q, "Actions").Count()));

                // Promotion
                case "DiscountCodeValidation":
                    var promo = Rows("PromoCodes").FirstOrDefault(p => string.Equals(Str(p, "Code"), Str(q, "DiscountCode"), StringComparison.OrdinalIgnoreCase));
                    if (promo == null)
                        return Fail(r, "CodeNotValid", "unknown code " + Str(q, "DiscountCode"));
                    if (DateTime.Parse(Str(promo, "Expires"), CultureInfo.InvariantCulture) < DateTime.Today)
                        return Fail(r, "CodeExpired", Str(promo, "Code") + " expired " + Str(promo, "Expires"));
                    if (Int(promo, "UsesLeft") <= 0)
                        return Fail(r, "CodeAlreadyUsed", Str(promo, "Code") + " has no uses left");
                    var stores = List<object>(promo, "Stores").Select(Convert.ToInt32).ToList();
                    if (stores.Count > 0 && !stores.Contains(Int(q, "StoreNumber")))
                        return Fail(r, "CodeNotValidForStore", Str(promo, "Code") + " not valid at store " + Str(q, "StoreNumber"));
                    r["Amount"] = Money(Dec(promo, "Amount"));
                    r["PromotionIntentCode"] = Str(promo, "Intent");
                    return Ok(r, string.Format("{0}: {1} {2}", Str(promo, "Code"), r["Amount"], r["PromotionIntentCode"]));
                case "KioskOptIn":
                    Record("OptIns", q);
                    return Ok(r, List(q, "Items").Count() + " opt-in items, card hash " + (Str(q, "HashId") == "" ? "none" : "given"));

                // Marketing opt-in
                case "EmailConfirm":
                    var emailCustomer = Customer(new[] { Str(q, "CardHash") }) ?? Rows("Customers").FirstOrDefault(c => Str(c, "Email") != "" && string.Equals(Str(c, "Email"), Str(q, "Email"), StringComparison.OrdinalIgnoreCase));
                    r["ConfirmationStatus"] = Confirmation(emailCustomer, Str(q, "Email"));
                    if (emailCustomer != null && Str(q, "Email") != "")
                        emailCustomer["Email"] = Str(q, "Email");
                    return Ok(r, "ConfirmationStatus=" + r["ConfirmationStatus"]);

                // Authentication
                case "Authenticate":
                    var user = Rows("Users").FirstOrDefault(u => string.Equals(Str(u, "UserName"), Str(q, "UserName"), StringComparison.OrdinalIgnoreCase));
                    if (user == null || Str(user, "Password") != Decrypt(Str(q, "Password")))
                        return Fail(r, "AuthenticationFailed", "bad user name or password for " + Str(q, "UserName"));
                    if (Bool(q, "UseLdapAuthentication") && !Bool(user, "Ldap"))
                        return Fail(r, "AuthenticationFailed", Str(q, "UserName") + " is not a directory user");
                    return Ok(r, Str(q, "UserName") + " signed in");

                // Merchant
                case "Authorize":
                case "GCAuthorize":
                case "ResvAuth":
                    return Authorize(name, q, r);
                case "PickupValidation":
                    var pickupKeys = CardKeys(Dict(q, "CreditCard"));
                    var references = List<object>(q, "ReferenceNumbers").Select(Convert.ToInt64).ToList();
                    var pickups = references.Select(n => Rows("Reservations").FirstOrDefault(x => Long(x, "ReferenceNumber") == n)).ToList();
                    if (references.Count == 0 || pickups.Contains(null))
                        return Fail(r, "ReservationNotFound", string.Join(",", references));
                    if (pickups.Any(x => !pickupKeys.Contains(Str(x, "Card"))))
                        return Fail(r, "CardMismatch", "the card does not hold every reservation");
                    if (pickups.Any(x => Str(x, "Status") == "PickedUp"))
                        return Fail(r, "AlreadyPickedUp", string.Join(",", references));
                    pickups.ForEach(x => x["Status"] = "PickedUp");
                    return Ok(r, references.Count + " reservations picked up");
                case "Reconcile":
                    var tender = Customer(CardKeys(Dict(q, "CreditCard")));
                    if (tender != null && Str(q, "EmailAddress") != "")
                        tender["Email"] = Str(q, "EmailAddress");
                    var used = Rows("PromoCodes").FirstOrDefault(p => Str(q, "DiscountCode") != "" && string.Equals(Str(p, "Code"), Str(q, "DiscountCode"), StringComparison.OrdinalIgnoreCase));
                    if (used != null)
                        used["UsesLeft"] = Int(used, "UsesLeft") - 1;
                    var settled = Rows("Reservations").FirstOrDefault(x => Long(x, "ReferenceNumber") == Long(q, "ReferenceNumber"));
                    if (settled != null)
                        settled["Status"] = "Reconciled";
                    Record("Transactions", q);
                    return Ok(r, string.Format("reference {0}, total {1}, discount code '{2}'", Str(q, "ReferenceNumber"), Total(q), Str(q, "DiscountCode")));

                // Digital
                case "GetCustomer":
                    var known = Customer(new[] { Str(q, "CardId") });
                    r["IsEligibleFreeTrial"] = known == null || !Bool(known, "FreeTrialUsed");
                    r["Email"] = known == null ? "" : Str(known, "Email");
                    r["CustomerProfile"] = new Row { { "HasCustomerProfile", known != null && Bool(known, "Profile") }, { "CPFirstName", known == null ? "" : Str(known, "FirstName") }, { "CPLastName", known == null ? "" : Str(known, "LastName") } };
                    return Ok(r, known == null ? "unknown card, eligible for a free trial" : "customer " + Str(known, "FirstName"));
                case "RBiFreeTrialRequest":
                    var secure = Dict(q, "SecureCard");
                    var trialKeys = CardKeys(secure);
                    if (trialKeys.Length == 0)
                        return Fail(r, "Error", "no card");
                    var trial = Customer(trialKeys);
                    if (trial == null)
                        Table("Customers").Add(trial = new Row { { "Card", trialKeys[0] }, { "FirstName", Str(secure, "FirstName") }, { "LastName", Str(secure, "LastName") }, { "Email", "" }, { "Profile", false }, { "Credits", 0 } });
                    r["IsEligibleFreeTrial"] = !Bool(trial, "FreeTrialUsed");
                    r["CanCreateProfile"] = !Bool(trial, "Profile") && Str(q, "EmailAddress") != "";
                    r["CustomerProfile"] = new Row { { "CanCreateProfile", r["CanCreateProfile"] } };
                    if (Bool(trial, "FreeTrialUsed"))
                        return Fail(r, "NotEligible", "free trial already used");
                    if (Int(q, "AcceptTerms") != 1)
                        return Fail(r, "TermsNotAccepted", "terms not accepted");
                    trial["FreeTrialUsed"] = Bool(q, "ConfirmTransaction");
                    if (Str(q, "EmailAddress") != "")
                        trial["Email"] = Str(q, "EmailAddress");
                    return Ok(r, string.Format("free trial {0} for {1}, status '{2}'", Bool(q, "ConfirmTransaction") ? "started" : "checked", Str(trial, "FirstName"), Str(q, "Status")));
                case "GetCustomerCredits":
                    var creditKeys = CardKeys(Dict(q, "SecureCard"));
                    var holder = Customer(creditKeys);
                    int available = holder != null && Bool(holder, "Profile") ? Int(holder, "Credits") : 0;
                    var allocations = new List<Row>();
                    foreach (var item in Dict(q, "Contents").Values.OfType<Row>().SelectMany(g => List(g, "Items")))
                    {
                        if (allocations.Count < available)
                            allocations.Add(new Row { { "Barcode", Str(item, "Barcode") }, { "Amount", Money(Dict(item, "Prices").Values.Select(Convert.ToDecimal).DefaultIfEmpty(0m).Min()) }, { "NumberApplied", 1 } });
                    }
                    r["CustomerProfile"] = new Row { { "Valid", holder != null && Bool(holder, "Profile") }, { "FirstName", holder == null ? "" : Str(holder, "FirstName") } };
                    r["CreditSummary"] = new Row { { "TotalCreditsApplied", allocations.Count }, { "TotalCreditsAvailable", available } };
                    r["CreditAllocations"] = allocations;
                    var giftCard = Rows("GiftCards").FirstOrDefault(g => creditKeys.Contains(Str(g, "Number")));
                    if (giftCard != null)
                        r["GiftCardSummary"] = Pick(giftCard, "MaxDiscs", "MaxGames");
                    if (holder == null)
                        return Fail(r, "CustomerNotFound", "no customer for this card");
                    return Ok(r, string.Format("{0} of {1} credits allocated", allocations.Count, available));
            }
            return Fail(r, "UnknownMessage", "no handler for '" + name + "'");
        }

        // Authorize, GCAuthorize and ResvAuth: approve or refuse the card from the server's own lists.
        private static string Authorize(string command, Row q, Row r)
        {
            var card = Dict(q, "CreditCard");
            var keys = CardKeys(card);
            var customer = Customer(keys);
            if (customer != null)
            {
                r["Email"] = Str(customer, "Email");
                r["CustomerProfile"] = new Row { { "Valid", Bool(customer, "Profile") }, { "FirstName", Str(customer, "FirstName") } };
                r["Offers"] = List<object>(customer, "Offers").Select(o => new Row { { "Name", o } }).ToList();
            }
            r["ConfirmationStatus"] = Confirmation(customer, customer == null ? "" : Str(customer, "Email"));
            decimal total = Total(q);
            int items = Dict(q, "Contents").Values.OfType<Row>().Sum(g => List(g, "Items").Count());
            long reference = command == "ResvAuth" ? Long(q, "ReferenceNumber") : Long(Data, "NextReferenceNumber");

            Row gift = null, reservation = null;
            if (command == "GCAuthorize")
            {
                gift = Rows("GiftCards").FirstOrDefault(g => keys.Contains(Str(g, "Number")));
                r["GiftCardSummary"] = new Row
                {
                    { "Exists", gift != null }, { "Status", gift == null ? 0 : Int(gift, "Status") }, { "Balance", Money(gift == null ? 0m : Dec(gift, "Balance")) },
                    { "MaxDiscs", gift == null ? 0 : Int(gift, "MaxDiscs") }, { "MaxGames", gift == null ? 0 : Int(gift, "MaxGames") }
                };
                if (gift == null)
                    return Fail(r, "GiftCardNotFound", "no gift card " + string.Join("/", keys));
                if (Int(gift, "Status") != 1)
                    return Fail(r, "GiftCardNotActive", "gift card status " + Int(gift, "Status"));
                if (Dec(gift, "Balance") < total)
                    return Fail(r, "InsufficientFunds", string.Format("balance {0} < total {1}", Dec(gift, "Balance"), total));
            }
            else if (Refusal(card, keys) is string refusal)
                return Fail(r, refusal, "card refused");
            if (command == "ResvAuth")
            {
                reservation = Rows("Reservations").FirstOrDefault(x => Long(x, "ReferenceNumber") == reference);
                if (reservation == null)
                    return Fail(r, "ReservationNotFound", "no reservation " + reference);
                if (!keys.Contains(Str(reservation, "Card")))
                    return Fail(r, "CardMismatch", "reservation " + reference + " was made with another card");
            }

            // Credits: UseCredits "True" applies one a line item, "False" declines, unset asks first.
            int available = customer != null && Bool(customer, "Profile") ? Int(customer, "Credits") : 0;
            string useCredits = Str(q, "UseCredits");
            int applied = string.Equals(useCredits, "True", StringComparison.OrdinalIgnoreCase) ? Math.Min(available, items) : 0;
            r["CreditSummary"] = new Row { { "TotalCreditsApplied", applied }, { "TotalCreditsAvailable", available - applied } };
            if (available > 0 && useCredits == "" && command != "GCAuthorize")
                return Fail(r, "CheckIfCustomerWantsToUseCredits", available + " credits available");

            if (gift != null)
                ((Row)r["GiftCardSummary"])["Balance"] = gift["Balance"] = Money(Dec(gift, "Balance") - total);
            if (reservation != null)
                reservation["Status"] = "Authorized";
            else
            {
                Data["NextReferenceNumber"] = reference + 1;
                Table("Reservations").Add(new Row { { "ReferenceNumber", reference }, { "Card", keys.FirstOrDefault() ?? "" }, { "Status", "Authorized" } });
            }
            if (applied > 0)
                customer["Credits"] = available - applied;
            r["ReferenceNumber"] = reference;
            return Ok(r, string.Format("{0} items, total {1}, reference {2}, {3} credits applied", items, total, reference, applied));
        }

        private static string Refusal(Row card, string[] keys)
        {
            if (keys.Length == 0)
                return "Declined";
            if (Table("DeclinedCards").Cast<object>().Any(c => keys.Contains(Convert.ToString(c))))
                return "Declined";
            string track2 = Str(card, "Track2");
            string expiry = track2.Contains("=") ? new string(track2.Substring(track2.IndexOf('=') + 1).Take(4).ToArray()) : "";
            int year = Int(card, "ExpirationYear"), month = Int(card, "ExpirationMonth");
            if (year == 0 && expiry.Length == 4 && expiry.All(char.IsDigit))
            {
                year = int.Parse(expiry.Substring(0, 2));
                month = int.Parse(expiry.Substring(2));
            }
            if (year > 0 && month >= 1 && month <= 12 && new DateTime(year < 100 ? year + 2000 : year, month, 1).AddMonths(1) <= DateTime.Today)
                return "CardExpired";
            return null;
        }

        // Whether the kiosk asks the customer to confirm the e-mail address: ConfirmationStatus 0 DoNotShow, 1 Show.
        private static int Confirmation(Row customer, string email)
        {
            if (customer == null || email == "")
                return 0;
            return Bool(customer, "EmailConfirmed") && string.Equals(Str(customer, "Email"), email, StringComparison.OrdinalIgnoreCase) ? 0 : 1;
        }

        private static string Decrypt(string data)
        {
            byte[] bytes = Convert.FromBase64String(data);
            using (var provider = new TripleDESCryptoServiceProvider())
            using (var transform = provider.CreateDecryptor(PasswordKey, PasswordIV))
                return Encoding.Default.GetString(transform.TransformFinalBlock(bytes, 0, bytes.Length));
        }

        // The card number from Track2 (digits before '='), then the Number and CardId the proxy sends.
        private static string[] CardKeys(Row card)
        {
            string track2 = Str(card, "Track2");
            string pan = new string((track2.Contains("=") ? track2.Substring(0, track2.IndexOf('=')) : track2).Where(char.IsDigit).ToArray());
            return new[] { pan, Str(card, "Number"), Str(card, "CardId") }.Where(k => k != "").ToArray();
        }

        // A customer by card number or by the card hash the kiosk sends (SHA-256 hex of the number).
        private static Row Customer(string[] keys)
        {
            return Rows("Customers").FirstOrDefault(c => keys.Contains(Str(c, "Card")) || keys.Contains(CardHash(Str(c, "Card")), StringComparer.OrdinalIgnoreCase));
        }

        private static string CardHash(string number)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.ASCII.GetBytes(number)).Select(b => b.ToString("X2")));
        }

        private static decimal Total(Row q)
        {
            return Dict(q, "Contents").Values.OfType<Row>().Sum(g => Dec(g, "TotalAmount"));
        }

        private static IEnumerable<Row> PendingKiosks()
        {
            return Rows("Kiosks").Where(k => DateTime.Parse(Str(k, "DueTime"), CultureInfo.InvariantCulture) > DateTime.Now);
        }

        private static Row Disc(string barcode, bool create)
        {
            var disc = Rows("Inventory").FirstOrDefault(d => Str(d, "Barcode") == barcode);
            if (disc == null && create && barcode != "")
                Table("Inventory").Add(disc = new Row { { "Barcode", barcode } });
            return disc;
        }

        private static void Record(string table, Row message)
        {
            if (!Data.ContainsKey(table))
                Data[table] = new ArrayList();
            Table(table).Add(message);
        }

        private static string Ok(Row reply, string note)
        {
            reply["Success"] = true;
            return note;
        }

        private static string Fail(Row reply, string code, string message)
        {
            reply["Success"] = false;
            reply["Errors"] = new[] { new Row { { "Code", code }, { "Message", message } } };
            return code + ": " + message;
        }

        private static decimal Money(decimal value)
        {
            // Two decimals, so the JSON always carries a point and reads back as a decimal.
            return decimal.Round(value, 2) + 0.00m;
        }

        private static Row Pick(Row row, params string[] keys)
        {
            return keys.ToDictionary(k => k, k => row.ContainsKey(k) ? row[k] : null);
        }

        private static string Short(string text)
        {
            text = text.Replace(Environment.NewLine, " ");
            return text.Length <= 60 ? text : text.Substring(0, 60) + "...";
        }

        private static int Count(object list) { return ((ICollection)list).Count; }
        private static ArrayList Table(string name) { return (ArrayList)Data[name]; }
        private static IEnumerable<Row> Rows(string name) { return Table(name).OfType<Row>(); }
        private static IEnumerable<Row> List(Row row, string key) { return List<Row>(row, key); }
        private static IEnumerable<T> List<T>(Row row, string key) { return row != null && row.TryGetValue(key, out var v) && v is IEnumerable e && !(v is string) ? e.OfType<T>() : Enumerable.Empty<T>(); }
        private static Row Dict(Row row, string key) { return row != null && row.TryGetValue(key, out var v) && v is Row d ? d : new Row(); }
        private static string Str(Row row, string key) { return row != null && row.TryGetValue(key, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : ""; }
        private static bool Bool(Row row, string key) { bool.TryParse(Str(row, key), out var b); return b; }
        private static int Int(Row row, string key) { int.TryParse(Str(row, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i); return i; }
        private static long Long(Row row, string key) { long.TryParse(Str(row, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var l); return l; }
        private static decimal Dec(Row row, string key) { decimal.TryParse(Str(row, key), NumberStyles.Float, CultureInfo.InvariantCulture, out var m); return m; }
    }
}
