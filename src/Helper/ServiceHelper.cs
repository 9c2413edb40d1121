/*
 * Static holder for the app's service provider and navigation; Initialize must run before
 * GetService is called, or the lookup runs against a null provider.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Elbenor.Helper;

public static class ServiceHelper
{
    public static IServiceProvider Services { get; private set; }

    public static INavigation Navigation { get; private set; }

    public static void InitializeNavigation(INavigation navigation)
    {
        Navigation = navigation;
    }

    public static void Initialize(IServiceProvider serviceProvider)
    {
        Services = serviceProvider;
    }

    public static T GetService<T>() => Services.GetService<T>();
}
