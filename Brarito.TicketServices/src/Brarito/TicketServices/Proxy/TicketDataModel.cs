/*
 * Defines the data shapes the ticket-service proxy works with: a keyed table that can merge in
 * other tables, plain records for events, productions, price codes, images and kiosk links, and an
 * attribute that maps response-code strings to fields of a type. The table keeps the same rows in
 * a dictionary for lookups and in a list for order, and only its Add method keeps the two in step.
 * Production adds checks that place a production in this weekend, in next week, or past its
 * off-sale time. The attribute is found by reflection: a type's fields are scanned and the value
 * of the first field whose attribute matches a code is returned.
 */
using Brarito.Core;
using Brarito.TicketServices.Proxy.ComponentModel;
using System;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;

namespace Brarito.TicketServices.Proxy
{
    internal class TicketDataTable : ITicketDataTable
    {
        public string TableName { get; set; }

        public System.Collections.Generic.IEnumerable<string> ColumnNames { get; set; }

        public System.Collections.Generic.Dictionary<string, object[]> Data { get; set; }

        /// <summary>
        /// Holds the same row arrays as Data, in the order they were added; setting Data or
        /// DataList directly can leave them out of step.
        /// </summary>
        public System.Collections.Generic.List<object[]> DataList { get; set; }

        /// <summary>
        /// Both Data and DataList must be set before calling, or a NullReferenceException is
        /// thrown; rows of the incoming table are copied by key.
        /// </summary>
        public void Add(ITicketDataTable ticketDataTable)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, object[]> keyValuePair in ticketDataTable.Data)
            {
                // On a duplicate key the existing row wins: merging {"a": x} into a table already
                // holding {"a": y} keeps y and leaves DataList unchanged.
                if (!this.Data.ContainsKey(keyValuePair.Key))
                {
                    this.Data[keyValuePair.Key] = keyValuePair.Value;
                    this.DataList.Add(keyValuePair.Value);
                }
            }
        }
    }
}

namespace Brarito.TicketServices.Proxy.ComponentModel
{
    internal class Event
    {
        public long EventId { get; set; }

        public string EventName { get; set; }

        public string ShortNote { get; set; }

        public string LongNote { get; set; }

        public int PrimaryCategoryID { get; set; }

        public decimal? MaxSupplierPrice { get; set; }

        public decimal? MinSupplierPrice { get; set; }

        public string SortName { get; set; }

        public int Featured { get; set; }
    }

    internal class EventProductionsView
    {
        public Event Event { get; set; }

        public System.Collections.Generic.List<Production> Productions { get; set; }
    }

    internal class ImageInfo
    {
        public string Hash { get; set; }

        public string ImageUrl { get; set; }

        public int OwnerTypeId { get; set; }

        public long OwnerId { get; set; }

        public int SubTypeId { get; set; }
    }

    internal class KioskProduction
    {
        public long KioskId { get; set; }

        public long ProductionId { get; set; }
    }

    internal class PriceCode
    {
        public long ProductionId { get; set; }

        public int PriceCodeId { get; set; }

        public string PriceCodeShortNote { get; set; }

        public decimal? MinSupplierPricePerTicket { get; set; }

        public decimal? MaxSupplierPricePerTicket { get; set; }
    }

    internal class PriceCodeType
    {
        public long PriceCodeId { get; set; }

        public string PriceCodeName { get; set; }
    }

    internal class Production
    {
        public long ProductionId { get; set; }

        public int ProductionTypeId { get; set; }

        public long PrimaryEventId { get; set; }

        public long VenueId { get; set; }

        public DateTime RBOnSaleDateTimeUTC { get; set; }

        public DateTime RBOffSaleDateTimeUTC { get; set; }

        public short ContentRatingTypeId { get; set; }

        public bool? HasGATicketGroups { get; set; }

        public decimal? MinSupplierPrice { get; set; }

        public decimal? MaxSupplierPrice { get; set; }

        public short? TicketLimitPerOrder { get; set; }

        public long? SecondaryEventId { get; set; }

        public string ShortNote { get; set; }

        public DateTime? ProductionStartDateTimeLocal { get; set; }

        public DateTime? ProductionEndDateTimeLocal { get; set; }

        public DateTime? ProductionStartDateTimeUTC { get; set; }

        public DateTime? ProductionEndDateTimeUTC { get; set; }

