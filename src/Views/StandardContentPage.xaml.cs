using System.Diagnostics;
using Elbenor.Controls;
using Elbenor.Controller;
using Elbenor.Dto;
using Elbenor.Events;
using Elbenor.Helper;
using Elbenor.Models;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Tiling;
using MenuItem = Elbenor.Models.MenuItem;
using Mapsui.UI.Maui;
using Mapsui.Widgets;
using Mapsui.Widgets.ButtonWidget;
using Color = System.Drawing.Color;
using Location = Elbenor.Models.Location;
using Brush = Mapsui.Styles.Brush;

namespace Elbenor.Views;

public partial class StandardContentPage : ElbenorContentPage
{
    private readonly IContentController _contentController;
    private readonly MenuItem _menuItem;
    private Location _location;
    private bool _pageLoaded;
    private bool _mapLoaded;

    public event EventHandler<ContentLoadedEventArgs> ContentLoadedEvent;

    /// <summary>
    /// Konstruktor mit dem anzuzeigenden Menüeintrag
    /// </summary>
    public StandardContentPage(MenuItem menuItem)
    {
        InitializeComponent();
        _contentController = ServiceHelper.GetService<IContentController>();
        _menuItem = menuItem;
        ContentLoadedEvent += ContentLoaded;
        ListViewEvents.ItemTemplate = LoadDataTemplate();
        MapContent.Info += Map_Info;
        if (_menuItem != null)
        {
            Title = _menuItem.Label;
        }
    }
    
    /// <summary>
    /// Initialisiert das UI für den Landscape Modus. Wird automatisch über Basisklasse aufgerufen.
    /// Das UI wird angepasst, wenn es mindestens zwei Bereiche im Inhalt gibt.
    /// Im rechten Bereich werden die Karte und Events angezeigt.
    /// Rechts werden Unterseiten angezeigt.
    /// </summary>
    protected override void InitializeLandscapeUi()
    {
        // The two-column layout is only worth using if the right column gets subpages or a map.
        // Otherwise the left column keeps spanning both columns.
        if (ListViewNavigation.IsVisible || MapPanel.IsVisible)
        {
            RightScrollView.IsVisible = true;
            
            LeftScrollView.SetValue(Grid.ColumnSpanProperty, 1);

            // Remove returns false when the panel already sits in the right column, so calling
            // this repeatedly never adds the same view twice.
            if (LeftPanel.Children.Remove(PanelEvents))
            {
                RightPanel.Children.Add(PanelEvents);
            }

            if (LeftPanel.Children.Remove(MapPanel))
            {
                RightPanel.Children.Add(MapPanel);
            }

            if (LeftPanel.Children.Remove(ListViewNavigation))
            {
                RightPanel.Children.Add(ListViewNavigation);
            }
        }
    }
    
    /// <summary>
    /// Initialisiert das UI im Portrait Modus. Wird automatisch über Basisklasse aufgerufen
    /// </summary>
    protected override void InitializeUi()
    {
        RightScrollView.IsVisible = false;
        LeftScrollView.SetValue(Grid.ColumnSpanProperty, 2);

        // This mirrors the landscape move. Views return to the left column only if they are
        // actually in the right one, which keeps layout switches idempotent.
        if (RightPanel.Children.Remove(PanelEvents))
        {
            LeftPanel.Children.Add(PanelEvents);
        }
        
        if (RightPanel.Children.Remove(ListViewNavigation))
        {
            LeftPanel.Children.Add(ListViewNavigation);
        }
        
        if (RightPanel.Children.Remove(MapPanel))
        {
            LeftPanel.Children.Add(MapPanel);
        }
    }
    
