// Stand-in for SkiaSharp.Views.Maui.Controls' hosting call. The app draws no Skia views, so the
// registration has nothing to register on this host.
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder, bool registerRenderers = true, bool replaceHandlers = false) => builder;
}
