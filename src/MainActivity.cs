/*
 * Defines the Android launcher activity, which also receives push notification click intents and,
 * when it is created, schedules EmergencyCallService to run repeatedly.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Elbenor.Platforms.Android.Services;

namespace Elbenor;

[Activity(
    Theme = "@style/ElbenorTheme",
    MainLauncher = true,
    LaunchMode = LaunchMode.SingleTop,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
[IntentFilter(new[] { Shiny.ShinyPushIntents.NotificationClickAction }, Categories = new[] { Android.Content.Intent.CategoryDefault })]
public class MainActivity : Microsoft.Maui.MauiAppCompatActivity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // An alarm with a matching pending intent replaces the earlier one, so recreating the
        // activity does not stack alarms.
        PendingIntent alarmIntent = PendingIntent.GetService(this, 0, new Intent(this, typeof(EmergencyCallService)), PendingIntentFlags.Immutable);

        Android.App.AlarmManager alarmManager = this.GetSystemService(AlarmService).JavaCast<Android.App.AlarmManager>();
        if (alarmIntent != null && alarmManager != null)
        {
            // The trigger time counts from boot, so after a minute of uptime the first alarm is
            // already due and fires at once, then repeats about every 60 seconds.
            alarmManager.SetRepeating(AlarmType.ElapsedRealtime, 60000, 60000, alarmIntent);
        }
    }
}
