/*
 * Non-exported, sticky Android service. When a stored emergency ID exists and its time is less
 * than an hour old, it fetches a high-accuracy position in the background and sends it through the
 * security controller.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Elbenor.Controller;
using Elbenor.Helper;
using Elbenor.Services;
using Microsoft.Maui.Devices.Sensors;

namespace Elbenor.Platforms.Android.Services;

[Service(Exported = false)]
public class EmergencyCallService : global::Android.App.Service
{
    public override IBinder OnBind(Intent? intent)
    {
        // Returning null means clients cannot bind; the service can only be started.
        return null!;
    }

    public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
    {
        var settingService = new SettingService();

        if (settingService.EmergencyGuid != Guid.Empty)
        {
            // EmergencyTime is compared with UtcNow, so it must be stored in UTC; a time set 59
            // minutes ago still triggers a send.
            if(DateTime.UtcNow.Subtract(settingService.EmergencyTime).TotalHours < 1)
            {
                try
                {
                    // The work runs detached, so OnStartCommand returns at once, and the catch
                    // covers only starting the task, not failures inside it.
                    Task.Run(async () =>
                    {
                        var securityController = ServiceHelper.GetService<ISecurityController>();
                        var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High));

                        // A fix with a coordinate of exactly 0 is skipped as no position; west of
                        // Greenwich and south of the equator are sent like any other.
                        if (location != null && location.Latitude != 0 && location.Longitude != 0)
                        {
                            await securityController.SendEmergencyCall(location, false);
                        }
                    });
                }
                catch (Exception)
                {
                }
            }
        }

        return StartCommandResult.Sticky;
    }
}
