namespace Elbenor.Views;

/// <summary>
/// Zeigt eine Webseite mit eigenem Titel an, z. B. Datenschutzerklärung und Impressum.
/// </summary>
public class WebPage : ContentPage
{
    public WebPage(string title, string url)
    {
        Title = title;
        Content = new WebView { Source = url };
    }
}
