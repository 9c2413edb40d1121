/*
 * Loads the content item for this menu entry, parses its JSON as a list of locations and draws
 * them on a Mapsui map over a tile layer, with one pin layer per location type, zoomed to the box
 * around all locations. Tapping a pin raises the Info event, which fills and shows an info panel
 * and stores the pin's position and name. The phone and website rows launch the dialer or browser,
 * and the route button hands the stored position to the platform map app in walking mode, so it
 * only acts after a pin has been tapped.
 */
using Elbenor.Controller;
using Elbenor.Dto;
using Elbenor.Enums;
using Elbenor.Helper;
using Elbenor.Models;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.Tiling;
using Mapsui.Tiling.Layers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Newtonsoft.Json;
using BruTile.Predefined;
using MenuItem = Elbenor.Models.MenuItem;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace Elbenor.Views;

public partial class MapContentPage
{
    private readonly MenuItem _menuItem;
    private readonly IContentController _contentController;

    private ContentItem? _content;

    // Merkdaten für Routing

    private MPoint? _currentLocation;
    /// <summary>
    /// Both stay null until a pin is tapped and keep the last tapped place even after the panel is
    /// hidden; the position is in spherical mercator metres, not degrees.
    /// </summary>
    private string? _currentLocationName;

    public MapContentPage(MenuItem menuItem)
    {
        _menuItem = menuItem;

        _contentController = ServiceHelper.GetService<IContentController>();

        InitializeComponent();
        Title = menuItem.Label;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Runs on every appearance; the layers and the Info handler of the last appearance are
        // removed before they are added again, so returning to the page does not stack them.
        _content = await _contentController.GetContent(_menuItem.ItemId, false);

        // With no content or an empty string nothing is redrawn, and layers from an earlier
        // appearance remain.
        if (_content != null && !string.IsNullOrEmpty(_content.Content))
        {
            var locations = JsonConvert.DeserializeObject<List<LocationDto>>(_content.Content);

            // The count check matters because Min and Max below throw on an empty list.
            if (locations != null && locations.Count > 0)
            {
                var tileLayer = new TileLayer(KnownTileSources.Create())
                {
                    Name = "Karte"
                };
                // The tile layer goes in first so the pin layers added after it draw above it.
                MapContent.Map.Layers.Clear();
                MapContent.Map.Layers.Add(tileLayer);

                // Longitude and latitude minima are taken independently, so points (10,50) and
                // (12,48) give corners (10,48) and (12,50), a box holding both; a single location
                // gives a box of zero size.
                var min = SphericalMercator.FromLonLat((double)locations.Min(l => l.Longitude), (double)locations.Min(l => l.Latitude));
                var max = SphericalMercator.FromLonLat((double)locations.Max(l => l.Longitude), (double)locations.Max(l => l.Latitude));
                
                var viewBox = new MRect(min.x, min.y, max.x, max.y);

                // Home only stores how to reset the view; the ZoomToBox call at the end applies it
                // now.
                MapContent.Map.Home = n => n.ZoomToBox(viewBox);

                // Only these three types get a layer, so a location of any other type is not
                // drawn.
                CreateMapLayer(locations, LocationType.PlaceOfInterest, "Elbenor.Resources.Images.pinred.png");
                CreateMapLayer(locations, LocationType.Accomodation, "Elbenor.Resources.Images.pinblue.png");
                CreateMapLayer(locations, LocationType.Other, "Elbenor.Resources.Images.pingray.png");

                MapContent.Info -= Map_Info;
                MapContent.Info += Map_Info;
                MapContent.Map.Navigator.ZoomToBox(viewBox);
            }
        }
    }

    private void CreateMapLayer(List<LocationDto> locations, LocationType locationType, string pinPath)
    {
        var pois = new List<PointFeature>();
        foreach (var location in locations.Where(l => l.LocationType == locationType))
        {
            var marker = MapHelper.CreateMarker(location);
            pois.Add(marker);
        }

        var bitmapId = MapHelper.LoadBitmap(pinPath);

        // IsMapInfoLayer makes these pins answer the Info event; the tile layer does not.
        var layerPois = new Layer(locationType.ToString())
        {
            Style = new SymbolStyle { SymbolType = SymbolType.Ellipse, BitmapId = bitmapId },
            DataSource = new MemoryProvider(pois),
            IsMapInfoLayer = true
        };

        MapContent.Map.Layers.Add(layerPois);
    }

    private void Map_Info(object? sender, MapInfoEventArgs args)
    {
        // The panel and labels are updated through the page's dispatcher, the thread that owns
        // them.
        Dispatcher.Dispatch(() =>
        {
            if (args.MapInfo?.Feature != null)
            {
                InfoPanel.IsVisible = true;
                SetInfoText(args.MapInfo.Feature);
                
                // Merke die Position des Ortes (nicht die der Berührung) für die Routenfunktion
                _currentLocation = args.MapInfo.Feature.Extent.Centroid;
            }
            else
            {
                // Tapping empty map hides the panel but keeps the stored position for the route
                // button.
                InfoPanel.IsVisible = false;
            }
        });
    }

    private async void LabelPhone_OnTapped(object? sender, EventArgs e)
    {
        await Launcher.OpenAsync(new Uri($"tel:{LabelInfoPhone.Text}"));
    }

    private async void LabelHomepage_OnTapped(object? sender, EventArgs e)
    {
        // A website stored without a scheme, just a host name, opens as http.
        await Launcher.OpenAsync(Uri.TryCreate(LabelInfoHomepage.Text, UriKind.Absolute, out var uri) ? uri : new Uri("http://" + LabelInfoHomepage.Text));
    }

    private void SetInfoText(IFeature feature)
    {
        // Missing properties become empty text, so values from the previously tapped place do not
        // linger.
        LabelInfoName.Text = feature["Name"] != null ? $"{feature["Name"]}" : String.Empty;
        LabelInfoDescription.Text = feature["Description"] != null ? $"{feature["Description"]}" : String.Empty;
        LabelInfoAddress.Text = feature["Address"] != null ? $"{feature["Address"]}" : String.Empty;

        if (feature["Phone"] != null)
        {
            InfoPhone.Height = 20;
            LabelInfoPhone.Text = $"{feature["Phone"]}";
        }
        else
        {
            // A height of 0 collapses the row; the label keeps its old text but is not visible.
            InfoPhone.Height = 0;
        }

        if (feature["Website"] != null)
        {
            InfoHomepage.Height = 20;
            LabelInfoHomepage.Text = $"{feature["Website"]}";
        }
        else
        {
            InfoHomepage.Height = 0;
        }

        // The shown name is kept so the route button can label the destination.
        _currentLocationName = LabelInfoName.Text;
    }

    private async void ShowRoute_OnClicked(object? sender, EventArgs e)
    {
        if (_currentLocation != null)
        {
            // Converts the stored mercator point back to degrees; Location takes latitude before
            // longitude.
            var lonLat = SphericalMercator.ToLonLat(_currentLocation.X, _currentLocation.Y);
            var destination = new Location(lonLat.lat, lonLat.lon);
            
            var options = new MapLaunchOptions{Name =_currentLocationName, NavigationMode = NavigationMode.Walking};

            await Microsoft.Maui.ApplicationModel.Map.OpenAsync(destination, options);
        }
    }
}
