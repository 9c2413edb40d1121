/*
 * Hooks into the shared MAUI WebView mapper on Android so each ExtendedWebView gets an
 * ExtendedWebViewClient, which reports page start and finish back to that control.
 */
using Android.Webkit;
using Elbenor.Controls;
using Elbenor.Platforms.Android.Controls;
using Microsoft.Maui.Handlers;

namespace Elbenor.Handlers;

public class ExtendedWebViewHandler
{
    public static void AppendMapping()
    {
        WebViewHandler.Mapper.AppendToMapping("ExtendedWebView", (handler, view) =>
        {
            if (view is ExtendedWebView webView)
                handler.PlatformView.SetWebViewClient(new ExtendedWebViewClient(webView));
        });
    }
}