    /// <summary>
    /// Wird beim anzeigen der Seite aufgerufen
    /// </summary>
    protected override async void OnAppearing()
    {
        try
        {
            // Selections are cleared on every appearance so that returning from a detail page
            // allows the same row to be tapped again. A row that stays selected would raise no new
            // ItemSelected event.
            ListViewNavigation.SelectedItem = null;
            ListViewEvents.SelectedItem = null;

            // Loading runs only once per page instance. Later appearances after back navigation
            // keep the content already shown.
            if (!_pageLoaded && _menuItem != null)
            {
                LoadingIndicator.IsVisible = true;
                LabelTitle.IsVisible = false;

                // Base content decides which sections exist: title, events and map. The HTML body
                // is loaded separately in the background.
                var baseContent = await _contentController.GetBaseContent(_menuItem.ItemId);

                //Wenn Seite Events beinhaltet, dann diese zur Anzeige erstellen
                if (baseContent != null)
                {
                    if (!string.IsNullOrEmpty(baseContent.Title))
                    {
                        LabelTitle.IsVisible = true;
                        LabelTitle.Text = baseContent.Title;
                    }

                    if (baseContent.HasEvents)
                    {
                        await CreateEvents(_menuItem.ItemId, ListViewEvents);
                    }

                    //Wenn Seite Hotspot beinhaltet, diese zur Kartenanzeige erstellen
                    await CreateMap(baseContent.LocationId, MapContent);
                }
                else //Inhalte
                {
                    WebViewContent.Source = ContentController.CreateContent();
                }
                
                //Wenn Seite Unterseiten hat, diese anzeigen
                await CreateSubMenu(_menuItem.ItemId, ListViewNavigation);

                // The base call comes after the sections are filled, because the landscape layout
                // it builds depends on the visibility of ListViewNavigation and MapPanel.
                base.OnAppearing();

                // The WebView body is fetched without a forced refresh, and the loading indicator
                // stays up until ContentLoaded runs.
                LoadContentInBackground();

                _pageLoaded = true;
            }
        }
        catch (Exception exception)
        {
            Trace.WriteLine(exception);
            // The page stays empty, so the loading indicator goes and the user is told.
            LoadingIndicator.IsVisible = false;
            App.ShowToast(exception.Message, Enums.ToastDuration.Long, Enums.ToastType.Error);
        }
    }

