/*
 * Shows a web page in a WebView and reports the user's choice through Finished: the accept button
 * sends Accepted true and the cancel button sends false.
 */
using System;
using Elbenor.Events;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Elbenor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Privacy : ContentPage
    {
        /// <summary>
        /// With no subscriber, both buttons do nothing.
        /// </summary>
        public event EventHandler<PrivacyEventArgs> Finished;
        
        public Privacy()
        {
            InitializeComponent();
            WebViewContent.Navigated += WebViewContent_Navigated;
        }

        private void WebViewContent_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // The height grows with each finished navigation: two navigations add 40.
            WebViewContent.HeightRequest += 20;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Setting Source on every appearance reloads the page, so each return to the page adds
            // another 20 to its height.
            WebViewContent.Source = "https://www.app-host.example/Home/Datenschutz";
        }

        private void ButtonAccept_OnClicked(object sender, System.EventArgs e)
        {
            this.Finished?.Invoke(this, new PrivacyEventArgs { Accepted = true });
        }

        private void ButtonCancel_OnClicked(object sender, System.EventArgs e)
        {
            this.Finished?.Invoke(this, new PrivacyEventArgs { Accepted = false });
        }
    }
}
