using Elbenor.Helper;
using Mapsui;

namespace Elbenor.Controller
{
    /// <summary>
    /// Map points of the locations the app has stored.
    /// </summary>
    public interface ILocationRepository
    {
        /// <summary>
        /// One point a location, carrying its LocationId as "Id".
        /// </summary>
        List<IFeature> GetPoints();
    }

    public class LocationRepository : ILocationRepository
    {
        private readonly DataController _dataController;

        public LocationRepository(DataController dataController)
        {
            _dataController = dataController;
        }

        public List<IFeature> GetPoints()
        {
            // Pages ask from the main thread, so the query runs on the pool and cannot wait on it.
            var locations = Task.Run(() => _dataController.GetLocations()).GetAwaiter().GetResult();
            return locations.Select(location =>
            {
                var point = MapHelper.CreateMarker(location);
                point["Id"] = location.LocationId;
                return (IFeature)point;
            }).ToList();
        }
    }
}
