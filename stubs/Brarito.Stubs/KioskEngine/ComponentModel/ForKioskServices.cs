// Stand-in for the kiosk engine's component model: the shopping session, its cart and the card's
// track data that the kiosk services (004) and ticket services (002) read, and the service proxy
// contract that 004 caches for the engine.
using System.Collections.Generic;
using System.Security;

namespace Brarito.KioskEngine.ComponentModel
{
    /// <summary>A service reached by property and method name.</summary>
    public interface IServiceProxy
    {
        T GetProperty<T>(string name);
        void SetProperty<T>(string name, T value);
        object ExecuteMethod(string name, params object[] parms);
    }

    public enum ShoppingCartType
    {
        Standard,
        WithCredits
    }

    public enum LineItemStatus
    {
        NotRegistered,
        NotPulled,
        Vended,
        NotVend,
        NotTaken,
        Unavailable,
        FlushedDown,
        Disabled,
        Error
    }

    public interface IShoppingCartLineItem
    {
        string Barcode { get; }
        string ProductFamily { get; }
        string ProductType { get; }
        string SourceType { get; }
        decimal Price { get; }
        IDictionary<string, decimal> Prices { get; }
        LineItemStatus Status { get; }
    }

    public interface IShoppingCartTotals
    {
        decimal TaxRate { get; }
        decimal SubTotal { get; }
        decimal DiscountedSubtotal { get; }
        decimal TaxAmount { get; }
        decimal GrandTotal { get; }
    }

    public interface IShoppingCartLineItemGroup
    {
        IEnumerable<IShoppingCartLineItem> Items { get; }
        IShoppingCartTotals Totals { get; }
    }

    /// <summary>The cart with the card holder and card of the session.</summary>
    public interface IShoppingCart
    {
        ShoppingCartType Type { get; }
        IDictionary<string, IShoppingCartLineItemGroup> Groups { get; }
        string DiscountCode { get; }
        decimal DiscountValue { get; }
        bool? UseCredits { get; }
        long? ReferenceNumber { get; }
        void SetReferenceNumber(long referenceNumber);
        string Email { get; }
        string FirstName { get; }
        string LastName { get; }
        string PostalCode { get; }
        string ExpiryYear { get; }
        string ExpiryMonth { get; }
        SecureString TrackData { get; }
        void ClearTrackData();
    }

    public interface IShoppingSession
    {
        string Id { get; }
        string StoreNumber { get; }
        IShoppingCart ShoppingCart { get; }
    }

    public interface IShoppingSessionService
    {
        /// <summary>Null when no session has the id.</summary>
        IShoppingSession GetSession(string sessionId);
    }

    /// <summary>The card last read by the card reader.</summary>
    public interface ITrackDataService
    {
        int GetKeyId();
        string GetNumber();
        string GetCardType();
        string GenerateCardHashId();
    }
}
