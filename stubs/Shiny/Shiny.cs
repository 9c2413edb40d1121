// Stand-in for Shiny's hosting and Firebase push parts, with only the members the app calls. The
// push manager gives the phone a registration token (new for the device, then kept) and hands new
// tokens and push messages that reach the phone to the app's push delegate.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Shiny.Push;

namespace Shiny
{
    public enum AccessState
    {
        Unknown,
        NotSupported,
        Denied,
        Available
    }

    public static class ShinyPushIntents
    {
        public const string NotificationClickAction = "SHINY_PUSH_NOTIFICATION_CLICK";
    }

    public static class ShinyExtensions
    {
        /// <summary>Makes Host.Current.Services the app's services once the app is built.</summary>
        public static MauiAppBuilder UseShiny(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IMauiInitializeService, Hosting.Host.HostInitializer>();
            return builder;
        }

        /// <summary>Registers the push manager and the app's push delegate.</summary>
        public static IServiceCollection AddPushFirebaseMessaging<TDelegate>(this IServiceCollection services) where TDelegate : class, IPushDelegate
        {
            services.AddSingleton<IPushDelegate, TDelegate>();
            services.AddSingleton<IPushManager, PushManager>();
            return services;
        }
    }
}

namespace Shiny.Hosting
{
    public class Host
    {
        private Host(IServiceProvider services)
        {
            Services = services;
        }

        public static Host Current { get; private set; }

        public IServiceProvider Services { get; }

        internal sealed class HostInitializer : IMauiInitializeService
        {
            public void Initialize(IServiceProvider services) => Current = new Host(services);
        }
    }
}

namespace Shiny.Push
{
    public record PushAccessState(AccessState Status, string RegistrationToken);

    public class PushNotification
    {
        public PushNotification(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public interface IPushDelegate
    {
        Task OnNewToken(string token);
        Task OnReceived(PushNotification notification);
        Task OnEntry(PushNotification notification);
    }

    public interface IPushManager
    {
        Task<PushAccessState> RequestAccess();
    }

    public class PushManager : IPushManager
    {
        private const string TokenKey = "shiny_push_token";
        private readonly IEnumerable<IPushDelegate> _delegates;

        public PushManager(IEnumerable<IPushDelegate> delegates)
        {
            _delegates = delegates;
        }

        public async Task<PushAccessState> RequestAccess()
        {
            var token = Preferences.Get(TokenKey, string.Empty);
            if (string.IsNullOrEmpty(token))
            {
                token = Guid.NewGuid().ToString("N");
                Preferences.Set(TokenKey, token);
                foreach (var pushDelegate in _delegates)
                    await pushDelegate.OnNewToken(token);
            }
            return new PushAccessState(AccessState.Available, token);
        }

        /// <summary>A push message reaches the phone.</summary>
        public async Task Receive(IDictionary<string, string> data)
        {
            foreach (var pushDelegate in _delegates)
                await pushDelegate.OnReceived(new PushNotification(data));
        }

        /// <summary>The user taps a push message.</summary>
        public async Task Open(IDictionary<string, string> data)
        {
            foreach (var pushDelegate in _delegates)
                await pushDelegate.OnEntry(new PushNotification(data));
        }
    }
}
