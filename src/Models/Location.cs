/*
 * Stored place with address parts and decimal coordinates, plus unsaved helpers that build a
 * Mapsui position and a one-line address.
 */
using Mapsui.UI.Maui;

namespace Elbenor.Models;

public class Location
{
    [PrimaryKey]
    public int LocationId { get; set; }
    public string Name { get; set; }
    public Enums.LocationType LocationType { get; set; }
    public string? Description { get; set; }
    public string Street { get; set; }
    public string PostalCode { get; set; }
    public string City { get; set; }
    public string? Phone { get; set; }
    public string? Website { get; set; }
    public string? ContactPerson { get; set; }
    public decimal Longitude { get; set; }
    public decimal Latitude { get; set; }
    public DateTime LastChange { get; set; }

    /// <summary>
    /// Position takes latitude first, the reverse of the lon/lat order used when map markers are
    /// built.
    /// </summary>
    [Ignore]
    public Position AsPosition => new Position((double)Latitude, (double)Longitude);

    [Ignore]
    public string? Address => GetAddress();

    /// <summary>
    /// The address starts with Name and adds only the non-empty parts.
    /// </summary>
    public string GetAddress()
    {
        var address = Name;

        if (!string.IsNullOrEmpty(Street))
        {
            address = address + ", " + Street;
        }

        // A postal code and city are joined by a space, while a lone code or lone city follows a
        // comma; name N, street S, code P and city C give "N, S, P C", and without the code "N, S,
        // C".
        if (!string.IsNullOrEmpty(PostalCode))
        {
            address = address + ", " + PostalCode;

            if (!string.IsNullOrEmpty(City))
            {
                address = address + " " + City;
            }
        }
        else if (!string.IsNullOrEmpty(City))
        {
            address = address + ", " + City;
        }

        return address;
    }
}
