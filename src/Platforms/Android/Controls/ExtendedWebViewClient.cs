/*
 * Android web client that passes page start and finish on to the MAUI ExtendedWebView as
 * Navigating and Navigated events. When a page finishes, it also sets the view's height request to
 * the page's content height.
 */
using Android.Graphics;
using Android.Webkit;
using Elbenor.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using WebView = Android.Webkit.WebView;

namespace Elbenor.Platforms.Android.Controls;

public class ExtendedWebViewClient : WebViewClient
{
    private readonly ExtendedWebView _webView;

    public ExtendedWebViewClient(ExtendedWebView webView)
    {
        _webView = webView;
    }

    public override void OnPageStarted(WebView? view, string? url, Bitmap? favicon)
    {
        // The navigating arguments carry only the URL, with no source object.
        var eventArgs = new WebNavigatingEventArgs(Microsoft.Maui.WebNavigationEvent.NewPage, null!, url);
        _webView.FireNavigating(eventArgs);

        base.OnPageStarted(view, url, favicon);
    }

    public override async void OnPageFinished(WebView? view, string? url)
    {
        if (view != null)
        {
            var count = 10;

            // Waits up to 10 × 100 ms, about one second, for layout to report a height; if it is
            // still 0 after that, the height request is set to 0.
            while (view.ContentHeight == 0 && count-- > 0)
            {
                await Task.Delay(100);
            }

            _webView.HeightRequest = view.ContentHeight;
            var webViewSource = new UrlWebViewSource { Url = url };
            var webViewEventArgs = new WebNavigatedEventArgs(Microsoft.Maui.WebNavigationEvent.NewPage, webViewSource, url!, WebNavigationResult.Success);
            _webView.FireNavigated(webViewEventArgs);
        }

        base.OnPageFinished(view, url);
    }
}
