/*
 * Settings page that lets the user enter, verify and store login credentials, open registration,
 * and start a full content download. On each appearance it asks the content controller whether a
 * stored login still exists and offers to wipe the username, password, registration id and cache.
 * It then sets the registration button and lock panel from the registration id. The first
 * appearance without a registration id pushes the Register page instead of filling the fields.
 * Saving stores credentials only after the controller accepts them, and the download handler gates
 * on connectivity, login and WiFi confirmations.
 */
using Elbenor.Controller;
using Elbenor.Enums;
using Elbenor.Helper;
using Elbenor.Services;

namespace Elbenor.Views;

public partial class EditSettings
{
    private readonly ISettingService _settingService;
    private readonly IContentController _contentController;
    /// <summary>
    /// Set to false only when an appearance finds no registration id and pushes Register, and never
    /// reset, so the return from Register and later appearances don't push it again.
    /// </summary>
    private bool _isFirstTime = true;
    
    public EditSettings()
    {
        InitializeComponent();
        
        // Both services are resolved here in the constructor, so they are set before OnAppearing
        // uses them.
        _settingService = ServiceHelper.GetService<ISettingService>();
        _contentController = ServiceHelper.GetService<IContentController>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        // The validity check runs only when a username is stored; an empty username skips the
        // controller call.
        if (!string.IsNullOrEmpty(_settingService.Username))
        {
            var loginStillExists = await _contentController.CheckIfLoginStillExists();
            if (!loginStillExists)
            {
                var result =
                    await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(
                        "Ihre Anmeldedaten scheinen nicht mehr gültig zu sein. Möchten Sie diese entfernen?", "Hinweis",
                        "Ja", "Nein");
                // Declining keeps the stale credentials, and the branch below still shows them as
                // active if a password is also stored.
                if (result)
                {
                    _settingService.Username = string.Empty;
                    _settingService.Password = string.Empty;
                    _settingService.RegisterGuid = string.Empty;
                    await _contentController.ClearCache();
                }
            }
        }

        // An empty registration id, including one just wiped above, shows the registration button
        // and the closed-lock hint.
        if (string.IsNullOrEmpty(_settingService.RegisterGuid))
        {
            ButtonRegistration.IsVisible = true;
            PanelInformationText.Text =
                "Durch betätigen des Buttons können Sie sich für den internen Bereich der App freischalten lassen.";
            PanelInformationImage.Source = "icon_closed_lock_lines_gray.png";
        }
        else
        {
            ButtonRegistration.IsVisible = false;
        }

        // Returning from Register runs OnAppearing again with the flag already false, so it lands
        // in the else branch.
        if (_isFirstTime && string.IsNullOrEmpty(_settingService.RegisterGuid))
        {
            // Seite noch nicht geöffnet
            _isFirstTime = false;
            await Navigation.PushAsync(new Register());
        }
        else
        {
            // Fields are filled only when both username and password are stored; otherwise the
            // panel keeps whatever text was set earlier.
            if (!string.IsNullOrEmpty(_settingService.Username) && !string.IsNullOrEmpty(_settingService.Password))
            {
                // Anmeldedaten werden bereits genutzt
                PanelInformationText.Text = "Sie sind freigeschaltet für den internen Bereich.";
                PanelInformationImage.Source = "icon_open_lock_gray.png";
                EditUsername.Text = _settingService.Username;
                EditPassword.Text = _settingService.Password;
            }
        }
    }

