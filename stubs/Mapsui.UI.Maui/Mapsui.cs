// Stand-in for Mapsui and BruTile, with only the members the app calls. Maps hold their layers,
// features, styles and widgets as the pages give them; the projection to spherical Mercator is the
// real one both ways, and the navigator keeps centre and resolution over the OpenStreetMap zoom
// levels. Tiles are not drawn.
using System.Collections;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.Widgets;

namespace BruTile
{
    public interface ITileSource
    {
        string Name { get; }
        string UrlFormatter { get; }
    }
}

namespace BruTile.Predefined
{
    public enum KnownTileSource
    {
        OpenStreetMap
    }

    public static class KnownTileSources
    {
        private sealed record TileSource(string Name, string UrlFormatter) : ITileSource;

        public static ITileSource Create(KnownTileSource source = KnownTileSource.OpenStreetMap) =>
            new TileSource(source.ToString(), "https://tile.openstreetmap.org/{z}/{x}/{y}.png");
    }
}

namespace Mapsui
{
    public class MPoint
    {
        public MPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    public class MRect
    {
        public MRect(double minX, double minY, double maxX, double maxY)
        {
            MinX = Math.Min(minX, maxX);
            MinY = Math.Min(minY, maxY);
            MaxX = Math.Max(minX, maxX);
            MaxY = Math.Max(minY, maxY);
        }

        /// <summary>A margin of the same size on every side.</summary>
        public MRect(double margin) : this(margin, margin, margin, margin)
        {
        }

        /// <summary>A margin with its horizontal and vertical size.</summary>
        public MRect(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;
        public MPoint Centroid => new((MinX + MaxX) / 2, (MinY + MaxY) / 2);

        public MRect Grow(double amount) => new(MinX - amount, MinY - amount, MaxX + amount, MaxY + amount);

        public MRect Join(MRect other) => new(Math.Min(MinX, other.MinX), Math.Min(MinY, other.MinY), Math.Max(MaxX, other.MaxX), Math.Max(MaxY, other.MaxY));
    }

    public interface IFeature
    {
        object this[string key] { get; set; }
        MRect Extent { get; }
    }

    public class MapInfo
    {
        public IFeature Feature { get; init; }
        public MPoint WorldPosition { get; init; }
        public ILayer Layer { get; init; }
    }

    /// <summary>Keeps the map's centre and resolution; the resolutions are OpenStreetMap's zoom levels.</summary>
    public class Navigator
    {
        public IReadOnlyList<double> Resolutions { get; } = Enumerable.Range(0, 20).Select(z => 156543.03392804097 / Math.Pow(2, z)).ToList();

        public MPoint Center { get; private set; } = new(0, 0);
        public double Resolution { get; private set; } = 156543.03392804097;

        /// <summary>The view's size in pixels.</summary>
        public double Width { get; set; } = 1080;
        /// <summary>
        /// Unless it is set, the view size stays fixed at 1080 by 900 pixels. In Mapsui the map
        /// control sets the viewport's size from the view on screen, so ZoomToBox here fits boxes
        /// to this assumed size instead.
        /// </summary>
        public double Height { get; set; } = 900;

        public void CenterOn(MPoint center) => Center = center;

        public void ZoomTo(double resolution) => Resolution = resolution;

        public void CenterOnAndZoomTo(MPoint center, double resolution)
        {
            CenterOn(center);
            ZoomTo(resolution);
        }

        public void ZoomToBox(MRect box)
        {
            CenterOn(box.Centroid);
            ZoomTo(Math.Max(box.Width / Width, box.Height / Height));
        }

        public void ZoomIn() => ZoomTo(Resolutions.Where(r => r < Resolution * 0.999).DefaultIfEmpty(Resolution).Max());

        public void ZoomOut() => ZoomTo(Resolutions.Where(r => r > Resolution * 1.001).DefaultIfEmpty(Resolution).Min());
    }

    public class LayerCollection : IEnumerable<ILayer>
    {
        private readonly List<ILayer> _layers = new();

        public int Count => _layers.Count;

        public void Add(ILayer layer) => _layers.Add(layer);

        public bool Remove(ILayer layer) => _layers.Remove(layer);

        public void Clear() => _layers.Clear();

        public IEnumerator<ILayer> GetEnumerator() => _layers.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Map
    {
        public Mapsui.Styles.Color BackColor { get; set; }
        public List<IWidget> Widgets { get; } = new();
        public LayerCollection Layers { get; } = new();
        public Navigator Navigator { get; } = new();
        public string CRS { get; set; }

        /// <summary>Sets the view the map starts with, once its size is known.</summary>
        public Action<Navigator> Home { get; set; }
    }
}

namespace Mapsui.Extensions
{
    public static class PointExtensions
    {
        public static MPoint ToMPoint(this (double x, double y) point) => new(point.x, point.y);
    }
}

namespace Mapsui.Projections
{
    /// <summary>Longitude and latitude in degrees to and from spherical Mercator (EPSG:3857) metres.</summary>
    public static class SphericalMercator
    {
        private const double Radius = 6378137;

        public static (double x, double y) FromLonLat(double lon, double lat)
        {
            var x = lon * Math.PI / 180 * Radius;
            var y = Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360)) * Radius;
            return (x, y);
        }

        public static (double lon, double lat) ToLonLat(double x, double y)
        {
            var lon = x / Radius * 180 / Math.PI;
            var lat = (2 * Math.Atan(Math.Exp(y / Radius)) - Math.PI / 2) * 180 / Math.PI;
            return (lon, lat);
        }
    }
}

namespace Mapsui.Styles
{
    public interface IStyle
    {
    }

