using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Brarito.TicketServices.Proxy.service
{
    internal static class ContractNamespace
    {
        public const string Schema = "http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Contract.Schema";
    }

    [DataContract(Name="ChannelType", Namespace=ContractNamespace.Schema)]
    internal enum ChannelType
    {
        [EnumMember]
        Kiosk = 1,
    }

    [DataContract(Name="Response", Namespace=ContractNamespace.Schema)]
    internal class Response
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string Code { get; set; }
    }

    [DataContract(Name="ValidationError", Namespace=ContractNamespace.Schema)]
    internal class ValidationError
    {
        [DataMember]
        public string Message { get; set; }
    }

    [DataContract(Name="GeneralError", Namespace=ContractNamespace.Schema)]
    internal class GeneralError
    {
    }

    [DataContract(Name="UnlockTicket", Namespace=ContractNamespace.Schema)]
    internal class UnlockTicket
    {
        [DataMember]
        public int TicketGroupId { get; set; }

        [DataMember]
        public Guid TicketGroupGuid { get; set; }

        [DataMember]
        public int Quantity { get; set; }
    }

    [DataContract(Name="GetTicketsRequest", Namespace=ContractNamespace.Schema + ".GetTickets")]
    internal class GetTicketsRequest : Request
    {
        [DataMember]
        public int ProductionId { get; set; }

        [DataMember]
        public Brarito.TicketServices.Proxy.PriceCode[] PriceCodes { get; set; }

        [DataMember]
        public UnlockTicket[] UnlockTickets { get; set; }
    }

    [DataContract(Name="GetTicketsResponse", Namespace=ContractNamespace.Schema + ".GetTickets")]
    internal class GetTicketsResponse : Response
    {
        [DataMember]
        public TicketGroup[] TicketGroups { get; set; }

        [DataMember]
        public SupplierDisclaimer[] SupplierDisclaimers { get; set; }
    }

    [DataContract(Name="SupplierDisclaimer", Namespace=ContractNamespace.Schema + ".GetTickets")]
    internal class SupplierDisclaimer
    {
        [DataMember]
        public int SupplierNoteLogId { get; set; }

        [DataMember]
        public string SupplierNote { get; set; }
    }

    [DataContract(Name="TicketGroup", Namespace=ContractNamespace.Schema + ".GetTickets")]
    internal class TicketGroup
    {
        [DataMember]
        public int TicketGroupId { get; set; }

        [DataMember]
        public Guid LockGuid { get; set; }

        [DataMember]
        public int LockDuration { get; set; }

        [DataMember]
        public string Zone { get; set; }

        [DataMember]
        public string Level { get; set; }

        [DataMember]
        public string Section { get; set; }

        [DataMember]
        public string Row { get; set; }

        [DataMember]
        public int SuggestionTypeId { get; set; }

        [DataMember]
        public string SuggestionTypeDisplayName { get; set; }

        [DataMember]
        public int DisplayOrder { get; set; }

        [DataMember]
        public int? SupplierNoteLogId { get; set; }

        [DataMember]
        public DeliveryMethod[] DeliveryMethods { get; set; }

        [DataMember]
        public PriceCodeResponse[] PriceCodes { get; set; }
    }

    [DataContract(Name="DeliveryMethod", Namespace=ContractNamespace.Schema + ".GetTickets")]
    internal class DeliveryMethod
    {
        [DataMember]
        public int DeliveryMethodId { get; set; }

        [DataMember]
        public string DeliveryMethodDisplayName { get; set; }

        [DataMember]
        public string DeliveryMethodDescription { get; set; }
    }

    [DataContract(Name="PriceCodeResponse", Namespace=ContractNamespace.Schema + ".GetTickets")]
    internal class PriceCodeResponse
    {
        [DataMember]
        public int PriceCodeId { get; set; }

        [DataMember]
        public int Quantity { get; set; }

        [DataMember]
        public decimal PricePerTicket { get; set; }

        [DataMember]
        public decimal PricePerTicketTax { get; set; }

        [DataMember]
        public decimal FeePerTicket { get; set; }

        [DataMember]
        public decimal FeePerTicketTax { get; set; }

        [DataMember]
        public TaxItem[] TaxCollection { get; set; }
    }

    [DataContract(Name="TaxItem", Namespace=ContractNamespace.Schema)]
    internal class TaxItem
    {
        [DataMember]
        public int TaxTypeId { get; set; }

        [DataMember]
        public decimal TaxAmt { get; set; }
    }

    [DataContract(Name="UpdateTicketLockResponse", Namespace=ContractNamespace.Schema + ".UpdateTicketLock")]
    internal class UpdateTicketLockResponse : Response
    {
        [DataMember]
        public int LockDuration { get; set; }
    }

    [DataContract(Name="ReleaseTicketLockResponse", Namespace=ContractNamespace.Schema + ".ReleaseTicketLock")]
    internal class ReleaseTicketLockResponse : Response
    {
    }

    [DataContract(Name="GetEmailByCardRequest", Namespace=ContractNamespace.Schema + ".GetEmailByCard")]
    internal class GetEmailByCardRequest : Request
    {
        [DataMember]
        public string HashedCreditCardNumber { get; set; }
    }

    [DataContract(Name="GetEmailByCardResponse", Namespace=ContractNamespace.Schema + ".GetEmailByCard")]
    internal class GetEmailByCardResponse : Response
    {
        [DataMember]
        public string Email { get; set; }
    }

    [DataContract(Name="SubscriptionType", Namespace=ContractNamespace.Schema + ".SendNotification")]
    internal enum SubscriptionType
    {
        [EnumMember]
        General = 0,
        [EnumMember]
        Event = 1,
    }

    [DataContract(Name="NotificationType", Namespace=ContractNamespace.Schema + ".SendNotification")]
    internal enum NotificationType
    {
        [EnumMember]
        Email = 0,
        [EnumMember]
        SMS = 1,
    }

    [DataContract(Name="Subscription", Namespace=ContractNamespace.Schema + ".SendNotification")]
    internal class Subscription
    {
        [DataMember]
        public SubscriptionType SubscriptionType { get; set; }

        [DataMember]
        public NotificationType NotificationType { get; set; }

        [DataMember]
        public string SubscriptionValue { get; set; }
    }

    [DataContract(Name="SendNotificationRequest", Namespace=ContractNamespace.Schema + ".SendNotification")]
    internal class SendNotificationRequest : Request
    {
        [DataMember]
        public string CustomerEmail { get; set; }

        [DataMember]
        public Subscription[] Subscriptions { get; set; }
    }

    [DataContract(Name="SendNotificationResponse", Namespace=ContractNamespace.Schema + ".SendNotification")]
    internal class SendNotificationResponse : Response
    {
    }

    [DataContract(Name="PlaceOrderRequest", Namespace=ContractNamespace.Schema + ".PlaceOrder")]
    internal class PlaceOrderRequest : Request
    {
        [DataMember]
        public Order Order { get; set; }

        [DataMember]
        public UnlockTicket[] UnlockTickets { get; set; }
    }

    [DataContract(Name="PlaceOrderResponse", Namespace=ContractNamespace.Schema + ".PlaceOrder")]
    internal class PlaceOrderResponse : Response
    {
        [DataMember]
        public int OrderId { get; set; }
    }

    [DataContract(Name="Order", Namespace=ContractNamespace.Schema + ".PlaceOrder")]
    internal class Order
    {
        [DataMember]
        public Customer Customer { get; set; }

        [DataMember]
        public OrderHeader OrderHeader { get; set; }

        [DataMember]
        public Payment Payment { get; set; }

        [DataMember]
        public OrderItem[] OrderItems { get; set; }

        [DataMember]
        public int[] PromotionList { get; set; }
    }

    [DataContract(Name="Customer", Namespace=ContractNamespace.Schema + ".PlaceOrder")]
    internal class Customer
    {
        [DataMember]
        public string Email { get; set; }
    }

    [DataContract(Name="OrderHeader", Namespace=ContractNamespace.Schema + ".PlaceOrder")]
    internal class OrderHeader
    {
        [DataMember]
        public int OrderId { get; set; }

        [DataMember]
        public decimal Subtotal { get; set; }

        [DataMember]
        public decimal TotalFee { get; set; }

        [DataMember]
        public decimal TotalTax { get; set; }

        [DataMember]
        public decimal Total { get; set; }
    }

    [DataContract(Name="Payment", Namespace=ContractNamespace.Schema + ".PlaceOrder")]
    internal class Payment
    {
        [DataMember]
        public string KeyId { get; set; }

        [DataMember]
        public string EncryptedCardNumber { get; set; }

        [DataMember]
        public string HashedCardId { get; set; }

        [DataMember]
        public string Track2 { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string PostalCode { get; set; }

        [DataMember]
        public int ExpirationYear { get; set; }

        [DataMember]
        public int ExpirationMonth { get; set; }
    }

    [DataContract(Name="OrderItem", Namespace=ContractNamespace.Schema + ".PlaceOrder")]
    internal class OrderItem
    {
        [DataMember]
        public int TicketGroupId { get; set; }

        [DataMember]
        public Guid LockGuid { get; set; }

        [DataMember]
        public int SuggestionTypeId { get; set; }

        [DataMember]
        public int DeliveryMethodId { get; set; }

        [DataMember]
        public string DeliverToName { get; set; }

        [DataMember]
        public int? SupplierNoteLogId { get; set; }

        [DataMember]
        public OrderPriceCode[] PriceCodes { get; set; }
    }

    [DataContract(Name="OrderPriceCode", Namespace=ContractNamespace.Schema + ".PlaceOrder")]
    internal class OrderPriceCode
    {
        [DataMember]
        public int PriceCodeId { get; set; }

        [DataMember]
        public int Quantity { get; set; }

        [DataMember]
        public decimal PricePerTicket { get; set; }

        [DataMember]
        public decimal PricePerTicketTax { get; set; }

        [DataMember]
        public decimal FeePerTicket { get; set; }

        [DataMember]
        public decimal FeePerTicketTax { get; set; }

        [DataMember]
        public OrderTaxItem[] OrderTaxCollection { get; set; }
    }

    [DataContract(Name="OrderTaxItem", Namespace=ContractNamespace.Schema + ".PlaceOrder")]
    internal class OrderTaxItem
    {
        [DataMember]
        public int TaxTypeId { get; set; }

        [DataMember]
        public decimal TaxAmt { get; set; }
    }

    /// <summary>
    /// Client of IControllerService. No configuration file carries the named endpoint, so the
    /// configuration name names a plain basicHttp binding to the given address.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    internal partial class ControllerServiceClient : ClientBase<IControllerService>, IControllerService
    {
        public ControllerServiceClient(string endpointConfigurationName, string remoteAddress) :
                base(new BasicHttpBinding() { Name = endpointConfigurationName }, new EndpointAddress(remoteAddress))
        {
        }

        public GetTicketsResponse GetTickets(GetTicketsRequest getTicketsRequest)
        {
            return base.Channel.GetTickets(getTicketsRequest);
        }

        public UpdateTicketLockResponse UpdateTicketLock(UpdateTicketLockRequest updateTicketLockRequest)
        {
            return base.Channel.UpdateTicketLock(updateTicketLockRequest);
        }

        public ReleaseTicketLockResponse ReleaseTicketLock(ReleaseTicketLockRequest releaseTicketLockRequest)
        {
            return base.Channel.ReleaseTicketLock(releaseTicketLockRequest);
        }

        public SendNotificationResponse SendNotification(SendNotificationRequest sendNotificationRequest)
        {
            return base.Channel.SendNotification(sendNotificationRequest);
        }

        public GetEmailByCardResponse GetEmailByCard(GetEmailByCardRequest getEmailByCardRequest)
        {
            return base.Channel.GetEmailByCard(getEmailByCardRequest);
        }

        public PlaceOrderResponse PlaceOrder(PlaceOrderRequest placeOrderRequest)
        {
            return base.Channel.PlaceOrder(placeOrderRequest);
        }
    }
}

namespace Brarito.TicketServices.Proxy
{
    using System.Runtime.Serialization;
    using Brarito.TicketServices.Proxy.service;

    /// <summary>
    /// A price code and quantity asked for in GetTicketsRequest. Declared in the proxy's own
    /// namespace, where TicketServiceProxy finds it before ComponentModel's catalogue PriceCode.
    /// </summary>
    [DataContract(Name="PriceCode", Namespace=ContractNamespace.Schema)]
    internal class PriceCode
    {
        [DataMember]
        public int PriceCodeId { get; set; }

        [DataMember]
        public int Quantity { get; set; }
    }
}
