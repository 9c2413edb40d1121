// Stand-in for MAUI's Android-only pieces (Microsoft.Maui's Android build): the application and
// activity classes the app derives from, the Android lifecycle events on MAUI's real lifecycle
// builder, Platform.CurrentActivity, and the iOS application delegate the AppDelegate derives from.
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public IServiceProvider Services { get; private set; }

        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        /// <summary>
        /// Builds the app, raises the Android OnApplicationCreate events and creates the MAUI
        /// application, as MAUI does when Android creates the application.
        /// </summary>
        public override void OnCreate()
        {
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            IPlatformApplication.Current = this;
            Services.GetService<ILifecycleEventService>()?.InvokeEvents<AndroidLifecycle.OnApplicationCreate>(nameof(AndroidLifecycle.OnApplicationCreate), del => del(this));
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        /// <summary>The MAUI window this activity shows.</summary>
        public IWindow MauiWindow { get; private set; }

        /// <summary>Creates the window from the app and reports it created and activated.</summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity = this;
            var platformApplication = IPlatformApplication.Current!;
            MauiWindow = platformApplication.Application.CreateWindow(new ActivationState(new MauiContext(platformApplication.Services)));
            MauiWindow.Created();
            MauiWindow.Activated();
        }
    }

    /// <summary>iOS's application delegate; iOS does not run here.</summary>
    public abstract class MauiUIApplicationDelegate
    {
        protected abstract MauiApp CreateMauiApp();
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformAndroid
    {
        private static Activity _currentActivity;

        extension(Platform)
        {
            /// <summary>The activity in front; null before the first activity is created.</summary>
            public static Activity CurrentActivity
            {
                get => _currentActivity;
                set => _currentActivity = value;
            }
        }
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public static class AndroidLifecycle
    {
        public delegate void OnApplicationCreate(Android.App.Application application);
    }

    public interface IAndroidLifecycleBuilder : ILifecycleBuilder
    {
    }

    public static class AndroidLifecycleExtensions
    {
        public static ILifecycleBuilder AddAndroid(this ILifecycleBuilder builder, Action<IAndroidLifecycleBuilder> configureDelegate)
        {
            configureDelegate(new AndroidLifecycleBuilder(builder));
            return builder;
        }

        public static IAndroidLifecycleBuilder OnApplicationCreate(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnApplicationCreate del)
        {
            lifecycle.AddEvent(nameof(AndroidLifecycle.OnApplicationCreate), del);
            return lifecycle;
        }

        private sealed class AndroidLifecycleBuilder : IAndroidLifecycleBuilder
        {
            private readonly ILifecycleBuilder _builder;

            public AndroidLifecycleBuilder(ILifecycleBuilder builder)
            {
                _builder = builder;
            }

            public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate => _builder.AddEvent(eventName, action);
        }
    }
}
