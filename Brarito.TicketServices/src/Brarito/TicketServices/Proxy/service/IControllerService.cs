using System;
using System.ServiceModel;

namespace Brarito.TicketServices.Proxy.service
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.brarito.com/ControllerServices/Tickets/2012/04", ConfigurationName="service.IControllerService")]
    internal interface IControllerService
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/GetTicke" +
            "ts", ReplyAction="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/GetTicke" +
            "tsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.ValidationError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/GetTicke" +
            "tsValidationErrorFault", Name="ValidationError", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Cont" +
            "ract.Schema")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.GeneralError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/GetTicke" +
            "tsGeneralErrorFault", Name="GeneralError")]
        Brarito.TicketServices.Proxy.service.GetTicketsResponse GetTickets(Brarito.TicketServices.Proxy.service.GetTicketsRequest getTicketsRequest);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/UpdateTic" +
            "ketLock", ReplyAction="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/UpdateTic" +
            "ketLockResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.GeneralError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/UpdateTic" +
            "ketLockGeneralErrorFault", Name="GeneralError")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.ValidationError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/UpdateTic" +
            "ketLockValidationErrorFault", Name="ValidationError", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Cont" +
            "ract.Schema")]
        Brarito.TicketServices.Proxy.service.UpdateTicketLockResponse UpdateTicketLock(Brarito.TicketServices.Proxy.service.UpdateTicketLockRequest updateTicketLockRequest);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/Release" +
            "TicketLock", ReplyAction="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/Release" +
            "TicketLockResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.ValidationError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/Release" +
            "TicketLockValidationErrorFault", Name="ValidationError", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Cont" +
            "ract.Schema")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.GeneralError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/Release" +
            "TicketLockGeneralErrorFault", Name="GeneralError")]
        Brarito.TicketServices.Proxy.service.ReleaseTicketLockResponse ReleaseTicketLock(Brarito.TicketServices.Proxy.service.ReleaseTicketLockRequest releaseTicketLockRequest);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/SendNot" +
            "ification", ReplyAction="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/SendNot" +
            "ificationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.GeneralError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/SendNot" +
            "ificationGeneralErrorFault", Name="GeneralError")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.ValidationError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/SendNot" +
            "ificationValidationErrorFault", Name="ValidationError", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Cont" +
            "ract.Schema")]
        Brarito.TicketServices.Proxy.service.SendNotificationResponse SendNotification(Brarito.TicketServices.Proxy.service.SendNotificationRequest sendNotificationRequest);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/GetEmai" +
            "lByCard", ReplyAction="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/GetEmai" +
            "lByCardResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.ValidationError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/GetEmai" +
            "lByCardValidationErrorFault", Name="ValidationError", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Cont" +
            "ract.Schema")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.GeneralError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/GetEmai" +
            "lByCardGeneralErrorFault", Name="GeneralError")]
        Brarito.TicketServices.Proxy.service.GetEmailByCardResponse GetEmailByCard(Brarito.TicketServices.Proxy.service.GetEmailByCardRequest getEmailByCardRequest);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/PlaceOr" +
            "der", ReplyAction="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/PlaceOr" +
            "derResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.ValidationError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/PlaceOr" +
            "derValidationErrorFault", Name="ValidationError", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Cont" +
            "ract.Schema")]
        [System.ServiceModel.FaultContractAttribute(typeof(Brarito.TicketServices.Proxy.service.GeneralError), Action="http://www.brarito.com/ControllerServices/Tickets/2012/04/IControllerService/PlaceOr" +
            "derGeneralErrorFault", Name="GeneralError")]
        Brarito.TicketServices.Proxy.service.PlaceOrderResponse PlaceOrder(Brarito.TicketServices.Proxy.service.PlaceOrderRequest placeOrderRequest);
    }
}
