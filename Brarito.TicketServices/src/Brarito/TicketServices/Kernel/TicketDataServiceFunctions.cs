/*
 * Lets Lua scripts reach the ticket catalogue and the excluded-production list through functions
 * registered by their KernelFunction names. Each function looks its service up from ServiceLocator
 * on every call and keeps no state, so a service registered later is found on the next call.
 * Collections pass through ToTable, which hands them to the kernel service's ToLuaTable. Strings,
 * booleans and byte arrays go back as they are. Each void function returns without doing anything
 * when its service is absent.
 */
using System.Collections.Generic;
using System.Linq;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.Lua;
using Brarito.TicketServices.Proxy.ComponentModel;

namespace Brarito.TicketServices.Kernel
{
    #region Kernel Functions

    /// <summary>
    /// Lua-callable entry points to the ticket catalogue (ITicketDataService) and the excluded
    /// productions (IExcludeProductions). When the service is missing a function returns nil or
    /// false and does nothing; the services log their own errors.
    /// </summary>
    internal static class TicketDataServiceFunctions
    {
        [KernelFunction(Name = "kernel.ticketsvcs_refreshifneeded")]
        internal static bool RefreshIfNeeded()
        {
            var service = ServiceLocator.Instance.GetService<ITicketDataService>();
            // Short-circuits, so a missing service gives false without any call.
            return service != null && service.RefreshIfNeeded();
        }

        /// <summary>
        /// browseFilter: "all", "toppicks" or a primary category id; sort: "soonest", "justadded",
        /// "az", "thisweekend" or "nextweek".
        /// </summary>
        [KernelFunction(Name = "kernel.ticketsvcs_refreshviews")]
        internal static bool RefreshViews(string browseFilter, string sort)
        {
            var service = ServiceLocator.Instance.GetService<ITicketDataService>();
            return service != null && service.RefreshViews(browseFilter, sort);
        }

        /// <summary>The event ids of the browse view, in display order.</summary>
        [KernelFunction(Name = "kernel.ticketsvcs_getbrowseevents")]
        internal static LuaTable GetBrowseEvents()
        {
            var service = ServiceLocator.Instance.GetService<ITicketDataService>();
            if (service == null) return null;

            List<long> events;
            // The list arrives through an out parameter. If it is null, ToTable passes nil back to
            // Lua rather than an empty table.
            service.GetBrowseEvents(out events);
            return ToTable(events);
        }

        [KernelFunction(Name = "kernel.ticketsvcs_getcarouselevents")]
        internal static LuaTable GetCarouselEvents()
        {
            var service = ServiceLocator.Instance.GetService<ITicketDataService>();
            if (service == null) return null;

            List<long> events;
            service.GetCarouselEvents(out events);
            return ToTable(events);
        }

        /// <summary>
        /// The rows of a table keyed by their Key, each a table of column name to value. Rows hold
        /// no slot for the Key column, as in TicketsContext.
        /// </summary>
        [KernelFunction(Name = "kernel.ticketsvcs_gettabledata")]
        internal static LuaTable GetTableData(string tableName)
        {
            var service = ServiceLocator.Instance.GetService<ITicketDataService>();
            if (service == null) return null;

            ITicketDataTable data;
            // A table name the service does not fill leaves data null, and the script gets nil.
            service.GetTableData(tableName, out data);
            if (data == null) return null;

            // The Key column is dropped from the names so the remaining indexes line up with the
            // row value arrays, which carry no Key slot. For example, columns ["Key","Name","Day"]
            // and a row with Key 7 and values ["Show","Fri"] become {7 = {Name="Show",
            // Day="Fri"}}.
            var columns = data.ColumnNames.Where(c => c != "Key").ToList();
            // ToDictionary throws on a repeated row Key or a repeated column name. Each row's
            // value array must be at least as long as the column list, or the index lookup throws.
            return ToTable(data.Data.ToDictionary(row => row.Key, row => columns.Select((c, i) => new { c, i }).ToDictionary(x => x.c, x => row.Value[x.i])));
        }

        [KernelFunction(Name = "kernel.ticketsvcs_getimagename")]
        internal static string GetImageName(int ownerTypeId, int subTypeId, long ownerId)
        {
            var service = ServiceLocator.Instance.GetService<ITicketDataService>();
            if (service == null) return null;

            string imageName;
            service.GetImageName(ownerTypeId, subTypeId, ownerId, out imageName);
            return imageName;
        }

        [KernelFunction(Name = "kernel.ticketsvcs_getimage")]
        internal static byte[] GetImage(string imageName)
        {
            var service = ServiceLocator.Instance.GetService<ITicketDataService>();
            if (service == null) return null;

            byte[] data;
            // The image bytes are returned untouched, with no table conversion.
            service.GetImage(imageName, out data);
            return data;
        }

        [KernelFunction(Name = "kernel.ticketsvcs_selltickets")]
        internal static bool SellTickets()
        {
            var service = ServiceLocator.Instance.GetService<ITicketDataService>();
            // Reads the property as it stands, with no refresh first.
            return service != null && service.SellTickets;
        }

        [KernelFunction(Name = "kernel.ticketsvcs_issellticketson")]
        internal static bool IsSellTicketsOn()
        {
            var service = ServiceLocator.Instance.GetService<ITicketDataService>();
            return service != null && service.IsSellTicketsOn;
        }

        [KernelFunction(Name = "kernel.ticketsvcs_getexcludedproductions")]
        internal static LuaTable GetExcludedProductions()
        {
            var service = ServiceLocator.Instance.GetService<IExcludeProductions>();
            // The list from GetList goes through ToTable, so a null list gives nil.
            return service == null ? null : ToTable(service.GetList());
        }

        /// <summary>The production leaves the views at the next refreshviews.</summary>
        [KernelFunction(Name = "kernel.ticketsvcs_addexcludedproduction")]
        internal static void AddExcludedProduction(long productionId)
        {
            var service = ServiceLocator.Instance.GetService<IExcludeProductions>();
            if (service != null) service.Add(productionId);
        }

        [KernelFunction(Name = "kernel.ticketsvcs_removeexcludedproduction")]
        internal static void RemoveExcludedProduction(long productionId)
        {
            var service = ServiceLocator.Instance.GetService<IExcludeProductions>();
            if (service != null) service.Remove(productionId);
        }

        [KernelFunction(Name = "kernel.ticketsvcs_removeallexcludedproductions")]
        internal static void RemoveAllExcludedProductions()
        {
            var service = ServiceLocator.Instance.GetService<IExcludeProductions>();
            if (service != null) service.RemoveAll();
        }

        /// <summary>Keeps only the excluded productions whose ids are values of the table.</summary>
        [KernelFunction(Name = "kernel.ticketsvcs_removeexcludedproductionsnotin")]
        internal static void RemoveExcludedProductionsNotIn(LuaTable productionIds)
        {
            var service = ServiceLocator.Instance.GetService<IExcludeProductions>();
            // Only the values of the Lua table are used; its keys are ignored. Each value goes
            // through Convert.ToInt64, so 12 and "12" both give 12, and 12.5 rounds to even,
            // giving 12. ToList runs every conversion first, so a value that cannot convert throws
            // before RemoveIfNotIn is called.
            if (service != null) service.RemoveIfNotIn(productionIds.Values.Cast<object>().Select(System.Convert.ToInt64).ToList());
        }

        private static LuaTable ToTable(object value)
        {
            // Null stays null. The kernel service is looked up on each call.
            return value == null ? null : ServiceLocator.Instance.GetService<IKernelService>().ToLuaTable(value);
        }
    }

    #endregion
}
