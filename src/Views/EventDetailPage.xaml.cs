/*
 * Shows the details of one event. On its first appearance the page fills the title, date and time
 * from the event it was given. It then looks up the venue to build an address panel and a map with
 * a marker, and adds two calendar actions to the toolbar. Finally it loads the full event on a
 * background task, whose result comes back through EventDataLoadedEvent and fills a web view on
 * the UI thread. Pull-to-refresh reloads the event and venue with forced refresh and redraws the
 * header, content and marker, while landscape and portrait layouts move the location and map
 * panels between two columns.
 */
namespace Elbenor.Views;

using Mapsui;
using Controller;
using Controls;
using Enums;
using Events;
using Ical.Net.Serialization;
using Models;
using BruTile.Predefined;
using Mapsui.Tiling.Layers;
using Mapsui.Extensions;
using Mapsui.Projections;
using Mapsui.UI.Maui;
using Helper;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EventDetailPage : ElbenorContentPage
{
    /// <summary>
    /// The event as passed in. Its ids drive every load, and the calendar export always uses its
    /// name and times, even after a refresh has shown a reloaded copy.
    /// </summary>
    private readonly BaseEvent _baseEvent;
    private readonly IContentController _contentController;

    /// <summary>
    /// Set only when the first OnAppearing finishes without an exception, so a setup that failed is
    /// tried again on the next appearance.
    /// </summary>
    private bool _pageLoaded;
    /// <summary>
    /// Set after the first venue with coordinates is drawn; it keeps the tile layer and the Info
    /// subscription from being added again.
    /// </summary>
    private bool _mapLoaded;

    /// <summary>
    /// Venue from the latest lookup. It is assigned before the coordinate check, so it can hold a
    /// venue without a position; the route and calendar code only test it for null.
    /// </summary>
    private Location _location;

    /// <summary>
    /// Raised from the background loading task rather than the UI thread, which is why its handler
    /// dispatches every UI change.
    /// </summary>
    public event EventHandler<EventLoadedEventArgs> EventDataLoadedEvent;
    
    public EventDetailPage(BaseEvent baseEvent)
    {
        InitializeComponent();
        _baseEvent = baseEvent;
        _contentController = ServiceHelper.GetService<IContentController>();
        // Subscribed in the constructor so the handler is in place before LoadEventInBackground
        // can raise the event.
        EventDataLoadedEvent += EventDataLoaded;

        Title = $"Veranstaltung | {_baseEvent.Category}";
    }

    protected override async void OnAppearing()
    {
        try
        {
            if (!_pageLoaded)
            {
                // The indicator becomes visible here but only starts spinning once
                // LoadEventInBackground sets IsRunning.
                LoadingIndicator.IsVisible = true;
                
                // Headline der Veranstaltung
                LabelTitle.IsVisible = false;
                if (!string.IsNullOrEmpty(_baseEvent.Name))
                {
                    LabelTitle.IsVisible = true;
                    LabelTitle.Text = _baseEvent.Name;
                    LabelTitle.BackgroundColor = _baseEvent.CategoryListColor;
                }

                // Kopfzeile mit Datum und Zeit
                EventDate.Text = _baseEvent.EventDate;
                EventTime.Text = _baseEvent.EventTime;
                
                // Karte und Adress-Panel erstellen
                await CreateMapAndAddressPanel(_baseEvent.LocationId, MapContent);
                
                // ggf. verfügbare Aktionen im Toolbar einblenden
                BuildToolbar();
                
                // Called only inside the first-load guard, so later appearances skip the base
                // handling as well.
                base.OnAppearing();

                // Inhalt im Hintergrund laden
                LoadEventInBackground();

                _pageLoaded = true;
            }
        }
        catch (Exception ex)
        {
            App.ShowToast(ex.Message, ToastDuration.Long, ToastType.Error);
        }
    }

    /// <summary>
    /// Landscape shows the right column, narrows the left one to one column and moves the location
    /// and map panels across. Remove returns false when a panel is not in the left panel, so a
    /// repeated call adds nothing twice.
    /// </summary>
    protected override void InitializeLandscapeUi()
    {
        RightScrollView.IsVisible = true;
        LeftScrollView.SetValue(Grid.ColumnSpanProperty, 1);
        if (LeftPanel.Children.Remove(PanelLocation))
        {
             RightPanel.Children.Add(PanelLocation);
        }

        if (LeftPanel.Children.Remove(MapPanel))
        {
            RightPanel.Children.Add(MapPanel);
        }
    }

    /// <summary>
    /// Portrait reverses the landscape layout: the right column is hidden, the left spans both
    /// columns and the panels move back, again only if Remove finds them.
    /// </summary>
    protected override void InitializeUi()
    {
        RightScrollView.IsVisible = false;
        LeftScrollView.SetValue(Grid.ColumnSpanProperty, 2);
        if (RightPanel.Children.Remove(PanelLocation))
        {  
            LeftPanel.Children.Add(PanelLocation);
        }
                
        if (RightPanel.Children.Remove(MapPanel))
        {            
            LeftPanel.Children.Add(MapPanel);
        }
    }
    
    private void EventDataLoaded(object sender, EventLoadedEventArgs e)
    {
        // A null event means the details could not be loaded: the loading indicator stops and the
        // user is told.
        if (e.Event != null)
        {
            // Dispatched because the event is raised from Task.Run.
            Dispatcher.Dispatch(() =>
            {
                // Veranstaltung anzeigen (Content HTML)
                WebViewContent.Source = ContentController.CreateContent(e.Event.Description);
                LoadingIndicator.IsRunning = false;
                LoadingIndicator.IsVisible = false;
                if (!string.IsNullOrWhiteSpace(e.Event.Description))
                {
                    WebViewContent.IsVisible = true;
                    ContentLabel.IsVisible = true;
                }
            });
        }
        else
        {
            Dispatcher.Dispatch(() =>
            {
                LoadingIndicator.IsRunning = false;
                LoadingIndicator.IsVisible = false;
                App.ShowToast("Die Veranstaltung konnte nicht geladen werden.", ToastDuration.Long, ToastType.Error);
            });
        }
    }
    
    private async void WebViewContent_OnNavigating(object sender, WebNavigatingEventArgs e)
    {
        // Navigation ohne Webseite ausführen
        if (e.Url.StartsWith("elbenor://"))
        {
            e.Cancel = true;

            // Registrierung anzeigen
            if (e.Url.StartsWith("elbenor://Page"))
            {
                if (e.Url.Replace("elbenor://Page/", "") == "Register")
                {
                    await Navigation.PushAsync(new Register());
                }
            }
            // Menu-Item suchen und anzeigen
            else if (e.Url.StartsWith("elbenor://Item"))
            {
                if (int.TryParse(e.Url.Replace("elbenor://Item/", ""), out int itemId))
                {
                    MenuItem menuItem = await _contentController.GetMenuItem(itemId);
                    await _contentController.NavigateToMenuItem(Navigation, menuItem);
                }
            }
        }
        
        // The prefix "http" matches both http and https. Such links and mailto links are opened
        // externally only when a handler exists; otherwise the web view is left to navigate
        // itself.
        var useExternalApp = e.Url.StartsWith("http") || e.Url.StartsWith("mailto");
        if (useExternalApp)
        {
            useExternalApp = await Launcher.CanOpenAsync(new Uri(e.Url));
        }

        if (useExternalApp)
        {
            e.Cancel = true;
            await Launcher.OpenAsync(new Uri(e.Url));
        }
    }

    /// <summary>
    /// On Android, a successful load of an http or mailto address steps the web view back to the
    /// previous page.
    /// </summary>
    private void WebViewContent_OnNavigated(object sender, WebNavigatedEventArgs e)
    {
        if (e.Result == WebNavigationResult.Success && DeviceInfo.Platform == DevicePlatform.Android)
        {
            if (e.Url.StartsWith("http") || e.Url.StartsWith("mailto"))
            {
                WebViewContent.GoBack();
            }
        }
    }

    /// <summary>
    /// A tap that hits a feature shows and fills the info panel, and any other tap hides it. The
    /// marker layer is flagged as a map info layer, so tapping the venue pin supplies its feature.
    /// </summary>
    private void Map_Info(object? sender, MapInfoEventArgs args)
    {
        Dispatcher.Dispatch(() =>
        {
            // Darstellung des Info-Panels für eine auf der Karte ausgewählte Adresse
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

    private async void LabelPhone_OnTapped(object? sender, EventArgs e)
    {
        // Telefonnummer als Link
        await Launcher.OpenAsync(new Uri($"tel:{LabelInfoPhone.Text}"));
    }

    private async void LabelHomepage_OnTapped(object? sender, EventArgs e)
    {
        // Website als Link öffnen; eine Website ohne Schema, nur mit Hostnamen, öffnet als http
        await Launcher.OpenAsync(Uri.TryCreate(LabelInfoHomepage.Text, UriKind.Absolute, out var uri) ? uri : new Uri("http://" + LabelInfoHomepage.Text));
    }

    private async void ShowRoute_OnClicked(object? sender, EventArgs e)
    {
        // Runs only once a venue has been loaded, and asks the maps app for walking directions.
        if (_location != null)
        {
            await Microsoft.Maui.ApplicationModel.Map.OpenAsync((double)_location.Latitude, (double)_location.Longitude,
                new MapLaunchOptions { Name = _location.Name, NavigationMode = NavigationMode.Walking });
        }
    }

    private void BuildToolbar()
    {
        // Cleared first so that a repeated call does not duplicate the two items.
        ToolbarItems.Clear();
        
        ToolbarItems.Add(new ToolbarItem("Kalender abonnieren", "icon_calendar_blue.png", CompleteCalendar,
            ToolbarItemOrder.Primary));
        
        ToolbarItems.Add(new ToolbarItem("In den Kalender kopieren", "icon_calendar_gray.png", CopyToCalendar,
            ToolbarItemOrder.Primary));
    }

    /// <summary>
    /// Builds a one-event iCalendar from the event's name, start and end, adding the venue address
    /// and coordinates when a venue is known. It writes the calendar to event.ics in the cache
    /// directory, replacing any earlier file, and hands it to an app that can open it.
    /// </summary>
    private async void CopyToCalendar()
    {
        // Ics-Datei Generieren
        var calEvent = new Ical.Net.CalendarComponents.CalendarEvent()
        {
            Summary = _baseEvent.Name,
            
            Start = new Ical.Net.DataTypes.CalDateTime(_baseEvent.Start),
            End = new Ical.Net.DataTypes.CalDateTime(_baseEvent.End)
        };

        if (_location != null)
        {
            calEvent.Location = _location.Address;
            calEvent.GeographicLocation = new ((double)_location.Latitude, (double)_location.Longitude);
        }

        var calendar = new Ical.Net.Calendar();
        calendar.Events.Add(calEvent);

        var serializer = new CalendarSerializer();
        string serializedCalendar = serializer.SerializeToString(calendar);

        string fileName = "event.ics";
        string file = Path.Combine(FileSystem.CacheDirectory, fileName);

        await File.WriteAllTextAsync(file, serializedCalendar);

        await Launcher.OpenAsync(new OpenFileRequest("Veranstaltung", new ReadOnlyFile(file)));
    }

    private void CompleteCalendar()
    {
        // Offers copying or opening the calendar link; the cancel option only closes the sheet.
        var config = new Acr.UserDialogs.ActionSheetConfig()
        {
            Title = "Kalender Link",
            Message = "Hier erhalten Sie den Link zum Elbenor Kalender. Er enthält alle Termine und kann über die Kalender App abonniert werden.",
            Cancel = new Acr.UserDialogs.ActionSheetOption("Abbrechen"),
            Options = new List<Acr.UserDialogs.ActionSheetOption>
            {
                new Acr.UserDialogs.ActionSheetOption("Link in die Zwischenablage kopieren", CopyLink ),
                new Acr.UserDialogs.ActionSheetOption("Link im Browser öffnen", OpenCalendarLinkInBrowser )
            }
        };

        Acr.UserDialogs.UserDialogs.Instance.ActionSheet(config);
    }

    private async void OpenCalendarLinkInBrowser()
    {
        await Browser.OpenAsync("https://www.events-calendar.example/calendar.ics");
    }

    private void CopyLink()
    {
        // The clipboard write is dispatched, and the toast below appears straight away without
        // waiting for it to finish.
        Dispatcher.Dispatch(async () =>
        {
            await Clipboard.Default.SetTextAsync("https://www.events-calendar.example/calendar.ics");
        });
        
        App.ShowToast("Link kopiert", ToastDuration.Short, ToastType.Success);
    }
    
    
    /// <summary>
    /// Loads the full event without forcing a refresh. Any exception is traced and leaves Event
    /// null, so the handler still stops the indicator and shows an error.
    /// </summary>
    private void LoadEventInBackground()
    {
        // Ladeicon starten
        LoadingIndicator.IsRunning = true;

        // Termindetails im Hintergrund laden
        Task.Run(async () =>
        {
            EventLoadedEventArgs e = new();
            try
            {
                e.Event = await _contentController.GetEvent(_baseEvent.EventId, false);
            }
            catch (Exception exception)
            {
                // A failed load is handed on as no event, so EventDataLoaded still ends the loading.
                System.Diagnostics.Trace.WriteLine(exception);
            }
            // Raised with a null sender from the background thread.
            EventDataLoadedEvent.Invoke(null, e);
        });
    }

    /// <summary>
    /// Reloads with forced refresh. The header changes only when an event comes back, but the
    /// content is always set, with a null description when the event is null. The map is rebuilt
    /// only for a returned event, and exceptions from GetEvent reach RefreshView_OnRefreshing.
    /// </summary>
    private async Task ReloadEvent()
    {
        var myEvent = await _contentController.GetEvent(_baseEvent.EventId, true);
        Dispatcher.Dispatch(() =>
        {
            LabelTitle.IsVisible = false;
            if (myEvent != null)
            {
                if (!String.IsNullOrEmpty(myEvent.Name))
                {
                    LabelTitle.IsVisible = true;
                    LabelTitle.Text = myEvent.Name;
                    LabelTitle.BackgroundColor = myEvent.CategoryListColor;
                }

                EventDate.Text = myEvent.EventDate;
                EventTime.Text = myEvent.EventTime;
            }

            WebViewContent.Source = ContentController.CreateContent(myEvent?.Description);
        });

        if (myEvent != null)
        {
            await CreateMapAndAddressPanel(myEvent.LocationId, MapContent, true);
        }
    }
    
    /// <summary>
    /// A refresh hides the map panel first, so a venue that has since lost its position leaves the
    /// map hidden. The venue is fetched only for a positive id, and a latitude or longitude of
    /// exactly zero counts as no position.
    /// </summary>
    private async Task CreateMapAndAddressPanel(int? locationId, MapView mapView, bool forceRefreshData = false)
    {
        if (forceRefreshData)
        {
            MapPanel.IsVisible = false;
        }

        if (locationId.HasValue && locationId > 0)
        {
            _location = await _contentController.GetLocation(locationId.Value, forceRefreshData);
            
            // Wenn Positionsdaten verfügbar sind, Karte initialisieren und Pin setzen.
            if (_location != null && _location.Latitude != 0 && _location.Longitude != 0)
            {
                // Adressfenster zusammenstellen
                if (!String.IsNullOrEmpty(_location.Address))
                {
                    PanelLocation.IsVisible = true;
                    EventAddress.Text = _location.Address;
                }

                MapPanel.IsVisible = true;
                // Mapsui draws in spherical Mercator; FromLonLat takes longitude first.
                var sphericalMercatorCoordinate = SphericalMercator.FromLonLat((double)_location.Longitude, (double)_location.Latitude);
                // Zentrieren auf Veranstaltungsort
                // Set on every load, so after a refresh Home returns to the current venue.
                mapView.Map.Home = n => n.CenterOnAndZoomTo(sphericalMercatorCoordinate.ToMPoint(), mapView.Map.Navigator.Resolutions[15]);
                if (!_mapLoaded)
                {
                    // The tile layer and the Info handler are set up only on the first successful
                    // load; a refresh that reaches this point again keeps them, so Info is never
                    // subscribed twice.
                    mapView.Map.Layers.Add(new TileLayer(KnownTileSources.Create(KnownTileSource.OpenStreetMap))
                    {
                        Name = "Karte"
                    });

                    // Eventhandler zum Anzeigen des Info-Panels für eine ausgewählte Adresse
                    mapView.Info += Map_Info;
                }
                
                var marker = MapHelper.CreateMarker(_location);
                int pinRed = MapHelper.LoadBitmap("Elbenor.Resources.Images.pinred.png");
                // The previous marker layer is removed before a new one is added, so each refresh
                // shows a single pin.
                var layer = mapView.Map.Layers.FirstOrDefault(l => l.Name == "Marker");
                if (layer != null)
                {
                    mapView.Map.Layers.Remove(layer);
                }
                
                layer = new Mapsui.Layers.Layer("Marker")
                {
                    Style = new Mapsui.Styles.SymbolStyle
                    {
                        SymbolType = Mapsui.Styles.SymbolType.Ellipse,
                        BitmapId = pinRed
                    },
                    DataSource = new Mapsui.Providers.MemoryProvider([marker]),
                    IsMapInfoLayer = true
                };
                mapView.Map.Layers.Add(layer);

                // Centers on the venue on every load, not only on the first one.
                mapView.Map.Navigator.CenterOnAndZoomTo(sphericalMercatorCoordinate.ToMPoint(), mapView.Map.Navigator.Resolutions[15]);
                _mapLoaded = true;
            }
        }
    }

    /// <summary>
    /// Missing name, address or description fields give empty text. Phone and website rows collapse
    /// to height 0 when their field is absent and take a height of 20 when it is present.
    /// </summary>
    private void SetInfoText(IFeature feature)
    {
        LabelInfoName.Text = feature["Name"] != null ? $"{feature["Name"]}" : string.Empty;
        LabelInfoAddress.Text = feature["Address"] != null ? $"{feature["Address"]}" : string.Empty;
        if (feature["Phone"] != null)
        {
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
        
        LabelInfoDescription.Text = feature["Description"] != null ? $"{feature["Description"]}" : string.Empty;
    }
    
    /// <summary>
    /// Reloads only with internet access; otherwise the spinner simply stops. IsRefreshing is reset
    /// in every case, including after an error toast.
    /// </summary>
    private async void RefreshView_OnRefreshing(object sender, EventArgs e)
    {
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            try
            {
                await ReloadEvent();
            }
            catch (Exception ex)
            {
                App.ShowToast(ex.Message, ToastDuration.Long, ToastType.Error);
            }
        }
        
        RefreshView.IsRefreshing = false;

    }
}
