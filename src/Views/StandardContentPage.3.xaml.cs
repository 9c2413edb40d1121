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
            // The factory runs once per realised row, so every control and binding below is built
            // fresh for each cell; the bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                var grdMain = new Grid() { Margin = new Thickness(0) };

                grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = 90 });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = 30 });

                grdMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // The top padding of 8 keeps the bold start time off the cell's upper edge; Fill
                // lets the tint reach the full row height.
                var stackLayout1 = new VerticalStackLayout() { VerticalOptions = LayoutOptions.Fill, Padding = new Thickness(0, 8, 0, 0) };

                // The colour is bound on the stack, not the grid, so only the 90-unit left column
                // is tinted and the name and arrow sit on the page background.
                stackLayout1.SetBinding(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, new Binding("CategoryListColor"));

                var lbl1 = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                };
                lbl1.SetBinding(Label.TextProperty, new Binding("EventStart"));

                stackLayout1.Children.Add(lbl1);

                // The category is cut to one line with an ellipsis so a long category never grows
                // the tinted block taller.
                var lbl2 = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 10,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                lbl2.SetBinding(Label.TextProperty, new Binding("Category"));
                stackLayout1.Children.Add(lbl2);

                // No column is set, so the stack takes the grid's default column 0.
                grdMain.Children.Add(stackLayout1);

                // Up to two lines of name are shown before truncation, which sets the tallest a
                // row can become.
                var lbl3 = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 0, 0, 0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 2
                };
                Grid.SetColumn(lbl3, 1);
                lbl3.SetBinding(Label.TextProperty, new Binding("Name"));
                grdMain.Children.Add(lbl3);

                Image img2 = new Image
                {
                    Source = ImageSource.FromFile("icon_forward_lines_gray.png"),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 15,
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetColumn(img2, 2);

                grdMain.Children.Add(img2);

                // A ViewCell wraps the grid because the list expects cells, not bare views, from
                // this template.
                var cell = new ViewCell
                {
                    View = grdMain
                };

                return cell;
            });
        }
    }
}
