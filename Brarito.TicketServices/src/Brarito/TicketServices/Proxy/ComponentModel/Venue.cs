/*
 * Carries the data of one catalogue venue: its id, name, address, contact details, time zone and
 * accessibility and parking notes. The enum beside it holds the numeric kinds of entry an image
 * may belong to.
 */
namespace Brarito.TicketServices.Proxy.ComponentModel
{
    internal class Venue
    {
        public long VenueId { get; set; }

        public string VenueName { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string CityName { get; set; }

        public string Region { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }

        public string LongNote { get; set; }

        public string TimeZoneName { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsADAFacility { get; set; }

        public string AccesibilityInformation { get; set; }

        public string ParkingInformation { get; set; }
    }

    /// <summary>
    /// The owner_type_id of an ImageInfo row: what kind of catalogue entry the image belongs to.
    /// </summary>
    internal enum ImageInfoType
    {
        /// <summary>
        /// The numbering starts at 1, so default(ImageInfoType), which is 0, matches no member.
        /// </summary>
        Event = 1,
        Production = 2,
        Venue = 3
    }
}
