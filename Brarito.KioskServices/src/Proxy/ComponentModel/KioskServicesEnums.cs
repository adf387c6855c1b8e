/*
 * Defines the enumerations shared by the kiosk service contracts. These are response outcomes for
 * card authorization, gift card authorization, promotion validation, authentication and digital
 * customer calls, plus small codes for promotions, confirmation, gift card status, returns,
 * inventory state, opt-in items and collection method. Each response enum puts its success member
 * (Approved or Valid) first with no ResponseCodeAttribute, so that member has value 0 and is what
 * an unset variable holds. Every other response member names a code.
 */
using System;

namespace Brarito.KioskServices.Proxy.ComponentModel
{
    // The response enums map the first error Code of a server reply to a member through
    // ResponseCodeAttribute; a code no member carries maps to Error.

    internal enum AuthorizeResponse
    {
        /// <summary>
        /// Value 0 and no response code, so this is the default of a fresh AuthorizeResponse.
        /// </summary>
        Approved,
        [ResponseCode(Name = "Declined")] Declined,
        [ResponseCode(Name = "CardExpired")] CardExpired,
        [ResponseCode(Name = "CheckIfCustomerWantsToUseCredits")] CheckIfCustomerWantsToUseCredits,
        [ResponseCode(Name = "ReservationNotFound")] ReservationNotFound,
        [ResponseCode(Name = "CardMismatch")] CardMismatch,
        [ResponseCode(Name = "AlreadyPickedUp")] AlreadyPickedUp,
        [ResponseCode(Name = "Error")] Error
    }

    /// <summary>
    /// GiftCardAuthPreferencePage lists these names in its drop-down list and parses the selection
    /// back with Approved as its default.
    /// </summary>
    internal enum GCAuthorizeResponse
    {
        Approved,
        [ResponseCode(Name = "Declined")] Declined,
        [ResponseCode(Name = "CardExpired")] CardExpired,
        [ResponseCode(Name = "CheckIfCustomerWantsToUseCredits")] CheckIfCustomerWantsToUseCredits,
        [ResponseCode(Name = "GiftCardNotFound")] GiftCardNotFound,
        [ResponseCode(Name = "GiftCardNotActive")] GiftCardNotActive,
        [ResponseCode(Name = "InsufficientFunds")] InsufficientFunds,
        [ResponseCode(Name = "Error")] Error
    }

    internal enum PromotionValidationResponse
    {
        Valid,
        [ResponseCode(Name = "CodeNotValid")] CodeNotValid,
        [ResponseCode(Name = "CodeExpired")] CodeExpired,
        [ResponseCode(Name = "CodeAlreadyUsed")] CodeAlreadyUsed,
        [ResponseCode(Name = "CodeNotValidForStore")] CodeNotValidForStore,
        [ResponseCode(Name = "Error")] Error
    }

    internal enum AuthenticationResponse
    {
        Valid,
        [ResponseCode(Name = "AuthenticationFailed")] AuthenticationFailed,
        [ResponseCode(Name = "Error")] Error
    }

    internal enum DigitalServicesResponse
    {
        Valid,
        [ResponseCode(Name = "CustomerNotFound")] CustomerNotFound,
        [ResponseCode(Name = "Error")] Error
    }

    internal enum PromotionIntentCode
    {
        FixedValue,
        Percentage
    }

    /// <summary>Whether the kiosk asks the customer to confirm the e-mail address.</summary>
    internal enum ConfirmationStatus
    {
        DoNotShow,
        Show
    }

    /// <summary>
    /// None is 0. The gift card preference page passes it as the default when parsing its status
    /// selection.
    /// </summary>
    internal enum GiftCardStatus
    {
        None,
        Active,
        Inactive
    }

    internal enum ReturnType
    {
        KioskReturn,
        BackwardsDiscReturn
    }

    internal enum InventoryItemStatus
    {
        In,
        Out,
        Unknown
    }

    internal enum Item_Type
    {
        Title,
        Product,
        Campaign
    }

    internal enum OptInMethodType
    {
        Email,
        Sms
    }

    /// <summary>
    /// The values 1 and 2 are separate bits, so both can be set at once. AuthorizeOnly |
    /// AuthorizeAndCapture is 3, which ToString() shows as "AuthorizeOnly, AuthorizeAndCapture". A
    /// byte underlies the enum.
    /// </summary>
    [Flags]
    internal enum CollectionMethod : byte
    {
        AuthorizeOnly = 1,
        AuthorizeAndCapture = 2
    }
}
