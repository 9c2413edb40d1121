/*
 * With internet access, asks the Shiny push manager for permission. If access is granted with a
 * non-empty token, that token is saved to preferences; otherwise nothing is stored.
 */
using Microsoft.Maui.Networking;
using Shiny;
using Shiny.Hosting;
using Shiny.Push;

namespace Elbenor.Services;

public class PushService
{
    public static async Task CheckPermission()
    {
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            if (Host.Current.Services.GetService(typeof(IPushManager)) is IPushManager pushManager)
            {
                var result = await pushManager.RequestAccess();

                if (result.Status == AccessState.Available && !string.IsNullOrEmpty(result.RegistrationToken))
                {
                    SettingService.SetPushToken(result.RegistrationToken);
                }
            }
        }
    }
}
