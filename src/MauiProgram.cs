/*
 * Builds the MAUI host by registering the app, plugin integrations and fonts. It also initialises
 * the dialog library when the Android application is created, and registers services, controllers
 * and the Refit API client. After building, it hands the service provider to ServiceHelper, for
 * code that resolves services statically, and configures the global AutoMapper.
 */
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;

using Elbenor.Controller;
using Elbenor.Handlers;
using Elbenor.Helper;
using Elbenor.Platforms.Android.Services;
using Elbenor.Services;
using System.Net.Http.Headers;

using FFImageLoading.Maui;
using Refit;
using Shiny;
using SkiaSharp.Views.Maui.Controls.Hosting;

namespace Elbenor;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseShiny()
            .UseFFImageLoading()
            .UseSkiaSharp(true, false)
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("elbenor.ttf", "elbenor");
            })
            .ConfigureLifecycleEvents(events =>
            {
                // Only used to initialize the Dialog since HandlerChanging is too slow.
                events.AddAndroid(android =>
                {
                    android.OnApplicationCreate(UserDialogs.Init);
                });
            });

        builder.Services.AddMemoryCache();
        builder.Services.AddSingleton<ISettingService, SettingService>();
        builder.Services.AddSingleton<DataController>();
        builder.Services.AddSingleton<ILocationRepository, LocationRepository>();
        builder.Services.AddScoped<IAuthTokenService, AuthTokenService>();

        // The token getter builds a new AuthTokenService for each request, instead of using the
        // registered scoped one, and returns the bearer token for the request message.
        builder.Services.AddRefitClient<IElbenorApi>(new RefitSettings()
        {
            AuthorizationHeaderValueGetter = (message, _) =>
            {
                var authService = new AuthTokenService();
                return new ValueTask<string>(authService.GetBearerTokenAsync(message)!);
            }
        }).ConfigureHttpClient(c =>
        {
            c.BaseAddress = new Uri(Globals.ServerUrl);
            // Advertises gzip so the server may compress its responses.
            c.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
        });

        builder.Services.AddScoped<IContentController, ContentController>();
        builder.Services.AddScoped<ISecurityController, SecurityController>();

        builder.Services.AddPushFirebaseMessaging<PushNotificationDelegate>();

        ExtendedWebViewHandler.AppendMapping();

        var app = builder.Build();
        // This must follow Build, because the provider exists only then, and App and its OnStart
        // resolve controllers through ServiceHelper.
        ServiceHelper.Initialize(app.Services);

        Globals.ConfigureAutoMapper();
        
        return app;
    }
}
