/*
 * Prepares data for a Mapsui map. An embedded image resource is registered as a bitmap ID that
 * styles can refer to. A location, taken from either the stored model or the DTO, becomes a point
 * feature in spherical Mercator that carries name, description, an address line and, where
 * present, phone and website.
 */
using System.Reflection;
using Elbenor.Dto;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.Styles;

namespace Elbenor.Helper;

public class MapHelper
{
    public static int LoadBitmap(string bitmapPath)
    {
        // Attention: on UWP and iOS never 'using' must be used for the stream!
        var streamBitmap = typeof(MapHelper).GetTypeInfo().Assembly.GetManifestResourceStream(bitmapPath);
        // A resource missing from this assembly's manifest yields 0 instead of a registered bitmap
        // ID.
        if (streamBitmap != null)
            return BitmapRegistry.Instance.Register(streamBitmap);
        return 0;
    }

    public static PointFeature CreateMarker(Models.Location location)
    {
        // Longitude is passed first because FromLonLat takes lon, lat; the decimal coordinates are
        // cast to double for the projection.
        var marker = new PointFeature(SphericalMercator.FromLonLat((double)location.Longitude, (double)location.Latitude).ToMPoint());
        
        marker["Name"] = location.Name;
        marker["Description"] = location.Description;
        // With street S, postal code P and city C the value is "S, P C"; without a street it is
        // just "P C".
        marker["Address"] = string.IsNullOrEmpty(location.Street) ? $"{location.PostalCode} {location.City}" : $"{location.Street}, {location.PostalCode} {location.City}";

        // Phone and website keys are set only when non-empty, so anything reading the feature must
        // allow them to be absent.
        if(!string.IsNullOrEmpty(location.Phone))
            marker["Phone"] = location.Phone;

        if (!string.IsNullOrEmpty(location.Website))
            marker["Website"] = location.Website;

        return marker;
    }

    /// <summary>
    /// Fills the same feature keys as the model overload, using the DTO's fields.
    /// </summary>
    public static PointFeature CreateMarker(LocationDto location)
    {
        var marker = new PointFeature(SphericalMercator.FromLonLat((double)location.Longitude, (double)location.Latitude).ToMPoint());

        marker["Name"] = location.Name;
        marker["Description"] = location.Description;
        marker["Address"] = string.IsNullOrEmpty(location.Street) ? $"{location.PostalCode} {location.City}" : $"{location.Street}, {location.PostalCode} {location.City}";

        if (!string.IsNullOrEmpty(location.Phone))
            marker["Phone"] = location.Phone;

        if (!string.IsNullOrEmpty(location.Website))
            marker["Website"] = location.Website;

        return marker;
    }
}
