/*
 * Web view with its own Navigating and Navigated events, raised only when code calls
 * FireNavigating or FireNavigated; with no subscribers those calls do nothing.
 */
using System;
using Microsoft.Maui.Controls;

namespace Elbenor.Controls;

public class ExtendedWebView : WebView
{
    public event EventHandler<WebNavigatingEventArgs> Navigating;

    public event EventHandler<WebNavigatedEventArgs> Navigated;

    public void FireNavigating(WebNavigatingEventArgs e)
    {
        Navigating?.Invoke(this, e);
    }

    public void FireNavigated(WebNavigatedEventArgs e)
    {
        Navigated?.Invoke(this, e);
    }
}
