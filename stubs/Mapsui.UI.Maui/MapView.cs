// Stand-in for Mapsui.UI.Maui's MapView: a MAUI view holding its map, with the properties the
// pages set and the Info event a tap on a feature raises. Nothing is drawn.
using Mapsui.Layers;

namespace Mapsui
{
    public class MapInfoEventArgs : EventArgs
    {
        public MapInfo MapInfo { get; init; }
    }
}

namespace Mapsui.UI.Maui
{
    public readonly record struct Position(double Latitude, double Longitude);

    public class MapView : Microsoft.Maui.Controls.ContentView
    {
        private Map _map = new();
        private bool _shown;

        public Map Map
        {
            get => _map;
            set
            {
                _map = value;
                _shown = false;
            }
        }

        public Navigator Navigator => Map.Navigator;

        public bool IsMyLocationButtonVisible { get; set; } = true;
        public bool IsNorthingButtonVisible { get; set; } = true;
        public bool PanLock { get; set; }
        public bool RotationLock { get; set; }

        public event EventHandler<MapInfoEventArgs> Info;

        /// <summary>The features of the layers that answer taps.</summary>
        public IEnumerable<(ILayer Layer, IFeature Feature)> InfoFeatures =>
            Map.Layers.Where(l => l.IsMapInfoLayer).SelectMany(l => l.GetFeatures().Select(f => (l, f)));

        /// <summary>The map comes on screen: once its size is known it goes to its home view.</summary>
        public void Show()
        {
            if (_shown)
                return;
            _shown = true;
            Map.Home?.Invoke(Map.Navigator);
        }

        /// <summary>
        /// A tap on a feature (null: on an empty spot) raises Info with the tapped world position;
        /// as on a phone, the finger lands a few pixels beside the pin's centre.
        /// </summary>
        public void Tap(ILayer layer, IFeature feature)
        {
            var centre = feature?.Extent.Centroid;
            var position = centre == null ? null : new MPoint(centre.X + 6 * Map.Navigator.Resolution, centre.Y);
            Info?.Invoke(this, new MapInfoEventArgs { MapInfo = new MapInfo { Feature = feature, Layer = layer, WorldPosition = position } });
        }
    }
}