    /// <summary>
    /// Wird beim klick auf Menüeintrag aufgerufen  
    /// </summary>
    private async void ListViewNavigation_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        var selectedMenuItem = (MenuItem)e.SelectedItem;
        await _contentController.NavigateToMenuItem(Navigation, selectedMenuItem);
    }

    /// <summary>
    /// Wird beim klick auf Menüeintrag aufgerufen  
    /// </summary>
    private async void ListViewEvents_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        var selectedItem = (BaseEvent)e.SelectedItem;
        if (selectedItem != null)
        {
            await Navigation.PushAsync(new EventDetailPage(selectedItem));
        }
    }

    /// <summary>
    /// Wird beim wechsel der angezeigten Seite im WebView ausgelöst und kann verwendet werden, um interaktive Aktionen auszuführen
    /// </summary>
    private async void WebViewContent_OnNavigating(object sender, WebNavigatingEventArgs e)
    {
        //Elbenor spezifische Aktion
        if (e.Url.StartsWith("elbenor://"))
        {
            // App-internal links are never loaded by the WebView. Only Page/Register and numeric
            // Item ids are handled, and anything else is silently dropped.
            e.Cancel = true; //Cancel verhindert Aufruf der Webseite
            
            if (e.Url.StartsWith("elbenor://Page"))
            {
                if (e.Url.Replace("elbenor://Page/", "") == "Register")
                {
                    await Navigation.PushAsync(new Register());
                }
            }
            else if (e.Url.StartsWith("elbenor://Item"))
            {
                // Only a numeric id after the prefix navigates. A non-numeric suffix is ignored.
                if (int.TryParse(e.Url.Replace("elbenor://Item/", ""), out var id))
                {
                    var menuItem = await _contentController.GetMenuItem(id);
                    await _contentController.NavigateToMenuItem(Navigation, menuItem);
                }
            }
        }

        // http and mailto links open in the external app, but only if the system reports a handler
        // for them. Otherwise the WebView navigates itself.
        var canHandleLinks = (e.Url.StartsWith("http") || e.Url.StartsWith("mailto"));

        if (canHandleLinks)
        {
            canHandleLinks = await Launcher.CanOpenAsync(e.Url);
        }
        
        if (canHandleLinks)
        {
            e.Cancel = true; //Cancel verhindert Android Bug
            await Launcher.OpenAsync(e.Url);
        }
    }


    /// <summary>
    /// Workaround für Android Bug, der eine extra Seite öffnet
    /// </summary>
    private void WebViewContent_OnNavigated(object sender, WebNavigatedEventArgs e)
    {
        // Runs only after a successful http or mailto load on Android and steps the WebView back
        // so the inline content page reappears.
        if (e.Result == WebNavigationResult.Success && DeviceInfo.Platform == DevicePlatform.Android)
        {
            if ((e.Url.StartsWith("http") || e.Url.StartsWith("mailto")))
            {
                WebViewContent.GoBack();
            }
        }
    }

    /// <summary>
    /// Zeigt Details zu einem Marker in einem Panel an
    /// </summary>
    private void Map_Info(object sender, MapInfoEventArgs args)
    {
        // Map info can arrive off the UI thread, so the panel is updated through the dispatcher.
        // Tapping an empty spot hides the panel.
        Dispatcher.Dispatch(() =>
        {
            if (args.MapInfo?.Feature != null)
            {
                InfoPanel.IsVisible = true;
                SetInfoText(args.MapInfo.Feature);
            }
            else
            {
                InfoPanel.IsVisible = false;
            }
        });
    }

    /// <summary>
    /// Öffnet die Telefonnummer in Standardanwendung bei klick auf Telefonnummer im Marker
    /// </summary>
    private async void LabelPhone_OnTapped(object sender, EventArgs e)
    {
        await Launcher.OpenAsync("tel:" + LabelInfoPhone.Text);
    }
    
    /// <summary>
    /// Öffnet die Homepage in Standardanwendung bei klick auf Website im Marker
    /// </summary>
    private async void LabelHomepage_OnTapped(object sender, EventArgs e)
    {
        // A website stored without a scheme, just a host name, opens as http.
        await Launcher.OpenAsync(Uri.TryCreate(LabelInfoHomepage.Text, UriKind.Absolute, out var uri) ? uri : new Uri("http://" + LabelInfoHomepage.Text));
    }

    /// <summary>
    /// Öffnet Kartenanwendung und navigiert zum Ort
    /// </summary>
    private async void ShowRoute_OnClicked(object sender, EventArgs e)
    {
        if (_location != null)
        {
            var mapOptions = new MapLaunchOptions { Name = _location.Name, NavigationMode = NavigationMode.Walking };

            await Microsoft.Maui.ApplicationModel.Map.OpenAsync(
                (double)_location.Latitude, 
                (double)_location.Longitude, 
                mapOptions);
        }
    }
    
    /// <summary>
    /// Lädt den Inhalt erneut
    /// </summary>
    private async Task ReloadContent()
    {
        var content = _menuItem != null ? await _contentController.GetContent(_menuItem.ItemId, forceRefreshData: true) : null;
        
        Dispatcher.Dispatch(() =>
        {
            WebViewContent.Source = ContentController.CreateContent(content?.Content);
        });
    }

    /// <summary>
    /// Lädt Inhalt im Hintergrund nach und setzt die ContentLoaded Funktion zl, die das WebView aktualisiert.
    /// </summary>
    private void LoadContentInBackground()
    {
        LoadingIndicator.IsRunning = true;
        // The content fetch runs on a worker thread. ContentLoaded then marshals the WebView
        // update back through the dispatcher.
        Task.Run(async () =>
        {
            var e = new ContentLoadedEventArgs
            {
                ContentItem = _menuItem != null ? await _contentController.GetContent(_menuItem.ItemId, forceRefreshData: false) : null
            };
            // The sender is always null here, and ContentLoaded does not use it.
            ContentLoadedEvent?.Invoke(null, e);
        });
    }
    
    /// <summary>
    /// Inhalt wir in WebView angezeigt
    /// </summary>
    private void ContentLoaded(object sender, ContentLoadedEventArgs e)
    {
        Dispatcher.Dispatch(() =>
        {
            WebViewContent.Source = ContentController.CreateContent(e.ContentItem?.Content);
            LoadingIndicator.IsRunning = false;
            LoadingIndicator.IsVisible = false;
            WebViewContent.IsVisible = true; //Falls durch vorherige Navigation auf unsichtbar gesetzt, hier wieder sichtbar machen
        });
    }
    
    /// <summary>
    /// Fügt Unterseite hinzu
    /// </summary>
    private async Task CreateSubMenu(int menuItemId, ListView listview, bool forceRefreshData = false)
    {
        var menuItems = await _contentController.GetSubMenuItems(menuItemId, forceRefreshData);

        if (menuItems != null && menuItems.Count > 0)
        {
            foreach (var menuItem in menuItems) //Icons aus der HTML Kodierung holen
            {
                menuItem.Icon = Functions.DecodeEncodedNonAsciiCharacters(menuItem.Icon);
            }
            listview.IsVisible = true;
            listview.ItemsSource = menuItems;
            // The ListView sits inside a ScrollView, so its height is set explicitly to fit every
            // row. For example, 5 items at a RowHeight of 44 give 220.
            listview.HeightRequest = menuItems.Count * listview.RowHeight;
        }
        else
        {
            listview.IsVisible = false;
        }
    }

    /// <summary>
    /// Fügt Veranstaltungen hinzu
    /// </summary>
    private async Task CreateEvents(int menuItemId, ListView listview, bool forceRefreshData = false)
    {
        // During a forced refresh the panel is hidden first, so stale events do not stay visible
        // while the fetch runs or when it returns nothing.
        if (forceRefreshData)
        {
            PanelEvents.IsVisible = false;
        }
        var events = await _contentController.GetEvents(menuItemId, forceRefreshData);
        if (events != null && events.Count > 0)
        {
            PanelEvents.IsVisible = true;
            
            //Wenn Veranstaltungen auf verschiedenen Tagen stattfinden, werden diese gruppiert angezeigt
            if (events.Count > 1)
            {
                var grouped  = events.GroupBy(key => key.EventDate, (key, values) => new GroupedBaseEvent(values) { Heading = key }).ToList();
                listview.IsGroupingEnabled = true;
                listview.ItemsSource = grouped;
                listview.HeightRequest = events.Count * listview.RowHeight + 70;
            }
            else //Wenn alle Veranstaltungen am selben Tag sind, dann Datum im Titel anzeigen
            {
                listview.ItemsSource = events;
                listview.IsGroupingEnabled = false;
                // With a single event its date goes into the header instead of a group row, and
                // only 20 is added for padding.
                EventHeaderText.Text = "Veranstaltung am " + events[0].EventDate;
                listview.HeightRequest = events.Count * listview.RowHeight + 20;
            }
        }
        else
        {
            PanelEvents.IsVisible = false;
        }
    }
    
    /// <summary>
    /// Fügt Map hinzu
    /// </summary>
    private async Task CreateMap(int locationId, MapView mapView, bool forceRefreshData = false)
    {
        // A location id of zero or less means the page has no map. The MapView then keeps whatever
        // map it had before.
        if (locationId > 0)
        {
            // The SwitchMap setting defaults to "true" for the light style. bool.Parse throws on
            // any stored value other than true or false, and OnAppearing's catch handler would
            // swallow that exception.
            var mapStyleRessource = bool.Parse(SettingsHelper.GetSetting(SettingConstants.SwitchMap, "true")) ? "MapStyleLight" : "MapStyleDark";
            var mapColorRessource = bool.Parse(SettingsHelper.GetSetting(SettingConstants.SwitchMap, "true")) ? "LightGray" : "DarkGray";
            var mapStyle = (MapStyle)Application.Current.Resources[mapStyleRessource];
            var mapColor = (System.Drawing.Color)Application.Current.Resources[mapColorRessource];
            
            // The theme resource holds a System.Drawing.Color and is converted channel by channel
            // into a Mapsui color with full alpha for the map background.
            var map = new Mapsui.Map
            {
                BackColor = new Mapsui.Styles.Color(mapColor.R, mapColor.G, mapColor.B, 255),
                Widgets =
                {
                    new MapInfoWidget(),
                    new MapInfoWidget
                    {
                        Margin = new MRect(MapWidget.DefaultMargin),
                        Alignment = MapWidget.MapWidgetAlignment.RightCenter,
                        IconSize = 30,
                            
                    },
                    new ButtonWidget
                    {
                        Margin = new MRect(MapWidget.DefaultMargin, MapWidget.DefaultMargin + 40),
                        IconSize = 30,
                        Alignment = MapWidget.MapWidgetAlignment.RightCenter,
                        Text = "+",
                        Clicked = (sender, args) => { mapView.Navigator.ZoomIn(); } 
                    },
                    new ButtonWidget
                    {
                        Margin = new MRect(MapWidget.DefaultMargin, MapWidget.DefaultMargin + 75),
                        IconSize = 30,
                        Alignment = MapWidget.MapWidgetAlignment.RightCenter,
                        Text = "-",
                        Clicked = (sender, args) => { mapView.Navigator.ZoomOut(); } 
                    }
                }
            };
            
            map.Layers.Add(OpenStreetMap.CreateTileLayer());
            
            var pinLayer = new MemoryLayer
            {
                Features = new List<Mapsui.IFeature>(),
                Name = "Pins",
                Style = null,
                IsMapInfoLayer = true
            };

            map.Layers.Add(pinLayer);

            var centerLat = 51.4488231;
            var centerLon = 6.8428753;

            _location = await _contentController.GetLocation(locationId, forceRefreshData);

            var opacity = 1f;
           
            // Coordinates are only trusted when both are strictly positive, so a location with
            // zero or negative latitude or longitude keeps the fallback center and gets no pin of
            // its own.
            if (_location != null && _location.Longitude > 0 && _location.Latitude > 0)
            {
                centerLat = (double)_location.Latitude;
                centerLon = (double)_location.Longitude;
                
                //reduziert Deckkraft des Marker Panel,wenn ein weiterer Marker existiert/hinzugefügt wird
                var features = ServiceHelper.GetService<ILocationRepository>().GetPoints();
                // When the repository already holds more than one point, this pin is dimmed. The
                // last point with a different Id decides the value: 0.7 if that point carries no
                // Opacity entry, otherwise 0.5. A single stored point leaves the pin fully opaque.
                if (features.Count > 1)
                {
                    foreach (var f in features)
                    {
                        if (f["Id"] != null && (int)f["Id"] != _location.LocationId)
                        {
                            // Points without an Opacity attribute lead to the lighter 0.7, points
                            // that already have one lead to 0.5, so the pin does not flicker when
                            // a newer marker is reached.
                            opacity = f["Opacity"] == null? 0.7f : 0.5f; //eventuell noch vorhandene Marker einer neueren Station sollen nicht transparent gemacht werden (Flackern beim erreichen des neueren Marker)
                        }
                    }
                }

                // Map coordinates are in spherical mercator (EPSG:3857), so the longitude and
                // latitude are projected before the pin is placed.
                var sphericalMercatorCoordinate = SphericalMercator.FromLonLat((double)_location.Longitude, (double)_location.Latitude).ToMPoint();
                var point = new PointFeature(sphericalMercatorCoordinate)
                {
                    Styles = { new SymbolStyle
                    {
                        // The offset is given as a fraction of the symbol size, which lifts the
                        // ellipse by 35 percent of its height above the point.
                        SymbolOffset = new Offset(0.0, 0.35, true),
                        Fill = new Brush(mapColor.ToMapsuiColor()),
                        Outline = new Pen(mapColor.ToMapsuiColor()),
                        Line = new Pen(mapColor.ToMapsuiColor()),
                        SymbolScale = 0.75,
                        Opacity = opacity,
                        SymbolType = SymbolType.Ellipse,
                        MaxVisible = 8000.0
                    } },
                    ["Name"] = _location.Name,
                    ["Address"] = _location.Address,
                    ["Phone"] = _location.Phone,
                    ["Website"] = _location.Website,
                    ["Description"] = _location.Description,
                    ["Opacity"] = opacity,
                    ["Id"] = _location.LocationId, 
                };
                // Features is reassigned rather than mutated, so the layer sees the new sequence
                // that includes this pin.
                pinLayer.Features = pinLayer.Features.Append(point);
                
                // A dimmed pin means other markers are present, so its details are written into
                // the info panel right away without waiting for a tap. The panel's visibility is
                // not changed here.
                if (opacity < 1f)
                {
                    SetInfoText(point); //Marker zeigt sich direkt mit Informationen
                }
            }

            // The repository is queried a second time here, independent of whether this page's own
            // location produced a pin.
            var points = ServiceHelper.GetService<ILocationRepository>().GetPoints();
            
            switch (points.Count)
            {
                // With no stored points the map centers on the page location, or the fixed
                // fallback coordinates, at zoom level index 14 of the navigator's resolutions.
                case 0:
                    mapView.Map = map;
                    mapView.Map.Navigator.CenterOn(SphericalMercator.FromLonLat(centerLon, centerLat).ToMPoint());
                    mapView.Map.CRS = "EPSG:3857";
                    mapView.Map.Navigator.ZoomTo(mapView.Map.Navigator.Resolutions[14]);
                    break;
                default:
                    // Stored points are appended after this page's pin, and the view zooms to the
                    // combined extent grown by 20 percent of its width, so outer pins are not cut
                    // off at the edge.
                    pinLayer.Features = pinLayer.Features.Concat(points);
                    pinLayer.DataHasChanged();
                
                    mapView.Map = map;
                    // The pin layer was already added to the map above.
                    mapView.Map.Navigator.ZoomToBox(pinLayer.Extent.Grow(pinLayer.Extent.Width * 0.2));
                
                    mapView.Map.CRS = "EPSG:3857";
                    break;
            }

            MapPanel.IsVisible = true;
        }
    }

    /// <summary>
    /// Erstellt die InfoBoard bei Klick auf einen Marker
    /// </summary>
    /// <param name="feature"></param>
    private void SetInfoText(IFeature feature)
    {
        LabelInfoName.Text = feature["Name"] != null ? $"{feature["Name"]}" : "" ;
        LabelInfoAddress.Text = feature["Address"] != null ? $"{feature["Address"]}" : "" ;
        if (feature["Phone"] != null)
        {
            // A height of 0 collapses the phone row when no number exists, rather than leaving an
            // empty tappable line.
            InfoPhone.Height = 20;
            LabelInfoPhone.Text = $"{feature["Phone"]}";
        }
        else
        {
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
        LabelInfoDescription.Text = feature["Description"] != null ? $"{feature["Description"]}" : "" ;
    }

    /// <summary>
    /// Wird ausgelöst, wenn der Bildschirm abgewischt wird. Prüft, ob etwaige neue Einträge auf der Seite existieren und lädt diese nach.
    /// </summary>
    private async void RefreshView_OnRefreshing(object sender, EventArgs e)
    {
        // Refresh only runs online with a menu item. IsRefreshing is still reset in every case so
        // the spinner stops.
        if (_menuItem != null && Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            LabelTitle.IsVisible = false;

            var baseContent = await _contentController.GetBaseContent(_menuItem.ItemId, forceRefreshData: true);

            //Wenn Seite Events beinhaltet, dann diese zur Anzeige erstellen
            if (baseContent != null)
            {
                if (!string.IsNullOrEmpty(baseContent.Title))
                {
                    LabelTitle.IsVisible = true;
                    LabelTitle.Text = baseContent.Title;
                }

                if (baseContent.HasEvents)
                {
                    await CreateEvents(_menuItem.ItemId, ListViewEvents, forceRefreshData: true);
                }

                //Wenn Seite Hotspot beinhaltet, diese zur Kartenanzeige erstellen
                await CreateMap(baseContent.LocationId, MapContent, forceRefreshData: true);
            }
            else //Inhalte
            {
                WebViewContent.Source = ContentController.CreateContent();
            }
            
            //Wenn Seite Unterseiten hat, diese anzeigen
            await CreateSubMenu(_menuItem.ItemId, ListViewNavigation, forceRefreshData: true);

            // The WebView body is fetched with a forced refresh and replaces the current content
            // once it arrives.
            await ReloadContent();
        }
        RefreshView.IsRefreshing = false;
    }
}
