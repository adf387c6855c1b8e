/*
 * Loads this kiosk's ticket data from a local database cache into memory and derives the event
 * lists for the browse screen and the carousel. GetTicketsContext builds a context and runs
 * LoadData, which opens the cache and reads the kiosk id from the registry. It then turns the
 * kiosk-scoped query results into typed lists and raw tables, copies the other tables whole,
 * closes the cache and builds the event-to-productions view. RefreshViews then prunes that view in
 * place and picks up to 80 events with per-event aggregates. It stores them as the
 * EventToProductions table in TableData and filters and orders them into BrowseEvents and
 * CarouselEvents. The typed lists, TableData and the view are shared state that RefreshViews reads
 * and changes, so it relies on LoadData having filled them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brarito.Core;
using Brarito.TicketServices.Proxy.ComponentModel;
using Brarito.TicketServices.Proxy.Properties;

using Microsoft.Win32;

namespace Brarito.TicketServices.Proxy
{
    /// <summary>
    /// Instances come from GetTicketsContext. The constructor alone leaves every list null and
    /// TableData empty, and the views and RefreshViews need LoadData to have run first.
    /// </summary>
    class TicketsContext
    {
        /// <summary>
        /// Raw tables keyed by table name. LoadData replaces the whole dictionary only after every
        /// table has been read, so a failure before that point leaves it empty. RefreshViews later
        /// adds or replaces the EventToProductions entry.
        /// </summary>
        public Dictionary<string, ITicketDataTable> TableData = new Dictionary<string, ITicketDataTable>();
        /// <summary>
        /// Open between OpenData and CloseData and null otherwise. LoadData's catch checks it so
        /// that the cache is only closed while it is still open.
        /// </summary>
        DatabaseCache _profileDatabaseCache = null;

        /// <summary>
        /// LoadData logs and swallows its own errors, so the returned context may hold null lists
        /// or an empty TableData when loading failed.
        /// </summary>
        public static TicketsContext GetTicketsContext()
        {
            var ctx = new TicketsContext();
            ctx.LoadData();
            return ctx;
        }

        #region Entities

        /// <summary>
        /// The entity lists are filled once by LoadData from the kiosk-scoped query results. A
        /// converter that fails leaves its list null.
        /// </summary>
        public List<Brarito.TicketServices.Proxy.ComponentModel.KioskProduction> KioskProductions { get; set; }
        public List<Brarito.TicketServices.Proxy.ComponentModel.Event> Events { get; set; }
        public List<Brarito.TicketServices.Proxy.ComponentModel.Production> Productions { get; set; }
        public List<Brarito.TicketServices.Proxy.ComponentModel.Venue> Venues { get; set; }
        public List<Brarito.TicketServices.Proxy.ComponentModel.ImageInfo> ImageInfos { get; set; }

        public List<Brarito.TicketServices.Proxy.ComponentModel.PriceCodeType> PriceCodeTypes { get; set; }
        public List<Brarito.TicketServices.Proxy.ComponentModel.PriceCode> PriceCodes { get; set; }
        #endregion

        #region Views
        /// <summary>
        /// Events paired with their live productions. GetEventProductionsView builds it once per
        /// load, and each RefreshViews call prunes it in place.
        /// </summary>
        public List<Brarito.TicketServices.Proxy.ComponentModel.EventProductionsView> EventProductionsView { get; set; }
        /// <summary>
        /// Up to 80 per-event summaries from the latest RefreshViews, in GetTop80 order. The browse
        /// and carousel builders sort their own copies and leave this order unchanged.
        /// </summary>
        public List<Top80> Top80Events { get; set; }
        /// <summary>
        /// Event ids for the browse screen, in display order for the filter and sort last passed to
        /// RefreshViews, or null if building them failed.
        /// </summary>
        public List<long> BrowseEvents { get; set; }
        /// <summary>
        /// At most three event ids chosen by GetCarouselEvents, or null if building them failed.
        /// </summary>
        public List<long> CarouselEvents { get; set; }
        #endregion

        /// <summary>
        /// Rebuilds every view from EventProductionsView for the given filter and sort; null or
        /// empty values select all events, soonest first. The cleanup removes productions from the
        /// shared view, so expired or excluded productions stay gone on later calls until a new
        /// load. If an earlier step throws, the exception leaves this method and the browse and
        /// carousel lists keep their previous values.
        /// </summary>
        public void RefreshViews(string browseFilter, string sort)
        {
            // Runs first so that the top 80 and everything after it see only unexpired,
            // non-excluded productions and no event left without productions.
            CleanEventProductionsView();

            // After the cleanup each view entry has at least one production. GetTop80 needs this
            // because its unseeded Aggregate, Min and Max throw on an empty list.
            Top80Events = GetTop80();

            // The table is stored under its own name, EventToProductions, so each refresh replaces
            // the previous one in TableData.
            var ev2p = GetEventsToProductions(Top80Events);
            this.TableData[ev2p.TableName] = ev2p;

            // Both lists come from the same top 80. Each one sorts a fresh copy, so their orders
            // do not affect each other.
            BrowseEvents = GetBrowseEvents(Top80Events, browseFilter, sort);
            CarouselEvents = GetCarouselEvents(Top80Events);
        }

        #region Load DB & create Datatables
        /// <summary>
        /// Loads in a fixed order. The kiosk's productions come before events, venues and images
        /// because their ids drive those queries and the image filter. Price codes and their types
        /// come before the table that joins them. All reads happen while the cache is open, and the
        /// views built after CloseData use only the in-memory lists. Any exception is logged and
        /// swallowed.
        /// </summary>
        private void LoadData()
        {
            // The timing covers loading and the view build but not RefreshViews, which runs after
            // the log line.
            var start = DateTime.Now;

            try
            {
                LogHelper.Instance.Log("TicketsContext.LoadData LoadData");
                Brarito.TicketServices.Proxy.ExcludedProductions.Instance.GetList();
                // Tables are gathered in a local dictionary and published to TableData only once
                // all the reads have succeeded.
                var tables = new Dictionary<string, ITicketDataTable>();

                // Opens the cache behind DB; every DB call below needs it open.
                OpenData();


                // The full list of table names is taken up front for the whole-table pass at the
                // end.
                var currentTables = DB.GetTables();

                // These tables are loaded by the kiosk-scoped queries below. The whole-table pass
                // skips them, matching names without regard to case.
                var exclusions = new List<string>() { "KioskProductions", "Productions", "Events", "Venues", "PriceCodes", "ImageInfo" };

                //get the current kiosks KioskProductions
                var kioskId = GetKioskId();
                // The kiosk id is 0 when the registry value is missing or unreadable, and then
                // only rows with kiosk_id 0 are selected here and in every later kiosk query.
                tables["KioskProductions"] = DB.GetSqlData("KioskProductions", string.Format("SELECT * FROM KioskProductions WHERE kiosk_id = {0}", kioskId));
                KioskProductions = GetKioskProductions(tables["KioskProductions"]);


                //Get the Productions and EventId's config'd for this kiosk
                var productionsList = KioskProductions.Select(kp => kp.ProductionId).ToArray();
                // The production ids taken from KioskProductions just above feed the image filter.
                // This query fetches the full production rows for the same kiosk.
                tables["Productions"] = DB.GetSqlData("Productions", string.Format("select p.* from KioskProductions kp join productions p on kp.production_id = p.production_id where kp.kiosk_id = {0}", kioskId));
                Productions = GetProductions(tables["Productions"]);
                // Collects each production's primary event id plus any secondary one, and Union
                // drops repeats. Example: productions with (primary 10, secondary 20) and (primary
                // 10, none) give 10 and 20. The image filter uses this list to keep event images.
                var eventList = Productions.Select(p => p.PrimaryEventId).Union(Productions.Where(p => p.SecondaryEventId.HasValue).Select(p => p.SecondaryEventId.Value)).ToArray();


                //Get Events
                tables["Events"] = DB.GetSqlData("Events", string.Format("select distinct e.* from KioskProductions kp join productions p on kp.production_id = p.production_id join events e on p.event_id = e.event_id where kp.kiosk_id = {0}", kioskId));
                //Get Events for coming soon
                var comingSoonEvents = DB.GetSqlData("Events", string.Format("select distinct e.* from KioskProductions kp join productions p on kp.production_id = p.production_id join events e on p.secondary_event_id = e.event_id where kp.kiosk_id = {0}", kioskId));
                // The secondary ("coming soon") event rows are appended to the primary event rows.
                // Add skips keys already held, so an event found by both queries appears once.
                tables["Events"].Add(comingSoonEvents);
                // Events now hold both primary and secondary event rows, but
                // GetEventProductionsView pairs productions only by their primary event id.
                Events = GetEvents(tables["Events"]);

                //Get the Venues
                tables["Venues"] = DB.GetSqlData("Venues", string.Format(
                    "select distinct v.* from KioskProductions kp join productions p on kp.production_id = p.production_id join venues v on p.venue_id = v.venue_id where kp.kiosk_id = {0} " +
                    "union "+
                    "select distinct v.* from KioskProductions kp join productionvenues pv on kp.production_id = pv.production_id join venues v on pv.venue_id = v.venue_id or pv.alternate_venue_id = v.venue_id where kp.kiosk_id = {0}"
                    , kioskId));

                // The venue ids for the image filter come from each production's own venue_id.
                var venueList = Productions.Select(p => p.VenueId).ToArray();
                Venues = GetVenues(tables["Venues"]);


                //Get the PriceCodeTypes
                tables["PriceCodeType"] = DB.GetSqlData("PriceCodeType", "select pct.* from PriceCodeType pct");
                // All price code types are read, unfiltered, so the join and the default entry in
                // GetProductionPriceCodes can use any of them.
                PriceCodeTypes = GetPriceCodeTypes(tables["PriceCodeType"]);

                //Get the PriceCodes for the active productions
                tables["PriceCodes"] = DB.GetSqlData("PriceCodes", string.Format("select pc.* from KioskProductions kp join pricecodes pc on kp.production_id = pc.production_id where kp.kiosk_id = {0}", kioskId));
                // Only the price codes of this kiosk's productions are read.
                PriceCodes = GetPriceCodes(tables["PriceCodes"]);

                //table for the pricecodes bindable
                tables["ProductionPriceCodes"] = GetProductionPriceCodes();

                //Get the images for the active productions and events
                tables["ImageInfo"] = DB.GetData("ImageInfo", "owner_type_id", null, "owner_id", (ownerTypeValue, ownerIdValue) =>
                {
                    // The lambda keeps an image row only when its owner is one of this kiosk's
                    // events or productions, or a venue in venueList; any other owner type returns
                    // false. The casts need the values to be boxed exactly as int and long, and
                    // any other type throws.
                    int ownerTypeId = (int)ownerTypeValue;
                    long ownerId = (Int64)ownerIdValue;
                    // Contains scans the array, so each row's check takes time linear in the id
                    // list.
                    if (ownerTypeId == (int)ImageInfoType.Event)
                        return eventList.Contains(ownerId);
                    if (ownerTypeId == (int)ImageInfoType.Production)
                        return productionsList.Contains(ownerId);
                    if (ownerTypeId == (int)ImageInfoType.Venue)
                        return venueList.Contains(ownerId);
                    return false;
                });


                // ImageInfos holds only the rows that the filter kept.
                ImageInfos = GetImageInfo(tables["ImageInfo"]);

                #region Fill remaining DB tables
                // Every other table is read whole and stored under its own name. A table whose
                // read returns null is left out.
                foreach (var table in currentTables)
                {
                    if (!exclusions.Any(s => s.Equals(table, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        var data = DB.GetData(table);
                        if (data != null)
                        {
                            tables[table] = data;
                        }
                    }
                }
                #endregion
                // The cache is closed before TableData is published and before the views are
                // built; nothing after this line reads DB.
                CloseData();
                // TableData is published before the view builds, so a failure in those builds
                // leaves TableData filled while the view lists stay unset.
                this.TableData = tables;

                // Built once per load; RefreshViews only prunes it afterwards.
                this.EventProductionsView = GetEventProductionsView();

                var elapsed = DateTime.Now - start;
                LogHelper.Instance.Log("TicketsContext.LoadData complete. Milliseconds: {0}", elapsed.TotalMilliseconds);

                // A null filter and sort give the default browse list: all events, soonest first.
                RefreshViews(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Unhandled exception occurred in TicketsContext.LoadData", ex);
                // The cache is closed only if the failure came before CloseData; after CloseData
                // the field is already null.
                if (_profileDatabaseCache != null)
                    CloseData();
            }
        }

        /// <summary>
        /// Registry.GetValue returns null when the key path does not exist, which is logged and
        /// gives 0. When only the value is absent it returns the empty default. Convert.ToInt32
        /// then throws FormatException, which is caught below, so that case also gives 0. A stored
        /// number outside the Int32 range throws OverflowException and also ends as 0.
        /// </summary>
        private long GetKioskId()
        {
            Int32 kioskId = 0;
            try
            {
                var nameValue = "ID";
                var registryPath = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Brarito\\REDS\\Kiosk Engine\\Store";
                var result = Registry.GetValue(registryPath, nameValue, "");
                if (result == null)
                {
                    LogHelper.Instance.Log("Kiosk ID is not set in the registry at {0}\\{1}", registryPath, nameValue);
                    return 0;
                }
                kioskId = Convert.ToInt32(result);
            }
            catch (Exception ex) {
                LogHelper.Instance.Log("Unhandled exception occurred in TicketsContext.GetKioskId", ex);
            }


            return kioskId;
        }

        /// <summary>
        /// Creates and opens the cache on TicketsFile.DataPath. It stays open until CloseData,
        /// which LoadData calls after its last read.
        /// </summary>
        private void OpenData()
        {
            LogHelper.Instance.Log("TicketsContext.OpenData().  Opening profile - {0}", TicketsFile.DataPath);
            _profileDatabaseCache = new DatabaseCache(TicketsFile.DataPath);
            _profileDatabaseCache.Open();
        }

        /// <summary>
        /// Disposes the cache and clears the field so that DB and LoadData's catch both see it as
        /// closed. The field must be set, or the Dispose call throws.
        /// </summary>
        private void CloseData()
        {
            _profileDatabaseCache.Dispose();
            _profileDatabaseCache = null;
            LogHelper.Instance.Log("TicketsContext.CloseData()");
        }

        /// <summary>
        /// The converters share one pattern: look up each column's row index by name, unbox each
        /// row into an entity and log the row count. A missing column throws KeyNotFoundException,
        /// and a value of another boxed type throws InvalidCastException. A null in a non-nullable
        /// field throws on unboxing. Each case is logged and gives null, which then fails later
        /// code that enumerates the list.
        /// </summary>
        private List<Brarito.TicketServices.Proxy.ComponentModel.KioskProduction> GetKioskProductions(ITicketDataTable kioskProductions)
        {
            LogHelper.Instance.Log("TicketsContext.GetKioskProductions view");
            try
            {
                var columns = new List<string>(kioskProductions.ColumnNames).ToList();
                var dict = GetColumnDictionary(columns);

                var kiosk_id = dict["kiosk_id"];
                var production_id = dict["production_id"];

                // Both ids must be non-null longs, or the whole conversion fails.
                var result = kioskProductions.DataList.Select(item => new Brarito.TicketServices.Proxy.ComponentModel.KioskProduction()
                {
                    KioskId = (long)item[kiosk_id],
                    ProductionId = (long)item[production_id]
                }).ToList();

                LogHelper.Instance.Log("TicketsContext.GetKioskProductions view complete.  Rows: {0}", result.Count);

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetKioskProductions", ex);
                return null;
            }
        }
        /// <summary>
        /// A null short note becomes empty and a null featured flag becomes 0. The Featured == 1
        /// checks in the browse and carousel code therefore treat such events as not featured.
        /// Prices stay nullable.
        /// </summary>
        private List<Brarito.TicketServices.Proxy.ComponentModel.Event> GetEvents(ITicketDataTable events)
        {
            LogHelper.Instance.Log("TicketsContext.GetEvents view");
            try
            {
                var columns = new List<string>(events.ColumnNames).ToList();
                var dict = GetColumnDictionary(columns);

                var event_id = dict["event_id"];
                var event_name = dict["event_name"];
                var primary_category_id = dict["primary_category_id"];
                var short_note = dict["short_note"];
                var min_price = dict["min_price"];
                var max_price = dict["max_price"];
                var featured = dict["featured"];
                var sort_name = dict["sort_name"];
                var result = events.DataList.Select(item => new Brarito.TicketServices.Proxy.ComponentModel.Event()
                {
                    EventId = (long)item[event_id],
                    EventName = (string)item[event_name],
                    PrimaryCategoryID = (int)item[primary_category_id],
                    ShortNote = item[short_note] == null ? string.Empty : (string)item[short_note],
                    MinSupplierPrice = (decimal?)item[min_price],
                    MaxSupplierPrice = (decimal?)item[max_price],
                    Featured = item[featured] == null ? 0 : (int)item[featured],
                    SortName = (string)item[sort_name]
                }).ToList();

                LogHelper.Instance.Log("TicketsContext.GetEvents view complete.  Rows: {0}", result.Count);
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetEvents", ex);
                return null;
            }
        }
        /// <summary>
        /// The on-sale and off-sale times are unboxed as DateTime and must be present. Start and
        /// end times, prices, ticket limit and secondary event id may be null. The event_id column
        /// fills PrimaryEventId, the id that GetEventProductionsView joins on.
        /// </summary>
        private List<Brarito.TicketServices.Proxy.ComponentModel.Production> GetProductions(ITicketDataTable productions)
        {
            LogHelper.Instance.Log("TicketsContext.GetProductions view");
            try
            {
                var columns = new List<string>(productions.ColumnNames).ToList();
                var dict = GetColumnDictionary(columns);

                var production_id = dict["production_id"];
                var production_type_id = dict["production_type_id"];
                var event_id = dict["event_id"];
                var venue_id = dict["venue_id"];
                var rb_offsale_utc = dict["rb_offsale_utc"];
                var rb_onsale_utc = dict["rb_onsale_utc"];
                var content_rating_type_id = dict["content_rating_type_id"];
                var has_ga_groups = dict["has_ga_groups"];
                var min_price = dict["min_price"];
                var max_price = dict["max_price"];
                var ticket_limit = dict["ticket_limit"];
                var secondary_event_id = dict["secondary_event_id"];
                var short_note = dict["short_note"];

                var pslocal = dict["production_start_date_time_local"];
                var pelocal = dict["production_end_date_time_local"];
                var psutc = dict["production_start_date_time_utc"];
                var peutc = dict["production_end_date_time_utc"];


                var result = productions.DataList.Select(item => new Brarito.TicketServices.Proxy.ComponentModel.Production()
                {
                    ProductionId = (long)item[production_id],
                    ProductionTypeId = (int)item[production_type_id],
                    PrimaryEventId = (long)item[event_id],
                    VenueId = (long)item[venue_id],
                    RBOnSaleDateTimeUTC = (DateTime)item[rb_onsale_utc],    //used
                    RBOffSaleDateTimeUTC = (DateTime)item[rb_offsale_utc],    //used
                    ContentRatingTypeId = (short)item[content_rating_type_id],
                    HasGATicketGroups = (bool?)item[has_ga_groups],
                    MinSupplierPrice = (decimal?)item[min_price],
                    MaxSupplierPrice = (decimal?)item[max_price],
                    TicketLimitPerOrder = (short?)item[ticket_limit],
                    SecondaryEventId = (long?)item[secondary_event_id],
                    ShortNote = (string)item[short_note],
                    ProductionStartDateTimeLocal = (DateTime?)item[pslocal],
                    ProductionEndDateTimeLocal = (DateTime?)item[pelocal],
                    ProductionStartDateTimeUTC = (DateTime?)item[psutc],
                    ProductionEndDateTimeUTC = (DateTime?)item[peutc]
                }).ToList();

                LogHelper.Instance.Log("TicketsContext.GetProductions view complete.  Rows: {0}", result.Count);
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetProductions", ex);
                return null;
            }
        }
        /// <summary>
        /// Strings may be null and pass through as null, except the long note, which becomes empty.
        /// The accessible flag is unboxed as bool, so a null there fails the conversion.
        /// </summary>
        private List<Brarito.TicketServices.Proxy.ComponentModel.Venue> GetVenues(ITicketDataTable venues)
        {
            LogHelper.Instance.Log("TicketsContext.GetVenues view");
            try
            {
                var columns = new List<string>(venues.ColumnNames).ToList();
                var dict = GetColumnDictionary(columns);

                var venue_id = dict["venue_id"];
                var venue_name = dict["venue_name"];
                var address1 = dict["address1"];
                var address2 = dict["address2"];
                var city = dict["city"];
                var state = dict["state"];
                var zip = dict["zip"];
                var country = dict["country"];
                var long_note = dict["long_note"];
                var timezone_name = dict["timezone_name"];
                var phone_number = dict["phone_number"];
                var accessible = dict["accessible"];
                var accessibility_information = dict["accessibility_information"];
                var parking_information = dict["parking_information"];




                var result = venues.DataList.Select(item => new Brarito.TicketServices.Proxy.ComponentModel.Venue()
                {
                    VenueId = (long)item[venue_id],
                    VenueName = (string)item[venue_name],
                    Address1 = (string)item[address1],
                    Address2 = (string)item[address2],
                    CityName = (string)item[city],
                    Region = (string)item[state],
                    PostalCode = (string)item[zip],
                    Country = (string)item[country],
                    LongNote = item[long_note] == null ? string.Empty : (string)item[long_note],
                    TimeZoneName = (string)item[timezone_name],
                    PhoneNumber = (string)item[phone_number],
                    IsADAFacility = (bool)item[accessible],
                    AccesibilityInformation = (string)item[accessibility_information],
                    ParkingInformation = (string)item[parking_information]
                }).ToList();
                LogHelper.Instance.Log("TicketsContext.GetVenues view complete.  Rows: {0}", result.Count);
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetVenues", ex);
                return null;
            }
        }
        /// <summary>
        /// Converts the rows kept by the image filter. Owner type and sub type are unboxed as int
        /// and owner id as long.
        /// </summary>
        private List<Brarito.TicketServices.Proxy.ComponentModel.ImageInfo> GetImageInfo(ITicketDataTable imageInfo)
        {
            LogHelper.Instance.Log("TicketsContext.GetImageInfo view");
            try
            {
                var columns = new List<string>(imageInfo.ColumnNames).ToList();
                var dict = GetColumnDictionary(columns);

                var hash = dict["hash"];
                var image_url = dict["image_url"];
                var owner_type_id = dict["owner_type_id"];
                var owner_id = dict["owner_id"];
                var sub_type_id = dict["sub_type_id"];

                var result = imageInfo.DataList.Select(item => new Brarito.TicketServices.Proxy.ComponentModel.ImageInfo()
                {
                    Hash = (string)item[hash],
                    ImageUrl = (string)item[image_url],
                    OwnerTypeId = (int)item[owner_type_id],
                    OwnerId = (long)item[owner_id],
                    SubTypeId = (int)item[sub_type_id]
                }).ToList();

                LogHelper.Instance.Log("TicketsContext.GetImageInfo view complete.  Rows: {0}", result.Count);
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetImageInfo", ex);
                return null;
            }
        }

        #endregion

        #region Joined Event Views

        /// <summary>
        /// Turns the top 80 into ordered event ids in three stages. It sorts by the chosen key,
        /// then keeps items that match the date window and the filter. For date-based sorts it then
        /// moves open-ended and void events into every fourth slot. The filter is all, toppicks or
        /// a category number; the sort is soonest, thisweekend, nextweek, justadded or az. Matching
        /// is exact and case-sensitive, and any exception is logged and gives null.
        /// </summary>
        private List<long> GetBrowseEvents(List<Top80> top80, string browseFilter, string sort)
        {
            LogHelper.Instance.Log("TicketsContext.GetBrowseEvents({0},{1}) view", browseFilter, sort);
            try
            {
                var result = new List<long>();
                const string All = "all";
                const string ThisWeekend = "thisweekend";
                const string NextWeek = "nextweek";
                const string TopPicks = "toppicks";
                const string Soonest = "soonest";
                const string JustAdded = "justadded";
                const string AZ = "az";

                // A null or empty choice falls back to all events, soonest first.
                if (string.IsNullOrEmpty(browseFilter)) browseFilter = All;
                if (string.IsNullOrEmpty(sort)) sort = Soonest;

                var isAll = browseFilter == All;
                var isTopPicks = browseFilter == TopPicks;
                var isCategory = false;
                var category = -1;
                // Any filter other than all or toppicks is parsed as a category number. Example:
                // "3" keeps events whose PrimaryCategoryID is 3. A value that does not parse
                // leaves isCategory false and lets no event through, which gives an empty list.
                if (!isAll && !isTopPicks)
                {
                    try
                    {
                        category = Convert.ToInt32(browseFilter);
                        isCategory = true;
                    }
                    catch { }
                }

                // thisweekend and nextweek are sort values that also restrict items to events
                // flagged for that window, and they use the default ordering. An unrecognised sort
                // also uses the default ordering, but with no window and no spreading.
                var sortIsThisWeekend = sort == ThisWeekend;
                var sortIsNextWeek = sort == NextWeek;
                var isSoonest = sort == Soonest;
                var isJustAdded = sort == JustAdded;
                var isAZ = sort == AZ;

                // Sorting reassigns the local variable to a new list, so Top80Events keeps its
                // order. Name ties compare lower-cased sort names, with null treated as empty.
                if (isJustAdded)
                {
                    top80 = top80.OrderBy(item => item.justadded_rb_onsale_utc)
                        .ThenBy(item => item.soonest_productionenddatetime_utc)
                        .ThenBy(item => (item.EventProductions.Event.SortName ?? string.Empty).ToLower()).ToList();
                }
                else if (isAZ)
                {
                    top80 = top80.OrderBy(item => (item.EventProductions.Event.SortName ?? string.Empty).ToLower()).ThenBy(item => item.soonest_productionenddatetime_utc).ToList();
                }
                else
                {   //Default
                    top80 = top80.OrderBy(item => item.soonest_productionenddatetime_utc)
                        .ThenBy(item => (item.EventProductions.Event.SortName ?? string.Empty).ToLower()).ToList();
                }


                //first pass to remove every type of event we're not interested in
                var filteredTop80 = new List<Top80>();
                // With no window sort every item passes the date check; otherwise only items
                // flagged this_weekend or next_week pass. Then all passes everything, toppicks
                // needs Featured == 1, and a category needs a matching PrimaryCategoryID.
                top80.ForEach(item =>
                {
                    if ((!sortIsThisWeekend && !sortIsNextWeek) || (sortIsThisWeekend && item.this_weekend) || (sortIsNextWeek && item.next_week))
                    {
                        if (isAll || (isTopPicks && item.EventProductions.Event.Featured == 1) || (isCategory && category == item.EventProductions.Event.PrimaryCategoryID))
                        {
                            filteredTop80.Add(item);
                        }
                    }
                });

                // The az sort and unrecognised sorts skip this block, so open-ended and void
                // events keep their place in the sorted list.
                if (isSoonest || sortIsThisWeekend || sortIsNextWeek || isJustAdded)
                {
                    //spread the open ended and void events through the list, one every fourth row
                    var oep = new List<Top80>();
                    // RemoveAll moves the flagged items into oep in their current sorted order
                    // before they are reordered below.
                    filteredTop80.RemoveAll(item =>
                    {
                        if (item.is_oep_or_vb)
                        {
                            oep.Add(item);
                            return true;
                        }
                        return false;
                    });

                    // Date-based sorts order these by earliest end, then latest off-sale, then
                    // name. justadded orders them by earliest on-sale, then end, then name. Only
                    // one branch matches a given sort.
                    if (isSoonest || sortIsThisWeekend || sortIsNextWeek)
                    {
                        oep = oep.OrderBy(item => item.soonest_productionenddatetime_utc)
                            .ThenBy(item => item.latest_production_rb_offsale_utc)
                            .ThenBy(item => (item.EventProductions.Event.SortName ?? string.Empty).ToLower()).ToList();
                    }

                    if (isJustAdded)
                    {
                        oep = oep.OrderBy(item => item.justadded_rb_onsale_utc)
                            .ThenBy(item => item.soonest_productionenddatetime_utc)
                            .ThenBy(item => (item.EventProductions.Event.SortName ?? string.Empty).ToLower()).ToList();
                    }

                    // Each insertion lands four positions after the last one, at indexes 3, 7, 11
                    // and so on. An index past the end is clamped, so the item is appended.
                    // Example: regular items A to J plus flagged X and Y give A B C X D E F Y G H
                    // I J. With only A and B, X is appended at 2, and Y's index of 6 exceeds the
                    // count of 3, so Y goes at 3, giving A B X Y.
                    var index = -1;
                    oep.ForEach(item =>
                    {
                        index += 4;
                        if (index > filteredTop80.Count())
                        {
                            index = filteredTop80.Count();
                        }
                        filteredTop80.Insert(index, item);
                    });
                }

                // Only the event ids are returned, in the final order.
                filteredTop80.ForEach(item => result.Add(item.EventProductions.Event.EventId));
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetBrowseEvents", ex);
                return null;
            }
        }

        /// <summary>
        /// Picks at most three ids from the top 80 sorted by soonest end, stopping as soon as three
        /// are held. It takes up to three featured events first. Then it adds one each of
        /// non-featured entertainment, theater and concert, movies for any free slots, and one
        /// sports event. Example: one featured event F, no entertainment, a theater event T and no
        /// concert give F, T and the soonest non-featured movie, if any. The result can hold fewer
        /// than three ids, or none.
        /// </summary>
        private List<long> GetCarouselEvents(List<Top80> top80)
        {
            LogHelper.Instance.Log("TicketsContext.GetCarouselEvents() view");
            try
            {
                var result = new List<long>();

                // OrderBy is stable, so events with equal end times keep their top 80 order.
                top80 = top80.OrderBy(item => item.soonest_productionenddatetime_utc).ToList();

                //first, get 3 featured events
                var feat = top80.Where(item => item.EventProductions.Event.Featured == 1).Take(3).ToList();
                feat.ForEach(item => result.Add(item.EventProductions.Event.EventId));
                if (result.Count == 3)
                {
                    return result;
                }

                //second, select from these categories
                var entertainment = top80.Where(item => item.EventProductions.Event.Featured != 1 && item.EventProductions.Event.PrimaryCategoryID == (int)Entities.PrimaryCategory.Entertainment).FirstOrDefault();
                if (entertainment != null)
                {
                    result.Add(entertainment.EventProductions.Event.EventId);
                    if (result.Count == 3)
                    {
                        return result;
                    }
                }


                var theater = top80.Where(item => item.EventProductions.Event.Featured != 1 && item.EventProductions.Event.PrimaryCategoryID == (int)Entities.PrimaryCategory.Theater).FirstOrDefault();
                if (theater != null)
                {
                    result.Add(theater.EventProductions.Event.EventId);
                    if (result.Count == 3)
                    {
                        return result;
                    }
                }

                var concert = top80.Where(item => item.EventProductions.Event.Featured != 1 && item.EventProductions.Event.PrimaryCategoryID == (int)Entities.PrimaryCategory.Concert).FirstOrDefault();
                if (concert != null)
                {
                    result.Add(concert.EventProductions.Event.EventId);
                    if (result.Count == 3)
                    {
                        return result;
                    }
                }


                //now if we have space, cram one or two movies in there
                var moviesoonest = top80.Where(item => item.EventProductions.Event.Featured != 1 && item.EventProductions.Event.PrimaryCategoryID == (int)Entities.PrimaryCategory.Movie).Take(3 - result.Count).ToList();
                // Take uses the slots still free here, between one and three. With no featured or
                // category picks, movies alone can fill all three slots.
                foreach (var item in moviesoonest)
                {
                    result.Add(item.EventProductions.Event.EventId);
                    if (result.Count == 3)
                    {
                        return result;
                    }

                }

                //third, take a sports event
                var otherSoonest = top80.Where(item => item.EventProductions.Event.Featured != 1 && item.EventProductions.Event.PrimaryCategoryID == (int)Entities.PrimaryCategory.Sports).FirstOrDefault();
                // This step is reached only when the earlier steps left a slot free.
                if (otherSoonest != null)
                {
                    result.Add(otherSoonest.EventProductions.Event.EventId);
                    if (result.Count == 3)
                    {
                        return result;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetCarouselEvents", ex);
                return null;
            }
        }
        /// <summary>
        /// Builds the EventToProductions table, with one row per top 80 event in top 80 order,
        /// keyed by the event id as a string. ColumnNames lists Key plus ten data columns while
        /// each row holds only the ten values, which matches GetColumnDictionary's skipping of Key.
        /// production_ids holds a List&lt;long&gt; of the event's remaining productions. A failure
        /// is logged and rethrown, so RefreshViews stops before building the browse and carousel
        /// lists.
        /// </summary>
        private ITicketDataTable GetEventsToProductions(List<Top80> top80)
        {
            var dataTable = new Brarito.TicketServices.Proxy.TicketDataTable()
            {
                Data = new Dictionary<string, object[]>(),
                DataList = new List<object[]>(),
                TableName = "EventToProductions"
            };

            LogHelper.Instance.Log("TicketsContext.GetEventsToProductions view");
            try
            {
                dataTable.ColumnNames = new List<string>() 
                        {       
                            "Key", //Key is reserved for Key data used by the grid
                            "event_id", 
                            "production_ids",  
                            "soonest_production_not_expiring_in_2_hours",
                            "soonest_productionenddatetime_utc",
                            "justadded_rb_onsale_utc",
                            "latest_production_rb_offsale_utc",
                            "this_weekend",
                            "next_week",
                            "is_open_ended",
                            "is_oep_or_vb"
                        };

                top80.ForEach(item =>
                {
                    var dataRow = new object[10];
                    // Data gives lookup by event id string and DataList keeps insertion order.
                    // Both refer to the same row array, so filling it after adding updates both.
                    dataTable.Data[item.EventProductions.Event.EventId.ToString()] = dataRow;
                    dataTable.DataList.Add(dataRow);

                    dataRow[0/*event_id*/] = item.EventProductions.Event.EventId;
                    dataRow[1/*production_ids*/] = item.EventProductions.Productions.Select(p => p.ProductionId).ToList();
                    dataRow[2/*soonest_production_not_expiring_in_2_hours*/] = item.soonest_production_not_expiring_in_2_hours;
                    dataRow[3/*soonest_productionenddatetime_utc*/] = item.soonest_productionenddatetime_utc;
                    dataRow[4/*justadded_rb_onsale_utc*/] = item.justadded_rb_onsale_utc;
                    dataRow[5/*latest_production_rb_offsale_utc*/] = item.latest_production_rb_offsale_utc;
                    dataRow[6/*this_weekend*/] = item.this_weekend;
                    dataRow[7/*next_week*/] = item.next_week;
                    dataRow[8/*is_open_ended*/] = item.is_open_ended;
                    dataRow[9/*is_oep_or_vb*/] = item.is_oep_or_vb;
                });



                LogHelper.Instance.Log("TicketsContext.GetEventsToProductions view complete.  Rows: {0}", dataTable.DataList.Count);

            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetEventsToProductions", ex);
                dataTable = null;
                throw;
            }
            return dataTable;
        }

        /// <summary>
        /// Pairs every event with every unexpired production whose PrimaryEventId matches, then
        /// groups the pairs by event object. Events with no live primary production are left out,
        /// and each entry has at least one production. The cross join makes events times
        /// productions comparisons. Errors are logged and rethrown to LoadData.
        /// </summary>
        private List<Brarito.TicketServices.Proxy.ComponentModel.EventProductionsView> GetEventProductionsView()
        {
            LogHelper.Instance.Log("TicketsContext.GetEventProductionsView building");
            try
            {
                var joined = from e in Events
                             from p in this.Productions
                             let ep = new { e = e, p = p }
                             where ep.e.EventId == ep.p.PrimaryEventId &&
                                     !ep.p.IsExpired()
                             select new { ep.e, ep.p };

                var grouped = from p in joined
                              group p by p.e into eg
                              select new { eg.Key, Productions = eg };

                var result = grouped.Select(g => new Brarito.TicketServices.Proxy.ComponentModel.EventProductionsView()
                {
                    Event = g.Key,
                    Productions = g.Productions.Select(p => p.p).ToList()
                }).ToList();


                LogHelper.Instance.Log("TicketsContext.GetEventProductionsView complete.  Rows: {0}", result.Count);

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetEventProductionsView", ex);
                throw;
            }
        }

        /// <summary>
        /// One price code joined with its type name, used to build the ProductionPriceCodes rows.
        /// </summary>
        internal class ProductionPriceCode
        {
            public long ProductionId { get; set; }
            public int PriceCodeId { get; set; } //FK to priceCodes table
            public string PriceCodeName { get; set; }
            public string PriceCodeShortNote { get; set; }
            public decimal? MinSupplierPricePerTicket { get; set; }
            public decimal? MaxSupplierPricePerTicket { get; set; }
        }

        /// <summary>
        /// Per-event summary built by GetTop80. Its property names match the EventToProductions
        /// columns they are copied into.
        /// </summary>
        internal class Top80
        {
            public Brarito.TicketServices.Proxy.ComponentModel.EventProductionsView EventProductions { get; set; }
            /// <summary>
            /// Holds a production id, not a time; GetTop80 shows how it is chosen.
            /// </summary>
            public long soonest_production_not_expiring_in_2_hours { get; set; }
            public DateTime soonest_productionenddatetime_utc { get; set; }
            public DateTime justadded_rb_onsale_utc { get; set; }
            public DateTime latest_production_rb_offsale_utc { get; set; }
            public bool this_weekend { get; set; }
            public bool next_week { get; set; }
            public bool is_open_ended { get; set; }
            public bool is_oep_or_vb { get; set; }
        }

        /// <summary>
        /// price_code_id is unboxed as long here but as int in GetPriceCodes. The join in
        /// GetProductionPriceCodes widens the int side to long so the keys compare.
        /// </summary>
        private List<Brarito.TicketServices.Proxy.ComponentModel.PriceCodeType> GetPriceCodeTypes(ITicketDataTable priceCodeTypes)
        {
            LogHelper.Instance.Log("TicketsContext.GetPriceCodeTypes view");
            try
            {

                var columns = new List<string>(priceCodeTypes.ColumnNames).ToList();
                var cols = GetColumnDictionary(columns);

                var result = priceCodeTypes.DataList.Select(item => new Brarito.TicketServices.Proxy.ComponentModel.PriceCodeType()
                {
                    PriceCodeId = (long)item[cols["price_code_id"]],
                    PriceCodeName = (string)item[cols["price_code_name"]]
                }).ToList();

                LogHelper.Instance.Log("TicketsContext GetPriceCodeTypes view complete.  Rows: {0}", result.Count);
                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetPriceCodeTypes", ex);
                return null;
            }
        }



        /// <summary>
        /// A null short note becomes empty; prices stay nullable. Unlike the other converters, it
        /// logs no row count.
        /// </summary>
        private List<Brarito.TicketServices.Proxy.ComponentModel.PriceCode> GetPriceCodes(ITicketDataTable priceCodes)
        {
            LogHelper.Instance.Log("TicketsContext.GetPriceCodes view");
            try
            {
                var columns = new List<string>(priceCodes.ColumnNames).ToList();
                var dict = GetColumnDictionary(columns);

                var production_id = dict["production_id"];
                var price_code_id = dict["price_code_id"];
                var price_code_short_note = dict["price_code_short_note"];
                var min_supplier_price_per_ticket = dict["min_supplier_price_per_ticket"];
                var max_supplier_price_per_ticket = dict["max_supplier_price_per_ticket"];

                var result = priceCodes.DataList.Select(item => new Brarito.TicketServices.Proxy.ComponentModel.PriceCode()
                {
                    ProductionId = (long)item[production_id],
                    PriceCodeId = (int)item[price_code_id],
                    PriceCodeShortNote = item[price_code_short_note] == null ? string.Empty : (string)item[price_code_short_note],
                    MinSupplierPricePerTicket  = (decimal?)item[min_supplier_price_per_ticket],
                    MaxSupplierPricePerTicket = (decimal?)item[max_supplier_price_per_ticket]
                }).ToList();

                return result;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetPriceCodes", ex);
                return null;
            }
        }
        /// <summary>
        /// Builds ProductionPriceCodes with one row per production id, keyed by the id as a string;
        /// its second slot lists dictionaries describing the price codes. Productions with price
        /// codes come first in join order, then a default row for each remaining production.
        /// Example: production 5 with codes 1 and 2 gets [5, [code 1, code 2]]. Production 6 with
        /// no codes gets the first price code type with production 6's own price range. Errors are
        /// logged and rethrown, ending LoadData.
        /// </summary>
        private ITicketDataTable GetProductionPriceCodes()
        {
            var dataTable = new Brarito.TicketServices.Proxy.TicketDataTable()
            {
                Data = new Dictionary<string, object[]>(),
                DataList = new List<object[]>(),
                TableName = "ProductionPriceCodes"
            };

            LogHelper.Instance.Log("TicketsContext.GetProductionPriceCodes view");
            try
            {
                dataTable.ColumnNames = new List<string>() 
                        {   "Key", //Key is reserved for Key data used by the grid
                            "production_id", 
                            "price_codes"
                        };


                // This is an inner join, so a price code whose id has no matching type gets no
                // entry.
                var joined = PriceCodes.Join(PriceCodeTypes, 
                    pc => (long)pc.PriceCodeId,
                    pct => pct.PriceCodeId,
                    (pc, pct) => new ProductionPriceCode() { 
                        ProductionId = pc.ProductionId, 
                        PriceCodeId = pc.PriceCodeId, 
                        PriceCodeName = pct.PriceCodeName, 
                        PriceCodeShortNote = pc.PriceCodeShortNote, 
                        MinSupplierPricePerTicket = pc.MinSupplierPricePerTicket, 
                        MaxSupplierPricePerTicket = pc.MaxSupplierPricePerTicket
                    }).ToList();

                joined.ForEach(item =>
                    {
                        var pc = new Dictionary<string, object>()
                        {
                            {"ProductionId", item.ProductionId },
                            {"PriceCodeId", item.PriceCodeId},
                            {"PriceCodeName", item.PriceCodeName},
                            {"PriceCodeShortNote", item.PriceCodeShortNote},
                            {"MinSupplierPricePerTicket", item.MinSupplierPricePerTicket},
                            {"MaxSupplierPricePerTicket", item.MaxSupplierPricePerTicket},
                        };

                        // A second code for the same production reuses the row already in Data, so
                        // that row collects all of the production's codes.
                        var dataRow = new object[2]; //one row per production_id
                        if (dataTable.Data.ContainsKey(item.ProductionId.ToString()))
                        {
                            dataRow = dataTable.Data[item.ProductionId.ToString()];
                        }
                        else
                        {
                            dataTable.Data[item.ProductionId.ToString()] = dataRow;
                            dataTable.DataList.Add(dataRow);

                            dataRow[0/*production_id*/] = item.ProductionId;
                            dataRow[1/*price_codes*/] = new List<Dictionary<string, object>>();
                        }

                        // The list is changed in place, so the row already sees the addition.
                        var existing = ((List<Dictionary<string, object>>)dataRow[1]);
                        existing.Add(pc);

                        dataRow[1/*price_codes*/] = existing;
                    });

                // A production with no joined price code still gets a row. Its single entry takes
                // the first price code type's id and name plus the production's own price range.
                // PriceCodeTypes must therefore hold at least one item whenever such a production
                // exists, or indexing it throws.
                Productions.ForEach(item =>
                    {
                        if (!dataTable.Data.ContainsKey(item.ProductionId.ToString()))
                        {
                            var dataRow = new object[2];
                            dataTable.Data[item.ProductionId.ToString()] = dataRow;
                            dataTable.DataList.Add(dataRow);

                            dataRow[0/*production_id*/] = item.ProductionId;
                            dataRow[1/*price_codes*/] = new List<Dictionary<string, object>>();

                            var pc = new Dictionary<string, object>()
                            {
                                {"ProductionId", item.ProductionId},
                                {"PriceCodeId", PriceCodeTypes[0].PriceCodeId},
                                {"PriceCodeName", PriceCodeTypes[0].PriceCodeName},
                                {"PriceCodeShortNote", string.Empty},
                                {"MinSupplierPricePerTicket", item.MinSupplierPrice},
                                {"MaxSupplierPricePerTicket", item.MaxSupplierPrice},
                            };

                            ((List<Dictionary<string, object>>)dataRow[1]).Add(pc);
                        }
                    });

                  

                LogHelper.Instance.Log("TicketsContext.GetProductionPriceCodes view complete.  Rows: {0}", dataTable.DataList.Count);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Log("Exception in TicketsContext.GetProductionPriceCodes", ex);
                dataTable = null;
                throw;
            }

            return dataTable;
        }
        #endregion

        /// <summary>
        /// Prunes EventProductionsView in place. Productions whose id is on the excluded list, or
        /// that now report expired, are removed from every event, and events left with no
        /// productions are removed too. LoadData builds the view once, so each call can only remove
        /// entries. Contains and Remove match here because both removal lists are drawn from the
        /// view's own production objects.
        /// </summary>
        private void CleanEventProductionsView()
        {
            // The exclusion list is fetched on each call rather than kept from load time.
            var exclusions = ExcludedProductions.Instance.GetList();

            var excluded = (from ep in EventProductionsView
                           from p in ep.Productions
                           from pid in exclusions
                           where p.ProductionId == pid
                           select p).ToList();

            var expired = (from ep in EventProductionsView
                           from p in ep.Productions
                           where p.IsExpired()
                           select p).ToList();


            // Union keeps a production that is both excluded and expired only once.
            var excludeExpired = excluded.Union(expired).ToList();

            if (excludeExpired.Count == 0) return;

            this.EventProductionsView.ForEach(ep =>
                excludeExpired.ForEach(e =>
                    {
                        // A removed production id is logged once for each view entry that held it.
                        if (ep.Productions.Contains(e))
                        {
                            ep.Productions.Remove(e);
                            LogHelper.Instance.Log("TicketsContent.CleanEventProductionView.  Removing excluded production_id={0}", e.ProductionId);
                        }
                    }
                )
            );

            // Emptied events are collected first and removed afterwards, so the view list is not
            // changed while a query over it is being enumerated.
            var emptyEvents = (from ep in EventProductionsView where ep.Productions.Count == 0 select ep).ToList();

            emptyEvents.ForEach(r =>
                {
                    if (this.EventProductionsView.Contains(r))
                    {
                        this.EventProductionsView.Remove(r);
                        LogHelper.Instance.Log("TicketsContent.CleanEventProductionView.  Removing excluded event_id={0} that no longer has productions", r.Event.EventId);
                    }
                });
        }

        /// <summary>
        /// Summarises each view entry: soonest end time with a missing end counted as
        /// DateTime.MaxValue, earliest on-sale time and latest off-sale time. It also records
        /// whether any production falls this weekend or next week, whether any has no local end
        /// time, and whether any is an open-ended or void production type. Every entry has at least
        /// one production after the cleanup, as the unseeded Aggregate, Min and Max require.
        /// </summary>
        private List<Top80> GetTop80()
        {
            // The production id starts from the first production. A later production replaces the
            // pick only if it has no end time or ends more than two hours before the current pick.
            // Example: A at 10:00, B at 11:00 and C at 13:00 give A. B at 11:00 then A at 10:00
            // give B, since 12:00 is not before 11:00. Once the pick has no end time, only another
            // production with no end time replaces it.
            var results = EventProductionsView.Select(ev => new Top80()
            {
                EventProductions = ev,
                soonest_production_not_expiring_in_2_hours = ev.Productions.Aggregate((currmin, p) => ((currmin != null && p.ProductionEndDateTimeUTC == null) || p.ProductionEndDateTimeUTC.Value.AddHours(2) < currmin.ProductionEndDateTimeUTC) ? p : currmin).ProductionId,
                soonest_productionenddatetime_utc = ev.Productions.Min(p => p.ProductionEndDateTimeUTC != null ? p.ProductionEndDateTimeUTC.Value : DateTime.MaxValue),
                justadded_rb_onsale_utc = ev.Productions.Min(p => p.RBOnSaleDateTimeUTC),
                latest_production_rb_offsale_utc = ev.Productions.Max(p => p.RBOffSaleDateTimeUTC),
                this_weekend = ev.Productions.Any(p => p.IsThisWeekend()),
                next_week = ev.Productions.Any(p => p.IsNextWeek()),
                is_open_ended = ev.Productions.Any(p => p.ProductionEndDateTimeLocal == null),
                is_oep_or_vb = ev.Productions.Any(p => p.ProductionTypeId == (int)Entities.ProductionType.OpenEnded || p.ProductionTypeId == (int)Entities.ProductionType.VoidProd)

            }).ToList();

            // Open-ended events sort first because descending order puts true before false; then
            // come soonest end and lower-cased name. With more than 80 events, Take(80) therefore
            // keeps open-ended events ahead of dated ones.
            return results.OrderByDescending(item => item.is_open_ended).ThenBy(item => item.soonest_productionenddatetime_utc)
                .ThenBy(item => (item.EventProductions.Event.SortName ?? string.Empty).ToLower()).Take(80).ToList();
        }

        #region Helpers and Converters
        /// <summary>
        /// Creates a dictionary to make looking up column indexes easier
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        private Dictionary<string, int> GetColumnDictionary(List<string> columns)
        {
            // Numbers the columns in order, skipping any named Key, so each index is the position
            // of that column's value in a row array. Example: Key, event_id, production_ids gives
            // event_id 0 and production_ids 1. A repeated name keeps its last index.
            var dict = new Dictionary<string, int>();
            var i = 0;
            columns.Where(c=> c != "Key").ForEach(c => dict[c] = i++);
            return dict;
        }

        /// <summary>
        /// Null outside the span between OpenData and CloseData.
        /// </summary>
        private DatabaseCache DB { get { return _profileDatabaseCache; } }
        #endregion
    }
}
