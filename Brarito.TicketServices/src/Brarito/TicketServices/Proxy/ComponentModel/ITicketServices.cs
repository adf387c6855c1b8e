/*
 * Declares the ticket operations of the kiosk controller service, each keyed by a store number;
 * none returns a value, so each result reaches the caller only through the supplied
 * RemoteServiceCallback as an IRemoteServiceResult.
 */
using System.Collections.Generic;

namespace Brarito.TicketServices.Proxy.ComponentModel
{
    internal interface ITicketServices
    {
        /// <summary>
        /// Used to clear the current ChannelFactory.
        /// </summary>
        void Reset();

        /// <summary>
        /// Takes lock GUIDs to release in the same call as the new price-code and quantity request.
        /// </summary>
        void GetTickets(string storeNumber, string productionId, List<object> priceCodeQtyTable, List<object> lockGuidsToRelease, Brarito.KioskServices.Proxy.ComponentModel.RemoteServiceCallback callback);

        /// <summary>
        /// Carries tickets to unlock alongside the order items and promotion ids.
        /// </summary>
        void PlaceOrder(string storeNumber, string sessionId, Dictionary<string, string> customer, Dictionary<string, string> orderHeader, List<object> orderItems, List<object> unlockTickets, int[] promotions, Brarito.KioskServices.Proxy.ComponentModel.RemoteServiceCallback callback);

        /// <summary>
        /// Shares its parameter shape with ReleaseTicketLock: ticket group id, lock GUID and
        /// quantity.
        /// </summary>
        void UpdateTicketLock(string storeNumber, int ticketGroupId, string lockGuid, int quantity, Brarito.KioskServices.Proxy.ComponentModel.RemoteServiceCallback callback);

        void ReleaseTicketLock(string storeNumber, int ticketGroupId, string lockGuid, int quantity, Brarito.KioskServices.Proxy.ComponentModel.RemoteServiceCallback callback);

        void GetEmailByCard(string storeNumber, Brarito.KioskServices.Proxy.ComponentModel.RemoteServiceCallback callback);

        void SendNotification(string storeNumber, List<object> subscriptionTable, string email, Brarito.KioskServices.Proxy.ComponentModel.RemoteServiceCallback callback);

        bool CanSwitch();

    }
}
