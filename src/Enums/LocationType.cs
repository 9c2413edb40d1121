/*
 * Integer-backed categories of a location, with Other as a catch-all.
 */
namespace Elbenor.Enums
{
    public enum LocationType : int
    {
        PlaceOfInterest = 0,
        Accomodation = 1,
        Other = 2
    }
}
