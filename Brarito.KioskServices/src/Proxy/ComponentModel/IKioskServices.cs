/*
 * Declares the internal contracts through which the kiosk reaches its remote back end, grouped by
 * area: store setup, health, inventory, merchant payments, promotions, authentication, digital
 * customers and marketing opt-in. Most members return void and report their outcome through a
 * RemoteServiceCallback argument. The reboot time, the initial sync members, IsOnline and the two
 * item factories answer directly, and Ping and EnqueueStatistic take no callback at all. Calls
 * that concern a purchase are keyed by a session id; the others are keyed by a store number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brarito.KioskServices.Proxy.ComponentModel
{
    /// <summary>
    /// The remote kiosk services as the engine's service locator holds them. Every call answers
    /// through its callback, queued on the engine's callback service.
    /// </summary>
    internal interface IStoreServices
    {
        /// <summary>
        /// The nullable return lets an implementation answer with no time at all.
        /// </summary>
        DateTime? GetRebootTime();
        bool ShouldRunInitialSync();
        string GetInitialSyncType();
        void SetRunInitialSync(bool flag);
        /// <summary>
        /// The three pending lookups narrow step by step: all states, then the banners for a state
        /// id, then the stores for a banner id and state id.
        /// </summary>
        void GetPendingStates(RemoteServiceCallback completeCallback);
        void GetPendingBanners(int stateId, RemoteServiceCallback completeCallback);
        void GetPendingStores(int bannerId, int stateId, RemoteServiceCallback completeCallback);
    }

    internal interface IHealthServices
    {
        /// <summary>
        /// This is the only member in these contracts with a setter, so callers can both read and
        /// change the online state.
        /// </summary>
        bool IsOnline { get; set; }
        /// <summary>
        /// Has no callback and returns void, so the caller gets no result from a ping.
        /// </summary>
        void Ping(string storeNumber);
        void SendAlert(string storeNumber, string alertType, string subType, string message, DateTime dateTime, RemoteServiceCallback callback);
        void SendAuditEvent(string storeNumber, string eventType, DateTime logDate, string userName, string message, string source, RemoteServiceCallback callback);
        /// <summary>
        /// Takes only a name and a value, with no store number or callback.
        /// </summary>
        void EnqueueStatistic(string name, string value);
    }

    internal interface IInventoryServices
    {
        /// <summary>
        /// Deck and slot are plain ints here, while CreateInventoryItem takes nullable ones. The
        /// return time travels as a string rather than a DateTime.
        /// </summary>
        void Return(string storeNumber, ReturnType returnType, string barcode, int deck, int slot, string returnTime, RemoteServiceCallback callback);
        /// <summary>
        /// Snapshot and SnapshotImmediate share one signature. The read-only collection stops the
        /// callee from changing the caller's list through it.
        /// </summary>
        void Snapshot(string storeNumber, ReadOnlyCollection<IInventoryItem> items, RemoteServiceCallback callback);
        void SnapshotImmediate(string storeNumber, ReadOnlyCollection<IInventoryItem> items, RemoteServiceCallback callback);
        void GetRentalCount(string storeNumber, RemoteServiceCallback completeCallback);
        /// <summary>
        /// IInventoryItem exposes only getters, so this factory is the way these contracts offer to
        /// build an item to pass to Snapshot.
        /// </summary>
        IInventoryItem CreateInventoryItem(string barcode, int? deck, int? slot, InventoryItemStatus status);
        void MarkAsUnplayable(string storeNumber, string barcode, string email, string returnTime, RemoteServiceCallback completeCallback);
        /// <summary>
        /// The fraud flag travels as a string rather than a bool.
        /// </summary>
        void UpdateFraudStatus(string storeNumber, string barcode, string isFraud, string readTime, RemoteServiceCallback completeCallback);
        /// <summary>
        /// Each dictionary in actionList holds the string fields of one action.
        /// </summary>
        void FmaDiscAction(string storeNumber, string username, string jobName, string jobTimeStamp, List<Dictionary<string, string>> actionList, RemoteServiceCallback completeCallback);
    }

    internal interface IMerchantServices
    {
        void Reconcile(string sessionId, RemoteServiceCallback callback);
        void Authorize(string sessionId, RemoteServiceCallback completeCallback);
        void GCAuthorize(string sessionId, RemoteServiceCallback completeCallback);
        /// <summary>
        /// ReservationAuthorize checks one reference number, while ValidatePickup takes a list of
        /// them.
        /// </summary>
        void ReservationAuthorize(string sessionId, long referenceNumber, RemoteServiceCallback completeCallback);
        void ValidatePickup(string sessionId, List<long> referenceNumbers, RemoteServiceCallback completeCallback);
    }

    internal interface IPromotionServices
    {
        void ValidatePromotionCode(string storeNumber, string promotionCode, RemoteServiceCallback completeCallback);
        void KioskOptIn(string storeNumber, IList<IOptInItem> optInItems, bool sendCardHash, RemoteServiceCallback callback);
        /// <summary>
        /// Gives an IOptInItem whose settable properties the caller fills before passing a list of
        /// such items to KioskOptIn.
        /// </summary>
        IOptInItem NewOptInItem();
    }

    internal interface IAuthenticationServices
    {
        void Authenticate(string storeNumber, string userName, string password, bool useLdapAuthentication, RemoteServiceCallback completeCallback);
    }

    internal interface IDigitalServices
    {
        void GetCustomerCredits(string sessionId, RemoteServiceCallback callback);
        void GetCustomer(string sessionId, string cardId, RemoteServiceCallback completeCallback);
        void CreateRBIFreeTrial(string sessionId, string emailAddress, string status, RemoteServiceCallback completeCallback);
    }

    internal interface IMarketingOptinServices
    {
        void SendEmailConfirm(string storeNumber, string emailAddress, RemoteServiceCallback completeCallback);
    }
}
