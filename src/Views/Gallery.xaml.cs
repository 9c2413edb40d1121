/*
 * Shows a full-screen carousel of images, starting at the index it was given. On appearing, it
 * builds a new list that holds each image's full-size URL and a "Foto:"-prefixed credit, binds
 * that list and turns full-screen mode on. Disappearing turns full-screen mode off again. Zoom
 * start and finish events on an image disable and then re-enable swiping, so a zoom gesture does
 * not also move the carousel.
 */
using System;
using System.Collections.Generic;
using Elbenor.Controller;
using Elbenor.Controls;
using Elbenor.Dto;
using Elbenor.Helper;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Platform;

namespace Elbenor.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Gallery : ElbenorContentPage
{
    private readonly List<InfoImage> _images;
    private readonly int _position;

    public Gallery(List<InfoImage> images, int position)
    {
        InitializeComponent();

        _images = images;
        _position = position;
    }

    protected override void InitializeLandscapeUi()
    {
        // The landscape layout allows up to 40 indicator dots; the default layout in InitializeUi
        // allows 22.
        GalleryIndicatorView.MaximumVisible = 40;
    }

    protected override void InitializeUi()
    {
        GalleryIndicatorView.MaximumVisible = 22;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        
        var imageController = new ImageController();

        var fullsizeImages = new List<InfoImage>();
        foreach (var image in _images)
        {
            // An image without a credit gets an empty string rather than a bare "Foto:" prefix.
            var copyright = string.Empty;
            if (!string.IsNullOrWhiteSpace(image.Copyright))
            {
                copyright = $"Foto: {image.Copyright}";
            }
            
            // The new objects leave the caller's _images unchanged. Only the URL and the credit
            // are carried over.
            fullsizeImages.Add(new InfoImage
            {
                ImageUrl = imageController.GetFullsizeImageUrl(image.ImageUrl),
                Copyright = copyright
            });
        }
        CarouselView.ItemsSource = fullsizeImages;

        // The position is set after ItemsSource so the index refers to the newly bound items.
        CarouselView.Position = _position;

        // Swiping is re-enabled on every appearance.
        CarouselView.IsSwipeEnabled = true;

        ButtonClose.Text = Functions.DecodeEncodedNonAsciiCharacters("\\ue019");
        
        App.SetFullScreen(true);
    }

    protected override void OnDisappearing()
    {
        App.SetFullScreen(false);
        
        base.OnDisappearing();
    }

    private void ButtonClose_OnClicked(object sender, EventArgs e)
    {
        // The pop is not awaited, so the handler returns before the animation ends.
        Navigation.PopModalAsync(true);
    }

    private void ZoomableCachedImage_OnStarted(object sender, EventArgs e)
    {
        CarouselView.IsSwipeEnabled = false;
    }

    private void ZoomableCachedImage_OnFinished(object sender, EventArgs e)
    {
        CarouselView.IsSwipeEnabled = true;
    }
}