    private async void ButtonSave_OnClicked(object? sender, EventArgs e)
    {
        // Switch on with both fields filled verifies the login, switch on with an empty field
        // shows a toast and stays, and switch off leaves the page without saving.
        if (SwitchEditAccount.IsToggled && !string.IsNullOrEmpty(EditUsername.Text) &&
            !string.IsNullOrEmpty(EditPassword.Text))
        {
            App.ShowLoading(true, "Prüfe Login...");
            var res = await _contentController.CheckLogin(EditUsername.Text, EditPassword.Text,
                _settingService.PushToken, _settingService.DeviceId);
            App.ShowLoading(false, "Lade...");
            // Item1 is the success flag; Item2 is the message appended to the failure toast.
            if (res.Item1)
            {
                _settingService.Username = EditUsername.Text;
                _settingService.Password = EditPassword.Text;
                if (string.IsNullOrEmpty(_settingService.RegisterGuid))
                {
                    // A non-empty placeholder id hides the registration button and stops the
                    // automatic Register push on later appearances.
                    _settingService.RegisterGuid = "manuell";
                }

                await _contentController.ClearCache();
                await Navigation.PopToRootAsync();
            }
            else
            {
                App.ShowToast($"Login nicht erfolgreich. {res.Item2}", ToastDuration.Long, ToastType.Info);
            }
        }
        else if (SwitchEditAccount.IsToggled)
        {
            App.ShowToast("Bitte füllen Sie alle Felder aus!", ToastDuration.Short, ToastType.Info);
        }
        else
        {
            await Navigation.PopAsync();
        }
    }

    private async void ButtonCancel_OnClicked(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private void SwitchShowPassword_OnToggled(object? sender, ToggledEventArgs e)
    {
        // The switch means "show password", so masking is its inverse.
        EditPassword.IsPassword = !e.Value;
    }

    private void SwitchEditAccount_OnToggled(object? sender, ToggledEventArgs e)
    {
        SetAccount(e.Value);
    }

    private void SetAccount(bool enable)
    {
        // Runs through the dispatcher so all six controls change their enabled state together on
        // the UI thread.
        Dispatcher.Dispatch(() =>
        {
            LabelPassword.IsEnabled = enable;
            EditPassword.IsEnabled = enable;
            LabelUsername.IsEnabled = enable;
            EditUsername.IsEnabled = enable;
            LabelShowPassword.IsEnabled = enable;
            SwitchShowPassword.IsEnabled = enable;
        });
    }

    private async void ButtonRegistration_OnClicked(object? sender, EventArgs e)
    {
        await Navigation.PushAsync(new Register());
    }

    private async void ButtonCompleteDownload_OnClicked(object? sender, EventArgs e)
    {
        var doDownload = false;

        // Only full internet access counts; any other state shows the error toast and skips the
        // download.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            // A stored username counts as already unlocked and skips the limited-content prompt.
            var downloadConfirmed = !string.IsNullOrEmpty(_settingService.Username);
            if (!downloadConfirmed)
            {
                downloadConfirmed = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(
                    "Sie sind nicht für die App freigeschaltet. Der Inhalt ist auf den öffentlich sichtbaren Teil begrenzt. Möchten Sie den Inhalt trotzdem herunterladen?",
                    "App nicht freigeschaltet", "Ja", "Nein");
            }

            if (downloadConfirmed)
            {
                // Any WiFi profile in the list is enough; without one the user must confirm the
                // download.
                var connectionConfirmed = Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
                if (!connectionConfirmed)
                {
                    connectionConfirmed = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(
                        "Sie haben keine WLAN Verbindung. Möchten Sie den Inhalt trotzdem herunterladen?",
                        "Kein WLAN", "Ja", "Nein");
                }

                if (connectionConfirmed)
                {
                    doDownload = true;
                }
            }
        }
        else
        {
            App.ShowToast("Es kann keine Verbindung zum Internet hergestellt werden.", ToastDuration.Long,
                ToastType.Error);
        }


        if (doDownload)
        {
            try
            {
                // On failure the catch hides the loading indicator, writes the exception to Trace
                // and shows an error toast.
                await _contentController.DownloadContent();
            }
            catch (Exception ex)
            {
                App.ShowLoading(false, "Lade...");
                System.Diagnostics.Trace.WriteLine(ex);
                App.ShowToast("Es ist ein Fehler beim herunterladen aufgetreten.", ToastDuration.Long, ToastType.Error);
            }
        }
    }
}
