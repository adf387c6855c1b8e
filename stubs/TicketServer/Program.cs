// Stand-in for the ticket controller service (WCF, basicHttp, contract IControllerService): offers
// ticket groups from its own small data (TicketServer.data.json), holds locks, takes orders, knows
// the e-mail of a hashed card and records notifications. Usage: TicketServer.exe [URL]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Web.Script.Serialization;
using Brarito.TicketServices.Proxy;
using Brarito.TicketServices.Proxy.service;

namespace TicketServer
{
    internal class PriceData
    {
        public int PriceCodeId { get; set; }
        public decimal PricePerTicket { get; set; }
        public decimal FeePerTicket { get; set; }
    }

    internal class GroupData
    {
        public int TicketGroupId { get; set; }
        public int Available { get; set; }
        public int LockDuration { get; set; }
        public string Zone { get; set; }
        public string Level { get; set; }
        public string Section { get; set; }
        public string Row { get; set; }
        public int SuggestionTypeId { get; set; }
        public string SuggestionTypeDisplayName { get; set; }
        public int DisplayOrder { get; set; }
        public int? SupplierNoteLogId { get; set; }
        public int[] DeliveryMethods { get; set; }
        public List<PriceData> PriceCodes { get; set; }
    }

    internal class ServerData
    {
        public decimal TaxRate { get; set; }
        public List<DeliveryMethod> DeliveryMethods { get; set; }
        public Dictionary<string, string> SupplierNotes { get; set; }
        public Dictionary<string, List<GroupData>> Productions { get; set; }
        public Dictionary<string, string> Emails { get; set; }
        public List<string> DeclinedCards { get; set; }
    }

    internal class TicketLock
    {
        public GroupData Group;
        public int Quantity;
        public DateTime Expires;
    }

