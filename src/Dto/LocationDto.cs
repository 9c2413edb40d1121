/*
 * Place with its address, contact details, location type and decimal coordinates.
 */
using Elbenor.Enums;
using Mapsui.UI.Maui;

namespace Elbenor.Dto
{
    public class LocationDto
    {
        public int LocationId { get; set; }
        public string? Name { get; set; }
        public LocationType LocationType { get; set; }
        public string? Description { get; set; }
        public string? Street { get; set; }
        public string? PostalCode { get; set; }
        public string? City { get; set; }
        public string? Phone { get; set; }
        public string? Website { get; set; }
        public string? ContactPerson { get; set; }
        public decimal Longitude { get; set; }
        public decimal Latitude { get; set; }

        /// <summary>
        /// Builds a new Mapsui Position on each read, latitude first, then longitude, with both
        /// cast from decimal to double; for example, 52.5 and 13.4 give Position(52.5, 13.4).
        /// </summary>
        public Position AsPosition => new((double)Latitude, (double)Longitude);

    }
}
