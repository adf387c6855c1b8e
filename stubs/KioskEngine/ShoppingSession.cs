// Stand-in for the kiosk engine's shopping session and card reader services: sessions with a cart
// and a card are opened by hand with the "session" command; the card of the last session opened
// is the one the track data service reports.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Brarito.KioskEngine.ComponentModel;

namespace KioskEngine
{
    internal class ShoppingCartLineItem : IShoppingCartLineItem
    {
        public string Barcode { get; set; }
        public string ProductFamily { get; set; }
        public string ProductType { get; set; }
        public string SourceType { get; set; }
        public decimal Price { get; set; }
        public IDictionary<string, decimal> Prices { get; set; }
        public LineItemStatus Status { get; set; }
    }

    internal class ShoppingCartTotals : IShoppingCartTotals
    {
        public decimal TaxRate { get; set; }
        public decimal SubTotal { get; set; }
        public decimal DiscountedSubtotal { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal GrandTotal { get; set; }
    }

    internal class ShoppingCartLineItemGroup : IShoppingCartLineItemGroup
    {
        public List<ShoppingCartLineItem> LineItems = new List<ShoppingCartLineItem>();
        public ShoppingCartTotals CartTotals = new ShoppingCartTotals();

        public IEnumerable<IShoppingCartLineItem> Items
        {
            get { return LineItems; }
        }

        public IShoppingCartTotals Totals
        {
            get { return CartTotals; }
        }
    }

    internal class ShoppingCart : IShoppingCart
    {
        private readonly SecureString m_trackData = new SecureString();

        public ShoppingCart(string track2)
        {
            foreach (var c in track2)
                m_trackData.AppendChar(c);
            Groups = new Dictionary<string, IShoppingCartLineItemGroup>();
        }

        public ShoppingCartType Type { get; set; }
        public IDictionary<string, IShoppingCartLineItemGroup> Groups { get; private set; }
        public string DiscountCode { get; set; }
        public decimal DiscountValue { get; set; }
        public bool? UseCredits { get; set; }
        public long? ReferenceNumber { get; private set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PostalCode { get; set; }
        public string ExpiryYear { get; set; }
        public string ExpiryMonth { get; set; }

        public SecureString TrackData
        {
            get { return m_trackData; }
        }

        public void SetReferenceNumber(long referenceNumber)
        {
            ReferenceNumber = referenceNumber;
        }

        public void ClearTrackData()
        {
            m_trackData.Clear();
        }
    }

    internal class ShoppingSession : IShoppingSession
    {
        public string Id { get; set; }
        public string StoreNumber { get; set; }
        public IShoppingCart ShoppingCart { get; set; }
    }

    [EngineService(typeof(IShoppingSessionService), typeof(ITrackDataService))]
    internal class ShoppingSessionService : IShoppingSessionService, ITrackDataService
    {
        private readonly Dictionary<string, ShoppingSession> m_sessions = new Dictionary<string, ShoppingSession>();
        private string m_cardNumber;

        public IShoppingSession GetSession(string sessionId)
        {
            lock (m_sessions)
            {
                ShoppingSession session;
                return sessionId != null && m_sessions.TryGetValue(sessionId, out session) ? session : null;
            }
        }

        public void Open(ShoppingSession session, string cardNumber)
        {
            lock (m_sessions)
            {
                m_sessions[session.Id] = session;
                m_cardNumber = cardNumber;
            }
        }

        /// <summary>The stand-in reader holds no encryption key: key 0 and the number as read.</summary>
        public int GetKeyId()
        {
            return 0;
        }

        public string GetNumber()
        {
            return m_cardNumber;
        }

        public string GetCardType()
        {
            var number = m_cardNumber ?? string.Empty;
            return number.StartsWith("4") ? "Visa" : number.StartsWith("5") ? "MasterCard" : number.StartsWith("34") || number.StartsWith("37") ? "AmericanExpress"
                : number.StartsWith("6") ? "Discover" : "Unknown";
        }

        /// <summary>SHA-256 of the card number in hex; null with no card read.</summary>
        public string GenerateCardHashId()
        {
            if (m_cardNumber == null)
                return null;
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.ASCII.GetBytes(m_cardNumber)).Select(b => b.ToString("X2")));
        }
    }

