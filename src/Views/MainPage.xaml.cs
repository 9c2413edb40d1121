/*
 * Runs the app's start page: a top area that shows either a random header image or a warning or
 * danger panel for the current security message, a navigation list of top menu items, and a
 * toolbar with info, settings and, for users with a username, an emergency call. Each appearance
 * runs SetTopPanel, CheckRegistration, BuildToolbar and BuildTopMenu in that order inside one try,
 * so an exception in one step skips the later ones. SetTopPanel fills _messageId and
 * _isSecurityCase, which SetSecurityState and the list selection handler then use. The two layout
 * methods place the panels and the list for portrait or landscape, and they reload the header
 * image only after TopImage_OnSuccess has marked it as loaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FFImageLoading.Maui;
using Elbenor.Controller;
using Elbenor.Controls;
using Elbenor.Dto;
using Elbenor.Enums;
using Elbenor.Helper;
using Elbenor.Models;
using Elbenor.Services;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using MenuItem = Elbenor.Models.MenuItem;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace Elbenor.Views;

public partial class MainPage : ElbenorContentPage {
    readonly ISecurityController _securityController;
    readonly IContentController _contentController;
    readonly ISettingService _settingService;
    /// <summary>
    /// Id of the last security message, taken from SetTopPanel and sent with each security
    /// response; it keeps its old value when the state is Safe or unknown.
    /// </summary>
    int _messageId;
    /// <summary>
    /// True only while the danger panel shows a message not yet answered; SetTopPanel resets it to
    /// false before each check.
    /// </summary>
    bool _isSecurityCase;
    /// <summary>
    /// Stays false until the first OnAppearing finishes, so the activity indicator only shows on
    /// the first appearance.
    /// </summary>
    bool _pageLoaded;
    /// <summary>
    /// Set by TopImage_OnSuccess; until then there is no loaded image to redraw after an
    /// orientation change.
    /// </summary>
    bool _imageLoaded;

    public MainPage() {
        InitializeComponent();

        _settingService = ServiceHelper.GetService<ISettingService>();
        _contentController = ServiceHelper.GetService<IContentController>();
        _securityController = ServiceHelper.GetService<ISecurityController>();
    }

    /// <summary>
    /// Landscape layout: the top panels sit in column 0 and the list in column 1, each spanning
    /// both rows; the image is fitted so all of it stays visible. The changes are dispatched to the
    /// UI thread.
    /// </summary>
    protected override void InitializeLandscapeUi() {
        Dispatcher.Dispatch(() => {
            PanelTopImage.SetValue(Grid.ColumnSpanProperty, 1);
            PanelDanger.SetValue(Grid.ColumnSpanProperty, 1);
            PanelWarning.SetValue(Grid.ColumnSpanProperty, 1);
            ListViewNavigation.SetValue(Grid.ColumnSpanProperty, 1);

            PanelTopImage.SetValue(Grid.RowSpanProperty, 2);
            PanelDanger.SetValue(Grid.RowSpanProperty, 2);
            PanelWarning.SetValue(Grid.RowSpanProperty, 2);
            ListViewNavigation.SetValue(Grid.RowSpanProperty, 2);

            PanelTopImage.SetValue(Grid.ColumnProperty, 0);
            PanelDanger.SetValue(Grid.ColumnProperty, 0);
            PanelWarning.SetValue(Grid.ColumnProperty, 0);
            ListViewNavigation.SetValue(Grid.ColumnProperty, 1);

            PanelTopImage.SetValue(Grid.RowProperty, 0);
            PanelDanger.SetValue(Grid.RowProperty, 0);
            PanelWarning.SetValue(Grid.RowProperty, 0);
            ListViewNavigation.SetValue(Grid.RowProperty, 0);

            PanelTopImage.VerticalOptions = LayoutOptions.Start;
            TopImage.Aspect = Aspect.AspectFit;
            // The image is reloaded so it is drawn again with the aspect just set.
            if (_imageLoaded) {
                TopImage.ReloadImage();
            }
        });
    }

    /// <summary>
    /// Portrait layout: the top panels take row 0 and the list row 1, each spanning both columns,
    /// with the image filling its panel.
    /// </summary>
    protected override void InitializeUi() {
        Dispatcher.Dispatch(() => {
            PanelTopImage.SetValue(Grid.ColumnSpanProperty, 2);
            PanelDanger.SetValue(Grid.ColumnSpanProperty, 2);
            PanelWarning.SetValue(Grid.ColumnSpanProperty, 2);
            ListViewNavigation.SetValue(Grid.ColumnSpanProperty, 2);

            PanelTopImage.SetValue(Grid.RowSpanProperty, 1);
            PanelDanger.SetValue(Grid.RowSpanProperty, 1);
            PanelWarning.SetValue(Grid.RowSpanProperty, 1);
            ListViewNavigation.SetValue(Grid.RowSpanProperty, 1);

            PanelTopImage.SetValue(Grid.RowProperty, 0);
            PanelDanger.SetValue(Grid.RowProperty, 0);
            PanelWarning.SetValue(Grid.RowProperty, 0);
            ListViewNavigation.SetValue(Grid.RowProperty, 1);

            PanelTopImage.SetValue(Grid.ColumnProperty, 0);
            PanelDanger.SetValue(Grid.ColumnProperty, 0);
            PanelWarning.SetValue(Grid.ColumnProperty, 0);
            ListViewNavigation.SetValue(Grid.ColumnProperty, 0);

            PanelTopImage.VerticalOptions = LayoutOptions.Fill;
            TopImage.Aspect = Aspect.AspectFill;
            if (_imageLoaded) {
                TopImage.ReloadImage();
            }
        });
    }

    protected override async void OnAppearing() {
        base.OnAppearing();

        if (!_pageLoaded) {
            ActivityIndicator.IsRunning = true;
            ActivityIndicator.IsVisible = true;
        }

        // Clearing the selection lets the user pick the same menu item again after coming back to
        // this page.
        ListViewNavigation.SelectedItem = null;
        Title = "Elbenor App";

        try {
            await SetTopPanel();
            await CheckRegistration();
            BuildToolbar();
            await BuildTopMenu();
        }
        catch (Exception e) {
            System.Diagnostics.Trace.WriteLine(e);
        }

        if (!_pageLoaded) {
            ActivityIndicator.IsRunning = false;
            ActivityIndicator.IsVisible = false;
        }
        // Set even when a step threw, so the indicator is never shown again.
        _pageLoaded = true;
    }

    void BuildToolbar() {
        // Rebuilt on every appearance, so the emergency item follows a username set or cleared on
        // the settings page.
        ToolbarItems.Clear();
        if (!string.IsNullOrEmpty(_settingService.Username)) {
            ToolbarItems.Add(new ToolbarItem("Notruf", "icon_call.png", DoEmergencyCall,
                ToolbarItemOrder.Primary));
        }

        ToolbarItems.Add(new ToolbarItem("Informationen", "icon_info_gray.png", OpenInfos,
            ToolbarItemOrder.Primary));
        ToolbarItems.Add(new ToolbarItem("Einstellungen", "icon_settings_gray.png", OpenSettings,
            ToolbarItemOrder.Primary));
    }

    async void OpenSettings() {
        await Navigation.PushAsync(new EditSettings());
    }

    async void OpenInfos() {
        await Navigation.PushAsync(new Infos());
    }

    /// <summary>
    /// Asks for location permission, tries to get a position, asks the user to confirm with a
    /// message that reflects the location state, then sends the first report and opens the dialer.
    /// A high-accuracy position, if available, is sent afterwards in a second report.
    /// </summary>
    async void DoEmergencyCall() {
        //Request permissions
        var locationPermission = await PermissionController.CheckLocationWhenInUsePermission(this,
            "Standort benötigt", "Um Ihnen bei Ihrem Notruf besser helfen zu können, benötigen wir Ihren Standort!");

        var canUseLocation = locationPermission == PermissionStatus.Granted;

        //Ask emergency
        var message = "Sind Sie sich sicher einen NOTRUF an das Organisationsteam absetzen zu wollen?";

        Location lastKnownPosition = null;
        if (canUseLocation) {
            try {
                lastKnownPosition = await Geolocation.GetLastKnownLocationAsync();
                // The low-accuracy fix replaces the last known location when it gives one. If it
                // throws or gives none, the last known location read just before it is kept.
                lastKnownPosition = await Geolocation.GetLocationAsync(
                    new GeolocationRequest(GeolocationAccuracy.Low)) ?? lastKnownPosition;
            }
            catch (FeatureNotSupportedException) {
                // Here the confirmation message stays the plain question; only the toast tells the
                // user about the missing location.
                App.ShowToast("Achtung: Standort Zugriff ist auf Ihrem Gerät nicht möglich!", ToastDuration.Long,
                    ToastType.Error);
                canUseLocation = false;
            }
            catch (FeatureNotEnabledException) {
                message =
                    "Der Standort Zugriff ist auf Ihrem Gerät nicht eingeschaltet! Bitte schalten Sie zuerst GPS ein, damit wir Ihnen besser helfen können. Möchten Sie trotzdem einen NOTRUF an das Organisationsteam absetzen?";
                canUseLocation = false;
            }
            catch (PermissionException) {
                message =
                    "Der Standort Zugriff ist auf Ihrem Gerät nicht erlaubt! Bitte erlauben Sie ihn zuerst und schalten GPS ein, damit wir Ihnen besser helfen können. Möchten Sie trotzdem einen NOTRUF an das Organisationsteam absetzen?";
                canUseLocation = false;
            }
            catch (Exception) {
            }
        }
        else {
            message =
                "Der Standort Zugriff ist auf Ihrem Gerät nicht erlaubt! Bitte erlauben Sie ihn zuerst und schalten GPS ein, damit wir Ihnen besser helfen können. Möchten Sie trotzdem einen NOTRUF an das Organisationsteam absetzen?";
        }

        // Nothing is sent when the user answers "Nein".
        if (await UserDialogs.Instance.ConfirmAsync(message, "Notruf", "Ja", "Nein")) {
            //Execute emergency call
            try {
                // The first report carries whatever position was found, which may be null, and
                // goes out before the dialer opens; if it throws, the dialer is not opened and the
                // error message is shown as a toast.
                await _securityController.SendEmergencyCall(lastKnownPosition, true);
                await Launcher.OpenAsync(new Uri("tel:" + _settingService.PhoneContactPerson));
            }
            catch (Exception x) {
                App.ShowToast("Fehler: " + x.Message, ToastDuration.Long, ToastType.Error);
            }

            //Get an updated position
            try {
                // canUseLocation is false here when the permission was refused or one of the
                // location exceptions above was caught.
                if (canUseLocation) {
                    var currentLocation =
                        await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High));
                    // A fix where the latitude or the longitude is exactly 0 is not sent.
                    if (currentLocation != null &&
                        (currentLocation.Latitude != 0 && currentLocation.Longitude != 0)) {
                        await _securityController.SendEmergencyCall(currentLocation, false);
                    }
                }
            }
            catch (Exception) {
            }
        }
    }

    /// <summary>
    /// In an unanswered security case the user must answer the security dialog first; navigation to
    /// the tapped item follows whatever the answer.
    /// </summary>
    async void ListViewNavigation_OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
        if (_isSecurityCase) {
            await OpenSecurityStateDialog();
        }

        MenuItem item = (MenuItem)e.SelectedItem;
        await _contentController.NavigateToMenuItem(Navigation, item);
    }

    async void ButtonSecuritySafe_Clicked(object sender, EventArgs e) {
        await SetSecurityState(SecurityResponseState.Safe);
    }

    async void ButtonSecurityNotSafe_Clicked(object sender, EventArgs e) {
        await SetSecurityState(SecurityResponseState.NotSafe);
    }

    async void ButtonSecurityChangeStatus_Clicked(object sender, EventArgs e) {
        await OpenSecurityStateDialog();
    }

    /// <summary>
    /// Icons are decoded before binding. When the controller returns null the list keeps its
    /// previous items.
    /// </summary>
    async Task BuildTopMenu(bool forceRefreshData = false) {
        List<MenuItem> topMenuItems = await _contentController.GetTopMenuItems(forceRefreshData);
        if (topMenuItems != null) {
            foreach (MenuItem item in topMenuItems) {
                item.Icon = Functions.DecodeEncodedNonAsciiCharacters(item.Icon);
            }

            Dispatcher.Dispatch(() => { ListViewNavigation.ItemsSource = topMenuItems; });
        }
    }

    /// <summary>
    /// The success toast appears on every appearance for which the controller reports success. A
    /// declined registration clears the stored RegisterGuid.
    /// </summary>
    async Task CheckRegistration() {
        DeviceInformation deviceInfo = new DeviceInformation();
        ResultDto result =
            await _contentController.CheckRegistration(_settingService.PushToken, deviceInfo.DeviceId);
        if (result.Success) {
            App.ShowToast("Sie sind nun für den internen Bereich freigeschaltet!", ToastDuration.Long,
                ToastType.Success);
        }
        else if (result.State == (int)RegistrationState.Declined) {
            _settingService.RegisterGuid = string.Empty;
            App.ShowToast("Ihre Freischaltung für den internen Bereich wurde abgelehnt!", ToastDuration.Long,
                ToastType.Error);
        }
    }

    /// <summary>
    /// The confirm button reports Safe and the cancel button reports NotSafe, so closing the dialog
    /// counts as not safe.
    /// </summary>
    async Task OpenSecurityStateDialog() {
        if (await UserDialogs.Instance.ConfirmAsync("Wie ist Ihr aktueller Sicherheitsstatus?", "Sicherheit",
                "Ich bin sicher", "Ich bin nicht sicher")) {
            await SetSecurityState(SecurityResponseState.Safe);
        }
        else {
            await SetSecurityState(SecurityResponseState.NotSafe);
        }
    }

    /// <summary>
    /// Only a NotSafe report tries to attach a position; without one, latitude and longitude go out
    /// as 0.
    /// </summary>
    async Task SetSecurityState(SecurityResponseState state) {
        Location position = null;
        App.ShowLoading(true, "Melde Sicherheitsstatus...", false);
        if (state == SecurityResponseState.NotSafe) {
            // For NotSafe the last known location is the fallback if the high-accuracy request
            // below fails or gives none. Without location access both throw, and the report goes
            // without one.
            try {
                position = await Geolocation.GetLastKnownLocationAsync();
                position = await Geolocation.GetLocationAsync(
                    new GeolocationRequest(GeolocationAccuracy.High)) ?? position;
            }
            catch (Exception x) {
                System.Diagnostics.Trace.WriteLine(x);
            }
        }

        var response = await _securityController.SetSecurityResponse(state, _messageId,
            (decimal)(position?.Latitude ?? 0), (decimal)(position?.Longitude ?? 0));
        App.ShowLoading(false, "Melde Sicherheitsstatus...", false);
        // On success the top panel is rebuilt, so the buttons or the own-state label show again
        // according to the stored settings.
        if (response.Success) {
            if (response.Message != null) {
                App.ShowToast(response.Message, ToastDuration.Short, ToastType.Success);
            }

            await SetTopPanel();
        }
        else if (response.Message != null) {
            App.ShowToast(response.Message, ToastDuration.Short, ToastType.Error);
        }
    }

    /// <summary>
    /// A null result or Safe shows the header image. Warning shows the warning panel. Any other
    /// state shows the danger panel, with answer buttons when LastAnsweredSecurityMessageId differs
    /// from the current message id, and otherwise the stored own state with a button to change it.
    /// </summary>
    async Task SetTopPanel() {
        //Set security information
        _isSecurityCase = false;
        var infoState = await _securityController.GetSecurityInformation();
        // A null result is treated like Safe, and the random header image is shown.
        if (infoState != null && infoState.SecurityState != SecurityState.Safe) {
            _messageId = infoState.LastSecurityMessageId;
            PanelTopImage.IsVisible = false;
            if (infoState.SecurityState == SecurityState.Warning) {
                PanelWarning.IsVisible = true;
                PanelDanger.IsVisible = false;
                // A null message leaves the label's earlier text in place.
                if (infoState.LastSecurityMessage != null) {
                    LabelWarningMessage.Text = infoState.LastSecurityMessage;
                }
            }
            else {
                PanelWarning.IsVisible = false;
                PanelDanger.IsVisible = true;
                if (infoState.LastSecurityMessage != null) {
                    LabelDangerMessage.Text = infoState.LastSecurityMessage;
                }

                // This message was already answered: the stored response is shown instead of the
                // answer buttons.
                if (_settingService.LastAnsweredSecurityMessageId == infoState.LastSecurityMessageId) {
                    ButtonSecuritySafe.IsVisible = false;
                    ButtonSecurityNotSafe.IsVisible = false;
                    LabelOwnState.IsVisible = true;
                    ButtonSecurityChangeStatus.IsVisible = true;

                    if (_settingService.CurrentSecurityResponseState == SecurityResponseState.Safe) {
                        LabelOwnState.Text = "Ich bin sicher!";
                        LabelOwnState.TextColor = Colors.DarkGreen;
                    }
                    else {
                        LabelOwnState.Text = "Ich bin nicht sicher!";
                        LabelOwnState.TextColor = Colors.Red;
                    }
                }
                else {
                    ButtonSecuritySafe.IsVisible = true;
                    ButtonSecurityNotSafe.IsVisible = true;
                    LabelOwnState.IsVisible = false;
                    ButtonSecurityChangeStatus.IsVisible = false;
                    _isSecurityCase = true;
                }
            }
        }
        else {
            PanelWarning.IsVisible = false;
            PanelDanger.IsVisible = false;
            PanelTopImage.IsVisible = true;
            // A new random image is picked each time the panel is set in the safe state, which
            // happens on every appearance.
            TopImage.Source = ContentController.GetRandomSliderImage();
        }
    }

    /// <summary>
    /// In portrait the rows are sized so the image keeps its proportions at full grid width.
    /// Example: grid 400 wide and 800 high, image 1200 by 900: 400 / 1200 * 900 = 300, which is
    /// 37.5 % of 800, so the int cast gives 37, and the rows become 37* and 63*. In landscape the
    /// row heights are left unchanged.
    /// </summary>
    void TopImage_OnSuccess(object sender, CachedImageEvents.SuccessEventArgs e) {
        Dispatcher.Dispatch(() => {
            int height = e.ImageInformation.OriginalHeight;
            int width = e.ImageInformation.OriginalWidth;
            if (Orientation == DisplayOrientation.Portrait) {
                int imageHeightPercent = (int)(MainGrid.Width / width * height / MainGrid.Height * 100);
                // A share above 60, or a negative share that a grid size of -1 before layout can
                // give, is limited to 60 so the list keeps at least 40 % of the height.
                if ((imageHeightPercent < 0) || (imageHeightPercent > 60)) {
                    imageHeightPercent = 60;
                }

                TopRowDefinition.Height = new GridLength(imageHeightPercent, GridUnitType.Star);
                ContentRowDefinition.Height = new GridLength(100 - imageHeightPercent, GridUnitType.Star);
            }

            // Set in both orientations, so later layout changes reload the image.
            _imageLoaded = true;
        });
    }
}
