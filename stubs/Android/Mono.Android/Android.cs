// Stand-in for the Android (Mono.Android), AndroidX and Foundation types that the app calls. It
// plays the phone's part only: activities and services are plain objects, the alarm manager
// really schedules its services, windows keep whether their system bars are hidden and the web
// view reports page loads to its client.
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer,
        TransferLocalRef
    }

    public static class JavaObjectExtensions
    {
        /// <summary>
        /// An object of another type gives null in this stub, unlike Mono.Android, whose JavaCast
        /// throws an InvalidCastException.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => instance as T;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";

        private static readonly AlarmManager Alarms = new();

        /// <summary>All contexts of the phone share its one alarm manager.</summary>
        public Java.Lang.Object GetSystemService(string name) => name == AlarmService ? Alarms : null;

        public static AlarmManager AlarmManager => Alarms;
    }

    public class Intent : Java.Lang.Object
    {
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent(Context context, Type type)
        {
            ComponentType = type;
        }

        public Type ComponentType { get; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Standard,
        SingleTop
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new();

        public bool DecorFitsSystemWindows { get; set; } = true;

        /// <summary>Bar types (WindowInsetsCompat.Type) that are hidden right now.</summary>
        public int HiddenBars { get; set; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public class Application : Context
    {
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }

    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent, int requestCode)
        {
            Intent = intent;
            RequestCode = requestCode;
        }

        public Intent Intent { get; }

        public int RequestCode { get; }

        /// <summary>
        /// Context and flags are ignored and each call makes a new object, unlike Android, which
        /// hands back the existing pending intent for an equal intent and request code and honours
        /// UpdateCurrent.
        /// </summary>
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent, requestCode);
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    /// <summary>
    /// Keeps one repeating alarm per service and request code; when an alarm is due, the phone's
    /// main thread creates the service it names and calls OnStartCommand, as Android does.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        private readonly List<Alarm> _alarms = new();
        private int _startId;

        private sealed class Alarm
        {
            public PendingIntent Operation;
            public TimeSpan Interval;
            public Timer Timer;
        }

        /// <summary>
        /// The alarm type is ignored and triggerAtMillis counts as a delay from now, whereas
        /// Android reads it as an absolute time on the wall clock or since boot.
        /// </summary>
        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            lock (_alarms)
            {
                // Setting an alarm with an equal intent replaces the earlier one.
                Cancel(operation);
                var alarm = new Alarm { Operation = operation, Interval = TimeSpan.FromMilliseconds(intervalMillis) };
                alarm.Timer = new Timer(_ => Host.Looper.Main?.Post(() => Fire(alarm)), null, TimeSpan.FromMilliseconds(triggerAtMillis), alarm.Interval);
                _alarms.Add(alarm);
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                // Alarms match on service type and request code only; Android compares the whole
                // intent (action, data, categories and component) together with the request code.
                foreach (var alarm in _alarms.Where(a => a.Operation.Intent.ComponentType == operation.Intent.ComponentType && a.Operation.RequestCode == operation.RequestCode).ToList())
                {
                    alarm.Timer.Dispose();
                    _alarms.Remove(alarm);
                }
            }
        }

        /// <summary>The scheduled alarms as service name and interval.</summary>
        public IReadOnlyList<(Type Service, TimeSpan Interval)> Scheduled
        {
            get
            {
                lock (_alarms)
                    return _alarms.Select(a => (a.Operation.Intent.ComponentType, a.Interval)).ToList();
            }
        }

        /// <summary>Fires every scheduled alarm now, on the calling (main) thread.</summary>
        public void FireAll()
        {
            List<Alarm> alarms;
            lock (_alarms)
                alarms = _alarms.ToList();
            alarms.ForEach(Fire);
        }

        /// <summary>Drops every alarm; a new phone boots without them.</summary>
        public void Reset()
        {
            lock (_alarms)
            {
                _alarms.ForEach(a => a.Timer.Dispose());
                _alarms.Clear();
            }
        }

        private void Fire(Alarm alarm)
        {
            var service = (Service)Activator.CreateInstance(alarm.Operation.Intent.ComponentType);
            service.OnStartCommand(alarm.Operation.Intent, StartCommandFlags.None, Interlocked.Increment(ref _startId));
        }
    }
}

namespace Android.Webkit
{
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    /// <summary>
    /// The phone's web view: loading a page reports its start and end to the client, as Android
    /// does; a loaded page has a height.
    /// </summary>
    public class WebView : Java.Lang.Object
    {
        private WebViewClient _client = new();

        public string Url { get; private set; }

        public int ContentHeight { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void LoadUrl(string url)
        {
            _client.OnPageStarted(this, url, null);
            Url = url;
            // Nothing is fetched: both callbacks run at once on the calling thread and the height
            // is fixed, while Android loads the page asynchronously and calls OnPageFinished
            // later.
            ContentHeight = 400;
            _client.OnPageFinished(this, url);
        }
    }

    public static class PlatformViewExtensions
    {
        /// <summary>On Android a web view handler's platform view is the Android web view.</summary>
        public static void SetWebViewClient(this object platformView, WebViewClient client) => ((WebView)platformView).SetWebViewClient(client);
    }
}

namespace AndroidX.Core.View
{
    public static class WindowCompat
    {
        public static void SetDecorFitsSystemWindows(Android.Views.Window window, bool decorFitsSystemWindows) => window.DecorFitsSystemWindows = decorFitsSystemWindows;

        public static WindowInsetsControllerCompat GetInsetsController(Android.Views.Window window, Android.Views.View view) => new(window);
    }

    public class WindowInsetsControllerCompat
    {
        public const int BehaviorShowTransientBarsBySwipe = 2;

        private readonly Android.Views.Window _window;

        public WindowInsetsControllerCompat(Android.Views.Window window)
        {
            _window = window;
        }

        public int SystemBarsBehavior { get; set; }

        public void Hide(int types) => _window.HiddenBars |= types;

        public void Show(int types) => _window.HiddenBars &= ~types;
    }

    public static class WindowInsetsCompat
    {
        public static class Type
        {
            public static int StatusBars() => 1;

            public static int NavigationBars() => 2;
        }
    }
}

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
