/*
 * Builds the grouped menu of the info page and acts on taps on its rows. OnAppearing fills three
 * groups of menu items and sets them as MenuList's items source. The selection handler switches on
 * a row's ItemId to open a web page, the system share sheet or the licenses page, then clears the
 * selection.
 */
using System;
using System.Collections.ObjectModel;

using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

using Elbenor.Models;
using Elbenor.Helper;
using Elbenor.Services;

using MenuItem = Elbenor.Models.MenuItem;

namespace Elbenor.Views
{
    public partial class Infos : ContentPage
    {
        public Infos()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs on every appearance, including the return from a pushed page, so a new
        /// collection replaces the old one each time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Title = "Informationen";

            // This object is only used here to read the app version for the last group.
            DeviceInformation deviceInformation = new DeviceInformation();

            ObservableCollection<GroupedMenu> groupedMenus = new ObservableCollection<GroupedMenu>();

            GroupedMenu legalGroup = new GroupedMenu() { Heading = "Rechtliches" };

            // ItemId values must match the cases in MenuList_OnItemSelected. Icon text is drawn in
            // the "elbenor" font set in Infos.xaml. The doubly escaped codes go through
            // DecodeEncodedNonAsciiCharacters, while plain C# escapes are used as they are.
            legalGroup.Add(new MenuItem() { Icon = Functions.DecodeEncodedNonAsciiCharacters("\\ue006"), Label = "Datenschutzerklärung", ItemId = 1});
            legalGroup.Add(new MenuItem() { Icon = "\uf17d", Label = "Impressum", ItemId = 2});

            groupedMenus.Add(legalGroup);

            GroupedMenu socialGroup = new GroupedMenu() { Heading = "Social" };

            socialGroup.Add(new MenuItem() { Icon = "/", Label = "Freunde einladen", ItemId = 3});

            groupedMenus.Add(socialGroup);

            GroupedMenu appGroup = new GroupedMenu() { Heading = "App" };

            // No ItemId is set here, so the row keeps the property's default and acts only if that
            // default matches a case below.
            appGroup.Add(new MenuItem() { Icon = "s", Label = "Version " + deviceInformation.AppVersion});
            appGroup.Add(new MenuItem() { Icon = Functions.DecodeEncodedNonAsciiCharacters("\\ue01b"), Label = "Lizenzen", ItemId = 4});

            groupedMenus.Add(appGroup);

            // The source is assigned only after all three groups are filled, so the list receives
            // the finished collection.
            MenuList.ItemsSource = groupedMenus;
        }

        private async void MenuList_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The cast holds because OnAppearing adds only MenuItem rows. Clearing the selection
            // at the end raises this event again with a null item, and the check below skips that
            // case.
            MenuItem item = (MenuItem)e.SelectedItem;

            if (item != null)
            {
                switch (item.ItemId)
                {
                    // The first argument becomes the page title and the second is the address that
                    // page loads.
                    case 1: await Navigation.PushAsync(new WebPage("Datenschutzerklärung", "https://www.pilgrim-info.example/Home/Datenschutz")); break;
                    case 2: await Navigation.PushAsync(new WebPage("Impressum", "https://www.pilgrim-info.example/Home/Impressum")); break;
                    case 3:
                        string text = "Hi! Kennst Du schon die neue App zur Soldatenwallfahrt nach Elbenor? Damit hat man alle wichtigen Infos rund um die Wallfahrt bequem auf dem Handy verfügbar. Ein paar nützliche Funktionen gibt es obendrauf - schau es Dir mal an!";

                        // Any platform other than Android gets the App Store link.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            text += " Hier der Link zur App: https://play.google.com/store/apps/details?id=ANDROID_APP_ID_PLACEHOLDER";
                        }
                        else
                        {
                            text += " Hier derLink zur App: https://itunes.apple.com/de/app/app/idIOS_APP_ID_PLACEHOLDER?mt=8";
                        }

                        // This opens the platform share sheet. Subject is used by targets that
                        // have one, such as mail.
                        await Share.Default.RequestAsync(
                            new ShareTextRequest 
                            {
                                Text = text,
                                Title = "Elbenor App",
                                Subject = "Elbenor App"
                            }
                        );
                        break;
                    case 4: await Navigation.PushAsync(new Licenses()); break;
                }

                // Cleared, so the same row can be chosen again, e.g. to share once more.
                MenuList.SelectedItem = null;
            }
        }
    }
}
