/*
 * Describes the data shapes the kiosk services exchange. States, banners, pending stores, news
 * entries, inventory items and credit allocations are read-only. IOptInItem is the only writable
 * shape, filled by callers before an opt-in call.
 */
using System;

namespace Brarito.KioskServices.Proxy.ComponentModel
{
    internal interface IState
    {
        int Id { get; }
        string Name { get; }
    }

    internal interface IBanner
    {
        int Id { get; }
        string Name { get; }
    }

    /// <summary>A pending kiosk location.</summary>
    internal interface IStore
    {
        int Id { get; }
        string City { get; }
        string State { get; }
        string ZipCode { get; }
        string DueTime { get; }
        string Address { get; }
        string MarketName { get; }
        string KaseyaMarketName { get; }
    }

    internal interface INewsEntry
    {
        int Id { get; }
        string Body { get; }
        string Header { get; }
        /// <summary>
        /// StartOn and EndOn are DateTime values, unlike the string times used elsewhere in these
        /// shapes.
        /// </summary>
        DateTime EndOn { get; }
        DateTime StartOn { get; }
    }

    internal interface IInventoryItem
    {
        /// <summary>
        /// Deck and Slot are nullable, matching CreateInventoryItem, so an item may carry no
        /// location.
        /// </summary>
        int? Deck { get; }
        int? Slot { get; }
        string Barcode { get; }
        InventoryItemStatus Status { get; }
    }

    internal interface IOptInItem
    {
        /// <summary>
        /// Every property has a setter, because items are made empty by NewOptInItem and filled by
        /// the caller.
        /// </summary>
        long ItemId { get; set; }
        Item_Type Item_Type { get; set; }
        OptInMethodType OptInMethodType { get; set; }
        string OptInMethodData { get; set; }
        string TemplateName { get; set; }
        string CampaignName { get; set; }
    }

    internal interface ICreditAllocation
    {
        string Barcode { get; }
        decimal Amount { get; }
        int NumberApplied { get; }
    }
}