    internal static partial class Engine
    {
        /// <summary>
        /// session {JSON}: opens a shopping session and reads its card. Keys: id, store, track2
        /// (PAN=YYMM...), first_name, last_name, postal_code, email, discount_code, discount_value,
        /// use_credits, type (Standard/WithCredits), groups {NAME: {tax_rate, items [{barcode,
        /// product_family, product_type, source_type, price, prices {KEY: price}, status}]}}.
        /// The discount comes off the groups in order; tax is charged on what is left.
        /// </summary>
        [EngineCommand("session", "{JSON}: opens a shopping session with a cart and a card, e.g. session {\"id\":\"s1\",\"store\":\"1001\",\"track2\":\"4111111111111111=3012\",\"groups\":{\"rental\":{\"tax_rate\":0.08,\"items\":[{\"barcode\":\"001234567890\",\"price\":1.99}]}}}")]
        private static void OpenSession(string rest)
        {
            var json = (Dictionary<string, object>)Json.DeserializeObject(rest);
            Func<string, string, string> text = (key, fallback) => json.ContainsKey(key) && json[key] != null ? System.Convert.ToString(json[key], CultureInfo.InvariantCulture) : fallback;
            var track2 = text("track2", string.Empty);
            var number = new string(track2.TrimStart(';', 'B', '%').TakeWhile(char.IsDigit).ToArray());
            var expiry = track2.Contains("=") ? track2.Substring(track2.IndexOf('=') + 1) : string.Empty;
            var cart = new ShoppingCart(track2)
            {
                Type = (ShoppingCartType)Enum.Parse(typeof(ShoppingCartType), text("type", "Standard"), true),
                DiscountCode = text("discount_code", string.Empty),
                DiscountValue = decimal.Parse(text("discount_value", "0"), CultureInfo.InvariantCulture),
                UseCredits = json.ContainsKey("use_credits") && json["use_credits"] != null ? (bool?)System.Convert.ToBoolean(json["use_credits"]) : null,
                Email = text("email", string.Empty),
                FirstName = text("first_name", null),
                LastName = text("last_name", null),
                PostalCode = text("postal_code", null),
                ExpiryYear = expiry.Length >= 4 ? "20" + expiry.Substring(0, 2) : null,
                ExpiryMonth = expiry.Length >= 4 ? expiry.Substring(2, 2) : null
            };
            var discount = cart.DiscountValue;
            var groups = json.ContainsKey("groups") ? (Dictionary<string, object>)json["groups"] : new Dictionary<string, object>();
            foreach (var pair in groups)
            {
                var source = (Dictionary<string, object>)pair.Value;
                var group = new ShoppingCartLineItemGroup();
                foreach (Dictionary<string, object> item in source.ContainsKey("items") ? (object[])source["items"] : new object[0])
                {
                    Func<string, string> field = key => item.ContainsKey(key) && item[key] != null ? System.Convert.ToString(item[key], CultureInfo.InvariantCulture) : null;
                    var price = decimal.Parse(field("price") ?? "0", CultureInfo.InvariantCulture);
                    group.LineItems.Add(new ShoppingCartLineItem
                    {
                        Barcode = field("barcode"),
                        ProductFamily = field("product_family"),
                        ProductType = field("product_type"),
                        SourceType = field("source_type"),
                        Price = price,
                        Prices = item.ContainsKey("prices")
                            ? ((Dictionary<string, object>)item["prices"]).ToDictionary(p => p.Key, p => System.Convert.ToDecimal(p.Value, CultureInfo.InvariantCulture))
                            : new Dictionary<string, decimal> { { "price", price } },
                        Status = (LineItemStatus)Enum.Parse(typeof(LineItemStatus), field("status") ?? "NotPulled", true)
                    });
                }
                var totals = group.CartTotals;
                totals.TaxRate = source.ContainsKey("tax_rate") ? System.Convert.ToDecimal(source["tax_rate"], CultureInfo.InvariantCulture) : 0m;
                totals.SubTotal = group.LineItems.Sum(i => i.Price);
                var taken = Math.Min(discount, totals.SubTotal);
                discount -= taken;
                totals.DiscountedSubtotal = totals.SubTotal - taken;
                totals.TaxAmount = Math.Round(totals.DiscountedSubtotal * totals.TaxRate, 2);
                totals.GrandTotal = totals.DiscountedSubtotal + totals.TaxAmount;
                cart.Groups[pair.Key] = group;
            }
            var session = new ShoppingSession
            {
                Id = text("id", Guid.NewGuid().ToString()),
                StoreNumber = text("store", Get<IMachineSettingsStore>().GetValue("Store", "ID", "N/A")),
                ShoppingCart = cart
            };
            ((ShoppingSessionService)Get<IShoppingSessionService>()).Open(session, number.Length > 0 ? number : null);
            Console.WriteLine("session {0} at store {1}: card {2} ({3}), {4}", session.Id, session.StoreNumber, number.Length > 0 ? "..." + number.Substring(Math.Max(0, number.Length - 4)) : "none",
                Get<ITrackDataService>().GetCardType(), string.Join(", ", cart.Groups.Select(g => string.Format(CultureInfo.InvariantCulture, "{0}: {1} items, total {2}", g.Key, g.Value.Items.Count(), g.Value.Totals.GrandTotal))));
        }
    }
}
