using System.Collections.Generic;

namespace Brarito.TicketServices.Proxy.ComponentModel
{
    /// <summary>
    /// This interface defines contract for exclude productions.
    /// </summary>
    internal interface IExcludeProductions
    {
        /// <summary>
        /// Gets the list of productions in the exclude productions.
        /// </summary>
        List<long> GetList();

        /// <summary>
        /// Removes all productions not found in the list
        /// </summary>
        void RemoveIfNotIn(List<long> list);

        /// <summary>
        /// Removes all productions from the exclude productions list.
        /// </summary>
        void RemoveAll();

        /// <summary>
        /// Removes a single entry from the exclude list.
        /// </summary>
        /// <param name="production_id">the production to remove</param>
        void Remove(long production_id);

        /// <summary>
        /// Adds a single entry to the exclude list.
        /// </summary>
        /// <param name="production_id">the production to add</param>
        void Add(long production_id);
    }
}
