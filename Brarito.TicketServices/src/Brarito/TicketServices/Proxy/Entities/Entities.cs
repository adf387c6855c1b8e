namespace Brarito.TicketServices.Proxy.Entities
{
    /// <summary>
    /// The primary_category_id of an event, as the catalogue's Categories table lists them.
    /// </summary>
    internal enum PrimaryCategory
    {
        Concert = 1,
        Sports = 2,
        Theater = 3,
        Entertainment = 4,
        Movie = 5
    }

    /// <summary>
    /// The production_type_id of a production; other ids are plain dated productions.
    /// </summary>
    internal enum ProductionType
    {
        OpenEnded = 2,
        VoidProd = 3
    }
}
