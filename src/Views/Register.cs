/*
 * Registration page that checks the three entry fields and network access, then opens the Privacy
 * page modally and waits for its Finished event. If the user accepts, it sends a RegistrationDto
 * with a new GUID and device data through IElbenorApi. On success it stores that GUID, clears the
 * saved username and password, and returns to the root page. Otherwise it shows a toast with the
 * failure message.
 */
using System.Diagnostics.CodeAnalysis;
using Elbenor.Dto;
using Elbenor.Events;
using Elbenor.Helper;
using Elbenor.Services;
using Microsoft.Maui.Networking;

namespace Elbenor.Views;

[SuppressMessage("ReSharper", "UsageOfDefaultStructEquality")]
public partial class Register : ContentPage
{
    private readonly IElbenorApi _elbenorApi;
    private readonly ISettingService _settingService;

    public Register()
    {
        _elbenorApi = ServiceHelper.GetService<IElbenorApi>();
        _settingService = ServiceHelper.GetService<ISettingService>();
        
        InitializeComponent();
    }

    private async void ButtonRegister_OnClicked(object sender, EventArgs e)
    {
        // Whitespace-only text passes this check; only null or empty fields are rejected.
        if (!string.IsNullOrEmpty(EditFirstname.Text) && !string.IsNullOrEmpty(EditLastname.Text) && !string.IsNullOrEmpty(EditPhoneSuffix.Text))
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var privacyPage = new Privacy();
                // The handler below closes this modal itself, whatever the user chose.
                privacyPage.Finished += PrivacyPage_Finished;

                await Navigation.PushModalAsync(privacyPage);
            }
            else
            {
                App.ShowToast("Bitte überprüfen Sie Ihre Internet Verbindung.", Enums.ToastDuration.Long, Enums.ToastType.Error);
            }
        }
        else
        {
            App.ShowToast("Bitte füllen Sie alle Felder aus!", Enums.ToastDuration.Short, Enums.ToastType.Info);
        }
    }

    private async void PrivacyPage_Finished(object sender, PrivacyEventArgs e)
    {
        await Navigation.PopModalAsync();
        
        if (e.Accepted)
        {
            var info = new DeviceInformation();

            var registration = new RegistrationDto
            {
                DeviceId = info.DeviceId,
                OsName = info.OsName,
                RegisterGuid = Guid.NewGuid(),
                Firstname = Functions.FixNameCases(EditFirstname.Text),
                Lastname = Functions.FixNameCases(EditLastname.Text),
                PhoneSuffix = EditPhoneSuffix.Text
            };

            App.ShowLoading(true, "Freischaltung anfordern...", false);

            ResultDto result = null;
            
            try
            {
                // Connectivity is checked again here. When offline, result stays null and the
                // generic failure message below is shown.
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    result = await _elbenorApi.RegisterDevice(registration);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }

            // This covers no network, a thrown exception and a null reply alike.
            if (result == null)
            {
                result = new ResultDto
                {
                    Success = false,
                    Message = "Es ist ein Fehler beim Anfordern der Freischaltung aufgetreten."
                };
            }

            App.ShowLoading(false, "Freischaltung anfordern...", false);

            if (result.Success)
            {
                // Format "N" gives 32 hex digits without hyphens.
                _settingService.RegisterGuid = registration.RegisterGuid.ToString("N");
                // Saved credentials are cleared after a successful request.
                _settingService.Username = string.Empty;
                _settingService.Password = string.Empty;

                await Navigation.PopToRootAsync();
                
                App.ShowToast("Ihre Freischaltung wurde beantragt.", Enums.ToastDuration.Long, Enums.ToastType.Success);
            }
            else if (result.Message != null)
            {
                // A failed result with a null Message shows no toast at all.
                App.ShowToast(result.Message, Enums.ToastDuration.Long, Enums.ToastType.Info);
            }
        }
    }

    private async void ButtonCancel_OnClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
}
