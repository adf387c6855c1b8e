using System.Collections.Generic;

namespace Brarito.TicketServices.Proxy.ComponentModel
{
    /// <summary>
    /// This interface defines contract for ticket data tables.
    /// </summary>
    internal interface ITicketDataTable
    {
        /// <summary>
        /// Gets or sets the table name.
        /// </summary>
        string TableName { get; set; }

        /// <summary>
        /// Gets or sets the column names.
        /// </summary>
        IEnumerable<string> ColumnNames { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        Dictionary<string, object[]> Data { get; set; }

        /// <summary>
        /// Gets or sets the data as a list.
        /// </summary>
        List<object[]> DataList { get; set; }

        /// <summary>
        /// Merges the passed in table with this table
        /// </summary>
        /// <remarks>If the passed table has new columns, those columns
        /// are not merged.</remarks>
        void Add(ITicketDataTable ticketDataTable);
    }
}
