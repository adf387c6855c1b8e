using System.Collections.Generic;
using Brarito.KioskEngine.ComponentModel;

namespace Brarito.TicketServices.Proxy.ComponentModel
{
    /// <summary>
    /// This enum defines the response codes when attempting to get or place tickets.
    /// </summary>
    internal enum TicketsResponseCode
    {
        /// <summary>
        /// The request to reserve or sell tickets was successful and tickets are held in a lock for a customer
        /// </summary>
        Success = 0,

        /// <summary>
        /// An error occurred when attempting to reserve or sell tickets.
        /// </summary>
        Error = 1,

        /// <summary>
        ///  Tickets for selected event not available.
        /// </summary>
        [ResponseCode(Name = "101")]
        TicketsNotAvailable = 2,

        /// <summary>
        /// No contiguous seats available (all requested quantity  X disposition type)
        /// </summary>
        [ResponseCode(Name = "102")]
        NoContiguousSeats = 3,

        /// <summary>
        /// All tickets for the event are sold out.
        /// </summary>
        [ResponseCode(Name = "103")]
        TicketsAreSoldOut = 4,

        /// <summary>
        /// Card rejected (Client usage)
        /// </summary>
        [ResponseCode(Name = "151")]
        CardNotAuthorized = 5,

        /// <summary>
        /// Customer’s card is NSF (Client usage)
        /// </summary>
        [ResponseCode(Name = "152")]
        CardNotAuthorizedNSF = 6,

        /// <summary>
        /// Customer deemed fraud risk (Client usage)
        /// </summary>
        [ResponseCode(Name = "153")]
        CustomerFraudRisk = 7,

        /// <summary>
        /// Lock times out, tried to relock failed, but sufficient tickets still available for original request
        /// </summary>
        [ResponseCode(Name = "154")]
        LockExpiredRelockFailed = 8,

        /// <summary>
        /// Merchant services configuration/coding error exists, or is down
        /// </summary>
        [ResponseCode(Name = "155")]
        MerchantServiceFailure = 9,

        /// <summary>
        /// Too many transactions already sent to the merchant service with the same credit card number
        /// </summary>
        [ResponseCode(Name = "156")]
        TransactionLimitExceeded = 10,

        /// <summary>
        /// Account is not authorized with credit processor
        /// </summary>
        [ResponseCode(Name = "160")]
        AccountNotAuthorizedInCP = 11,

        /// <summary>
        /// Credit card has been declined by the bank/credit institution
        /// </summary>
        [ResponseCode(Name = "161")]
        CardDeclined = 12
    }

    /// <summary>
    /// Interface for <see cref="ITicketDataService"/>.
    /// </summary>
    internal interface ITicketDataService
    {
        /// <summary>
        /// Used to initialize the class
        /// </summary>
        /// <returns>Errors found during initialization</returns>
        ErrorList Initialize();

        /// <summary>
        /// Used to start this class.
        /// </summary>
        /// <returns>Errors found during start.</returns>
        ErrorList Start();

        /// <summary>
        /// Used to stop
        /// </summary>
        /// <returns>Errors found during stop</returns>
        ErrorList Stop();

        /// <summary>
        /// Used to retrieve a specific data table
        /// </summary>
        /// <param name="tableName">the name of the data table</param>
        /// <param name="data">the data table that was retrieved</param>
        /// <returns>Errors found during retrieval</returns>
        ErrorList GetTableData(string tableName, out ITicketDataTable data);

        /// <summary>
        /// Gets an image name for a given owner and subtype.
        /// </summary>
        /// <param name="ownerTypeId">owner type id</param>
        /// <param name="subTypeId">subtype id</param>
        /// <param name="ownerId">owner id</param>
        /// <param name="imageName">the image name, if any exists</param>
        /// <returns>Errors found during retrieval</returns>
        ErrorList GetImageName(int ownerTypeId, int subTypeId, long ownerId, out string imageName);

        /// <summary>
        /// Gets an image for the given name.
        /// </summary>
        /// <param name="imageName">the image name</param>
        /// <param name="data">the data for the image</param>
        /// <returns>Errors found during retrieval</returns>
        ErrorList GetImage(string imageName, out byte[] data);

        /// <summary>
        /// Gets whether the kiosk allows ticket sales.
        /// </summary>
        bool SellTickets { get; }

        /// <summary>
        /// Tests to see if selling tickets is currently on.  As sell tickets can change, this is the appropriate
        /// property to check before attempting to update ticket locks.
        /// </summary>
        bool IsSellTicketsOn { get; }

        /// <summary>
        /// Refreshes the tables if needed.
        /// </summary>
        /// <returns>If the tables were refreshed successfully</returns>
        bool RefreshIfNeeded();

        /// <summary>
        /// Refreshes the data views for the browse and carousel.
        /// </summary>
        /// <param name="browseFilter">the filter string</param>
        /// <param name="sort">the sort string</param>
        /// <returns>Whether the views were refreshed successfully.</returns>
        bool RefreshViews(string browseFilter, string sort);

        /// <summary>
        /// Gets the list of browse events.
        /// </summary>
        /// <param name="events">the list of events</param>
        /// <returns>Errors found while retrieving the list</returns>
        ErrorList GetBrowseEvents(out List<long> events);

        /// <summary>
        /// Gets the list of carousel events.
        /// </summary>
        /// <param name="events">the list of events</param>
        /// <returns>Errors found while retrieving the list</returns>
        ErrorList GetCarouselEvents(out List<long> events);
    }
}