        /// <summary>
        /// Returns true when the production falls between midnight on this week's Friday and
        /// 23:59:59 on the following Sunday.
        /// </summary>
        public bool IsThisWeekend()
        {
            DateTime dateTimeFriday = DateTime.Today;

            // Sunday is 0 and Saturday is 6: Wednesday adds 5-3=2, Saturday adds -1, and Sunday
            // adds -2, so each day resolves to the Friday of its Monday-to-Sunday week.
            dateTimeFriday = dateTimeFriday.AddDays(dateTimeFriday.DayOfWeek == DayOfWeek.Sunday ? -2 : (5 - (int)dateTimeFriday.DayOfWeek));
            DateTime theWeekEndBegin = new DateTime(dateTimeFriday.Year, dateTimeFriday.Month, dateTimeFriday.Day, 23, 59, 59);
            // Friday 23:59:59 plus two days gives Sunday 23:59:59, the end of the window.
            DateTime theWeekEndFin = theWeekEndBegin.AddDays(2);


            // Comparisons with a null end date are false, so a production without an end date only
            // matches through the last clause, which counts it as this weekend.
            if
            (
                (ProductionEndDateTimeLocal >= dateTimeFriday && ProductionEndDateTimeLocal <= theWeekEndFin)
                ||
                ((ProductionStartDateTimeLocal >= dateTimeFriday && ProductionEndDateTimeLocal <= theWeekEndFin))
                ||
                (ProductionEndDateTimeLocal == null)
            )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the production falls between midnight on next Monday and 23:59:59 on
        /// the Sunday after it, using the same three tests as IsThisWeekend.
        /// </summary>
        public bool IsNextWeek()
        {
            DateTime dateTimeMonday = DateTime.Today;

            // The day moves forward by 8 minus its number: Monday adds 7, Wednesday adds 5, and
            // Saturday adds 2, while Sunday adds 1, so the result is always the coming Monday.
            dateTimeMonday = dateTimeMonday.AddDays(dateTimeMonday.DayOfWeek == DayOfWeek.Sunday ? 1 : (7 - ((int)dateTimeMonday.DayOfWeek - 1)));
            DateTime nextWeekBegin = new DateTime(dateTimeMonday.Year, dateTimeMonday.Month, dateTimeMonday.Day, 23, 59, 59);
            DateTime nextWeekFin = nextWeekBegin.AddDays(6);

            if
            (
                (ProductionEndDateTimeLocal >= dateTimeMonday && ProductionEndDateTimeLocal <= nextWeekFin)
                ||
                ((ProductionStartDateTimeLocal >= dateTimeMonday && ProductionEndDateTimeLocal <= nextWeekFin))
                ||
                (ProductionEndDateTimeLocal == null)
            )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the off-sale time against the current UTC time, so a production is expired from
        /// the exact moment it goes off sale.
        /// </summary>
        public bool IsExpired()
        {
            return RBOffSaleDateTimeUTC <= DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Several codes may be placed on one field, including a "*" entry that matches any code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    internal class ResponseCodeAttribute : Attribute
    {
        /// <summary>
        /// Returns the value of the first field whose attribute matches the code, or null when no
        /// field matches; GetValue(null) reads the field as static, as it is for enum members.
        /// </summary>
        public static object GetFieldsForResponseCode(Type type, string code)
        {
            // handle nullable message enumeration values
            Type valueType = ConversionHelper.GetNullableTypeIfWrapped(type);

            // get the actual enumerator values
            System.Reflection.FieldInfo[] fields = valueType.GetFields();

            // iterate over enumerator values
            foreach (System.Reflection.FieldInfo current in fields)
            {
                // check for response code
                if (GetResponseCodes(current, code) != null)
                {
                    // return the message value for the specified code
                    return current.GetValue(null);
                }
            }

            // return null
            return null;
        }

        private static ResponseCodeAttribute GetResponseCodes(System.Reflection.MemberInfo fieldInfo, string code)
        {
            ResponseCodeAttribute[] attributes = (ResponseCodeAttribute[])GetCustomAttributes(fieldInfo, typeof(ResponseCodeAttribute));
            // Case-insensitive exact matches are checked on all attributes before any wildcard, so
            // an exact code wins over "*" whatever the attribute order.
            foreach (ResponseCodeAttribute current in attributes)
            {
                if (string.Compare(current.Name, code, true) == 0)
                {
                    return current;
                }
            }
            foreach (ResponseCodeAttribute current in attributes)
            {
                if (current.Name == "*")
                {
                    return current;
                }
            }
            return null;
        }

        /// <summary>
        /// The response code this attribute matches, or "*" to match any code.
        /// </summary>
        public string Name { get; set; }
    }
}
