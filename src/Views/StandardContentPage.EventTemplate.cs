/*
 * Builds the row template for a list of events: each row is a three-column grid with a tinted
 * start-time and category block, the event name, and a forward arrow. Every label and the tint are
 * bound by property name to the row's item, so the template needs items exposing EventStart,
 * Category, Name and CategoryListColor.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Elbenor.Controls;
using Elbenor.Models;
using FFImageLoading.Maui;
using Elbenor.Services;
using System.ComponentModel;
using Mapsui.Extensions;
using ContentView = Microsoft.Maui.Controls.ContentView;
using ToolbarItem = Microsoft.Maui.Controls.ToolbarItem;
using ProgressBar = Microsoft.Maui.Controls.ProgressBar;

namespace Elbenor.Views
{
    public partial class StandardContentPage : ElbenorContentPage
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs once per row, so each row gets its own grid and labels, and the
            // bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                var grdMain = new Grid() { Margin = new Thickness(0) };

                // The columns are 90, rest, and 30 units wide, so on a 400-unit row the name gets
                // 280 units.
                grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = 90 });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = 30 });

                grdMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // The tint fills the first column's full height because the panel uses Fill.
                var timePanel = new VerticalStackLayout() { VerticalOptions = LayoutOptions.Fill, Padding = new Thickness(0, 8, 0, 0) };

                timePanel.SetBinding(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, new Binding("CategoryListColor"));

                var labelStart = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                // There is no converter or format string, so the text is EventStart's default
                // string form.
                labelStart.SetBinding(Label.TextProperty, new Binding("EventStart"));

                timePanel.Children.Add(labelStart);

                var labelCategory = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 10,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                labelCategory.SetBinding(Label.TextProperty, new Binding("Category"));
                timePanel.Children.Add(labelCategory);

                // The panel has no Grid.SetColumn call, so it stays in the default column 0.
                grdMain.Children.Add(timePanel);

                var labelName = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 0, 0, 0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2
                };
                // The name goes in the star column and truncates after two lines instead of
                // widening the row.
                Grid.SetColumn(labelName, 1);
                labelName.SetBinding(Label.TextProperty, new Binding("Name"));
                grdMain.Children.Add(labelName);

                Image imageForward = new Image
                {
                    Source = ImageSource.FromFile("icon_forward_lines_gray.png"),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 15,
                    VerticalOptions = LayoutOptions.Center,
                };
                // The arrow sits in the 30-unit last column.
                Grid.SetColumn(imageForward, 2);

                grdMain.Children.Add(imageForward);

                // The template returns a ViewCell, so it suits cell-based lists such as ListView.
                var cell = new ViewCell
                {
                    View = grdMain
                };

                return cell;
            });
        }
    }
}