    /// <summary>
    /// Seats a group can still offer are its Available less those sold and those held by unexpired
    /// locks. One instance serves the calls one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class ControllerService : IControllerService
    {
        private readonly ServerData m_data;
        private readonly Dictionary<Guid, TicketLock> m_locks = new Dictionary<Guid, TicketLock>();
        private readonly Dictionary<int, int> m_sold = new Dictionary<int, int>();
        private int m_nextOrderId = 5001;

        public ControllerService(ServerData data)
        {
            m_data = data;
        }

        private int Free(GroupData group)
        {
            int sold;
            m_sold.TryGetValue(group.TicketGroupId, out sold);
            return group.Available - sold - m_locks.Values.Where(l => l.Group == group && l.Expires > DateTime.UtcNow).Sum(l => l.Quantity);
        }

        private TicketLock HeldLock(Guid lockGuid, int ticketGroupId)
        {
            TicketLock held;
            return m_locks.TryGetValue(lockGuid, out held) && held.Group.TicketGroupId == ticketGroupId && held.Expires > DateTime.UtcNow ? held : null;
        }

        private static T Answer<T>(T response, bool success, string code, string what) where T : Response
        {
            response.Success = success;
            response.Code = code;
            Console.WriteLine("{0}: {1}", what, success ? "success" : "failed " + code);
            return response;
        }

        /// <summary>
        /// Releases the given locks, then offers every group of the production that has all the
        /// price codes asked for and seats for the whole quantity, each under a new lock. None
        /// offered: 103 when the production has no seats left, 102 when no one group holds the
        /// quantity, else 101.
        /// </summary>
        public GetTicketsResponse GetTickets(GetTicketsRequest request)
        {
            if (request.PriceCodes == null || request.PriceCodes.Length == 0 || request.PriceCodes.Any(p => p.Quantity <= 0))
                throw new FaultException<ValidationError>(new ValidationError { Message = "PriceCodes must ask for one ticket or more." }, "Invalid price codes");
            foreach (var unlock in request.UnlockTickets ?? new UnlockTicket[0])
                m_locks.Remove(unlock.TicketGroupGuid);

            var what = string.Format("GetTickets kiosk {0} production {1} {2}", request.KioskId, request.ProductionId, string.Join(" ", request.PriceCodes.Select(p => p.PriceCodeId + "x" + p.Quantity)));
            List<GroupData> groups;
            if (!m_data.Productions.TryGetValue(request.ProductionId.ToString(), out groups))
                return Answer(new GetTicketsResponse(), false, "101", what);
            var wanted = request.PriceCodes.Sum(p => p.Quantity);
            var offered = groups.Where(g => request.PriceCodes.All(p => g.PriceCodes.Any(c => c.PriceCodeId == p.PriceCodeId)) && Free(g) >= wanted).ToList();
            if (offered.Count == 0)
            {
                var free = groups.Sum(g => Free(g));
                return Answer(new GetTicketsResponse(), false, free == 0 ? "103" : free >= wanted ? "102" : "101", what);
            }

            var ticketGroups = offered.Select(g =>
            {
                var lockGuid = Guid.NewGuid();
                m_locks[lockGuid] = new TicketLock { Group = g, Quantity = wanted, Expires = DateTime.UtcNow.AddMinutes(g.LockDuration) };
                return new TicketGroup
                {
                    TicketGroupId = g.TicketGroupId, LockGuid = lockGuid, LockDuration = g.LockDuration, Zone = g.Zone, Level = g.Level, Section = g.Section, Row = g.Row,
                    SuggestionTypeId = g.SuggestionTypeId, SuggestionTypeDisplayName = g.SuggestionTypeDisplayName, DisplayOrder = g.DisplayOrder, SupplierNoteLogId = g.SupplierNoteLogId,
                    DeliveryMethods = m_data.DeliveryMethods.Where(d => g.DeliveryMethods.Contains(d.DeliveryMethodId)).ToArray(),
                    PriceCodes = request.PriceCodes.Select(p =>
                    {
                        var price = g.PriceCodes.First(c => c.PriceCodeId == p.PriceCodeId);
                        var priceTax = Math.Round(price.PricePerTicket * m_data.TaxRate, 2);
                        var feeTax = Math.Round(price.FeePerTicket * m_data.TaxRate, 2);
                        return new PriceCodeResponse
                        {
                            PriceCodeId = p.PriceCodeId, Quantity = p.Quantity, PricePerTicket = price.PricePerTicket, PricePerTicketTax = priceTax,
                            FeePerTicket = price.FeePerTicket, FeePerTicketTax = feeTax,
                            TaxCollection = new[] { new TaxItem { TaxTypeId = 1, TaxAmt = (priceTax + feeTax) * p.Quantity } }
                        };
                    }).ToArray()
                };
            }).ToArray();
            var disclaimers = offered.Where(g => g.SupplierNoteLogId.HasValue).Select(g => g.SupplierNoteLogId.Value).Distinct()
                .Select(id => new SupplierDisclaimer { SupplierNoteLogId = id, SupplierNote = m_data.SupplierNotes[id.ToString()] }).ToArray();
            return Answer(new GetTicketsResponse { TicketGroups = ticketGroups, SupplierDisclaimers = disclaimers }, true, null, what + " -> groups " + string.Join(", ", ticketGroups.Select(t => t.TicketGroupId + " lock " + t.LockGuid)));
        }

        /// <summary>Sets a held lock to the new quantity and holds it for the group's lock duration again; 154 when the lock is gone.</summary>
        public UpdateTicketLockResponse UpdateTicketLock(UpdateTicketLockRequest request)
        {
            if (request.Quantity <= 0)
                throw new FaultException<ValidationError>(new ValidationError { Message = "Quantity must be one or more." }, "Invalid quantity");
            var what = string.Format("UpdateTicketLock group {0} lock {1} to {2}", request.TicketGroupId, request.LockGuid, request.Quantity);
            var held = HeldLock(request.LockGuid, request.TicketGroupId);
            if (held == null)
                return Answer(new UpdateTicketLockResponse(), false, "154", what);
            if (Free(held.Group) + held.Quantity < request.Quantity)
                return Answer(new UpdateTicketLockResponse(), false, "101", what);
            held.Quantity = request.Quantity;
            held.Expires = DateTime.UtcNow.AddMinutes(held.Group.LockDuration);
            return Answer(new UpdateTicketLockResponse { LockDuration = held.Group.LockDuration }, true, null, what);
        }

        public ReleaseTicketLockResponse ReleaseTicketLock(ReleaseTicketLockRequest request)
        {
            var what = string.Format("ReleaseTicketLock group {0} lock {1}", request.TicketGroupId, request.LockGuid);
            var held = HeldLock(request.LockGuid, request.TicketGroupId) != null && m_locks.Remove(request.LockGuid);
            return Answer(new ReleaseTicketLockResponse(), held, held ? null : "154", what);
        }

        public SendNotificationResponse SendNotification(SendNotificationRequest request)
        {
            var subscriptions = (request.Subscriptions ?? new Subscription[0]).Where(s => s != null).ToList();
            var what = string.Format("SendNotification {0}: {1}", request.CustomerEmail,
                string.Join(", ", subscriptions.Select(s => string.Format("{0} {1} by {2}", s.SubscriptionType, s.SubscriptionValue, s.NotificationType))));
            return Answer(new SendNotificationResponse(), subscriptions.Count > 0, subscriptions.Count > 0 ? null : "Error", what);
        }

        public GetEmailByCardResponse GetEmailByCard(GetEmailByCardRequest request)
        {
            string email;
            var known = request.HashedCreditCardNumber != null && m_data.Emails.TryGetValue(request.HashedCreditCardNumber, out email);
            var response = new GetEmailByCardResponse { Email = known ? m_data.Emails[request.HashedCreditCardNumber] : null };
            return Answer(response, known, known ? null : "Error", "GetEmailByCard " + (known ? response.Email : "unknown card"));
        }

        /// <summary>
        /// Every item needs its lock held for its group: 154 otherwise; a declined card: 161. The
        /// items' seats are sold, their locks and the unlock tickets released.
        /// </summary>
        public PlaceOrderResponse PlaceOrder(PlaceOrderRequest request)
        {
            var order = request.Order;
            var items = order.OrderItems ?? new OrderItem[0];
            var what = string.Format("PlaceOrder kiosk {0} for {1} {2} ({3}, {4}) total {5}: {6}", request.KioskId, order.Payment.FirstName, order.Payment.LastName,
                order.Customer.Email, order.Payment.PostalCode, order.OrderHeader.Total,
                string.Join(", ", items.Select(i => string.Format("group {0} x{1} by {2} to {3}", i.TicketGroupId, i.PriceCodes.Sum(p => p.Quantity), i.DeliveryMethodId, i.DeliverToName))));
            if (items.Length == 0 || items.Any(i => HeldLock(i.LockGuid, i.TicketGroupId) == null))
                return Answer(new PlaceOrderResponse(), false, "154", what);
            if (m_data.DeclinedCards.Contains(order.Payment.HashedCardId))
                return Answer(new PlaceOrderResponse(), false, "161", what);
            foreach (var item in items)
            {
                var held = m_locks[item.LockGuid];
                int sold;
                m_sold.TryGetValue(held.Group.TicketGroupId, out sold);
                m_sold[held.Group.TicketGroupId] = sold + item.PriceCodes.Sum(p => p.Quantity);
                m_locks.Remove(item.LockGuid);
            }
            foreach (var unlock in request.UnlockTickets ?? new UnlockTicket[0])
                m_locks.Remove(unlock.TicketGroupGuid);
            var orderId = m_nextOrderId++;
            return Answer(new PlaceOrderResponse { OrderId = orderId }, true, null, what + " -> order " + orderId);
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:8733/ControllerService";
            var file = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "TicketServer.data.json");
            var data = new JavaScriptSerializer().Deserialize<ServerData>(File.ReadAllText(file));
            var host = new ServiceHost(new ControllerService(data), new Uri(url));
            host.AddServiceEndpoint(typeof(IControllerService), new BasicHttpBinding(), string.Empty);
            host.Open();
            Console.WriteLine("ticket controller service listening on {0}", url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
