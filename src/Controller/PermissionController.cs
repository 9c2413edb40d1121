/*
 * Checks a location permission and requests it if it is not yet granted, returning the final
 * status. An alert is shown only when the request was refused and both title and message are
 * non-empty. A permission that is already granted is neither requested nor alerted. The two
 * methods differ only in the permission asked for: while in use or always.
 */
using Microsoft.Maui.ApplicationModel;

namespace Elbenor.Controller
{
    public class PermissionController
    {
        public static async Task<PermissionStatus> CheckLocationWhenInUsePermission(ContentPage page, string? title = null, string? message = null)
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted && !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(message))
                {
                    await page.DisplayAlert(title, message, "OK");
                }
            }

            return status;
        }

        public static async Task<PermissionStatus> CheckLocationAlwaysPermission(ContentPage page, string? title = null, string? message = null)
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationAlways>();
                if (status != PermissionStatus.Granted && !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(message))
                {
                    await page.DisplayAlert(title, message, "OK");
                }
            }

            return status;
        }
    }
}