    public record Color(int R, int G, int B, int A);

    public record Brush(Color Color);

    public record Pen(Color Color);

    public record Offset(double X, double Y, bool IsRelative);

    public enum SymbolType
    {
        Ellipse,
        Rectangle,
        Triangle
    }

    public class SymbolStyle : IStyle
    {
        public Offset SymbolOffset { get; set; }
        public Brush Fill { get; set; }
        public Pen Outline { get; set; }
        public Pen Line { get; set; }
        public double SymbolScale { get; set; } = 1;
        public float Opacity { get; set; } = 1;
        public SymbolType SymbolType { get; set; }
        public double MaxVisible { get; set; } = double.MaxValue;
        public int BitmapId { get; set; } = -1;
    }

    /// <summary>Keeps the bitmaps that symbols name by id.</summary>
    public class BitmapRegistry
    {
        private readonly Dictionary<int, Stream> _bitmaps = new();

        public static BitmapRegistry Instance { get; } = new();

        public int Register(Stream bitmap)
        {
            lock (_bitmaps)
            {
                var id = _bitmaps.Count + 1;
                _bitmaps[id] = bitmap;
                return id;
            }
        }

        public Stream Get(int id)
        {
            lock (_bitmaps)
                return _bitmaps.GetValueOrDefault(id);
        }
    }
}

namespace Mapsui.Providers
{
    public interface IProvider
    {
        IEnumerable<IFeature> Features { get; }
    }

    public class MemoryProvider : IProvider
    {
        public MemoryProvider(IEnumerable<IFeature> features)
        {
            Features = features.ToList();
        }

        public IEnumerable<IFeature> Features { get; }
    }
}

namespace Mapsui.Layers
{
    public interface ILayer
    {
        string Name { get; set; }
        IStyle Style { get; set; }
        bool IsMapInfoLayer { get; set; }

        /// <summary>The features the layer shows.</summary>
        IEnumerable<IFeature> GetFeatures();
    }

    public abstract class BaseLayer : ILayer
    {
        public string Name { get; set; }
        public IStyle Style { get; set; }
        public bool IsMapInfoLayer { get; set; }
        /// <summary>
        /// Takes no extent or resolution, unlike Mapsui's GetFeatures(MRect, double), so every
        /// layer gives all its features whatever part of the map is in view.
        /// </summary>
        public abstract IEnumerable<IFeature> GetFeatures();
    }

    public class Layer : BaseLayer
    {
        public Layer(string name)
        {
            Name = name;
        }

        public Mapsui.Providers.IProvider DataSource { get; set; }

        public override IEnumerable<IFeature> GetFeatures() => DataSource?.Features ?? Enumerable.Empty<IFeature>();
    }

    public class MemoryLayer : BaseLayer
    {
        public IEnumerable<IFeature> Features { get; set; } = new List<IFeature>();

        /// <summary>The box around all features; null without features.</summary>
        public MRect Extent => Features.Select(f => f.Extent).Where(e => e != null).Aggregate((MRect)null, (all, e) => all == null ? e : all.Join(e));

        /// <summary>
        /// This has an empty body. Mapsui's memory layer signals here that its data changed so the
        /// map redraws it, but nothing is drawn in this stub.
        /// </summary>
        public void DataHasChanged()
        {
        }

        public override IEnumerable<IFeature> GetFeatures() => Features;
    }

    public class PointFeature : IFeature
    {
        private readonly Dictionary<string, object> _fields = new();

        public PointFeature(MPoint point)
        {
            Point = point;
        }

        public MPoint Point { get; }

        public List<IStyle> Styles { get; } = new();

        public object this[string key]
        {
            get => _fields.GetValueOrDefault(key);
            set => _fields[key] = value;
        }

        public MRect Extent => new(Point.X, Point.Y, Point.X, Point.Y);
    }
}

namespace Mapsui.Tiling.Layers
{
    public class TileLayer : BaseLayer
    {
        public TileLayer(BruTile.ITileSource tileSource)
        {
            TileSource = tileSource;
            Name = tileSource.Name;
        }

        public BruTile.ITileSource TileSource { get; }

        /// <summary>
        /// This always gives no features. Mapsui's tile layer gives the raster tiles in view as
        /// features, but no tiles are fetched here.
        /// </summary>
        public override IEnumerable<IFeature> GetFeatures() => Enumerable.Empty<IFeature>();
    }
}

namespace Mapsui.Tiling
{
    public static class OpenStreetMap
    {
        /// <summary>
        /// The userAgent argument is ignored, whereas Mapsui uses it as the User-Agent of the tile
        /// requests.
        /// </summary>
        public static Mapsui.Tiling.Layers.TileLayer CreateTileLayer(string userAgent = null) =>
            new(BruTile.Predefined.KnownTileSources.Create()) { Name = "OpenStreetMap" };
    }
}

namespace Mapsui.Widgets
{
    public interface IWidget
    {
    }

    public abstract class MapWidget : IWidget
    {
        public const double DefaultMargin = 8;

        public enum MapWidgetAlignment
        {
            LeftTop,
            RightTop,
            RightCenter,
            LeftBottom,
            RightBottom
        }

        public MRect Margin { get; set; } = new(DefaultMargin);
        public MapWidgetAlignment Alignment { get; set; }
        public double IconSize { get; set; } = 24;
    }

    public class MapInfoWidget : MapWidget
    {
    }
}

namespace Mapsui.Widgets.ButtonWidget
{
    public class ButtonWidget : MapWidget
    {
        public string Text { get; set; }
        public EventHandler Clicked { get; set; }
    }
}
