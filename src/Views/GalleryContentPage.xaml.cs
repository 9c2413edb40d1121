/*
 * Shows a gallery page for a menu item. On first appearance it fetches the item's content entry,
 * fills the title and short-text labels, and deserializes the entry's JSON content into the image
 * list. LoadGallery builds a grid of cached thumbnails from that list, with grid dimensions taken
 * from the image controller for the current orientation. Tapping a thumbnail opens the Gallery
 * modal at that image's index. The _images list is the state shared by loading, grid building and
 * the tap handlers.
 */
using FFImageLoading.Maui;

using Elbenor.Controller;
using Elbenor.Dto;
using Elbenor.Helper;

using Newtonsoft.Json;
using Models = Elbenor.Models;

namespace Elbenor.Views;

public partial class GalleryContentPage
{
    private readonly IContentController _contentController;

    private readonly Models.MenuItem _menuItem;

    private Models.ContentItem _content;

    /// <summary>
    /// Set only after non-empty gallery JSON is deserialized. A missing or empty entry is therefore
    /// fetched again on every appearance, and the notice is shown each time.
    /// </summary>
    private bool _isLoaded;

    /// <summary>
    /// Starts empty, so LoadGallery adds no thumbnails until content is loaded. JSON that
    /// deserializes to null leaves it null, which the null-conditional count check in LoadGallery
    /// treats as no images.
    /// </summary>
    private List<InfoImage> _images = [];

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="menuItem"></param>
    public GalleryContentPage(Models.MenuItem menuItem)
    {
        this.InitializeComponent();

        this._contentController = ServiceHelper.GetService<IContentController>();
        this._menuItem = menuItem;
    }

    /// <summary>
    /// Initialize landscape UI
    /// </summary>
    protected override void InitializeLandscapeUi()
    {
        this.LoadGallery();
    }

    /// <summary>
    /// Initialize UI
    /// </summary>
    protected override void InitializeUi()
    {
        this.LoadGallery();
    }

    /// <summary>
    /// OnAppearing
    /// </summary>
    protected override async void OnAppearing()
    {
        if (!this._isLoaded)
        {
            this.Title = this._menuItem.Label;
            this._content = await this._contentController.GetContent(this._menuItem.ItemId, false);
            if (this._content != null)
            {
                if (!string.IsNullOrWhiteSpace(this._content.Title))
                {
                    this.LabelTitle.Text = this._content.Title;
                }
                else
                {
                    this.LabelTitle.IsVisible = false;
                }

                if (!string.IsNullOrWhiteSpace(this._content.ShortDescription))
                {
                    this.LabelShortDescription.Text = this._content.ShortDescription;
                }
                else
                {
                    this.LabelShortDescription.IsVisible = false;
                }

                // gallery data
                if (!string.IsNullOrEmpty(this._content.Content))
                {
                    this._images = JsonConvert.DeserializeObject<List<InfoImage>>(this._content.Content);
                    this._isLoaded = true;
                }
            }
        }

        base.OnAppearing();

        // The notice is shown when there is no content entry or its content string is empty; a
        // title that was hidden above stays hidden, and the short text is shown again for it.
        if (!this._isLoaded)
        {
            this.LabelTitle.Text = "Hinweis:";
            this.LabelShortDescription.IsVisible = true;
            this.LabelShortDescription.Text = "Die Galerie konnte nicht geladen werden. Versuchen Sie es zu einem späteren Zeitpunkt nochmal.";
        }
    }

    /// <summary>
    /// Load gallery
    /// </summary>
    private void LoadGallery()
    {
        var imageController = new ImageController();
        var imagesPerRow = imageController.GetImagesPerRow(this.Orientation);
        var imageSize = imageController.GetImageSize(this.Orientation);

        // Clearing children and both sets of definitions first lets each call rebuild the grid
        // from scratch instead of stacking old thumbnails, rows or columns.
        this.GalleryGrid.Children.Clear();
        this.GalleryGrid.ColumnDefinitions.Clear();
        this.GalleryGrid.RowDefinitions.Clear();

        if (this._images?.Count > 0)
        {
            this.GalleryGrid.Margin = ImageController.GalleryImageMargin;
            this.GalleryGrid.ColumnSpacing = ImageController.GalleryImageMargin;
            this.GalleryGrid.RowSpacing = ImageController.GalleryImageMargin;

            // Rounds up so a partial last row still gets a row: 7 images at 3 per row give 3 rows.
            var countRows = (int)Math.Ceiling((double)this._images.Count / imagesPerRow);
            // All imagesPerRow columns are added even when there are fewer images than that, so a
            // single image still takes one column-width slot.
            for (var i = 0; i < imagesPerRow; i++)
            {
                this.GalleryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = imageSize });
            }

            for (var i = 0; i < countRows; i++)
            {
                this.GalleryGrid.RowDefinitions.Add(new RowDefinition { Height = imageSize });
            }

            var row = 0;
            var col = 0;
            var imageIndex = 0;
            foreach (var image in this._images)
            {
                // The list index is stored as text in AutomationId so the tap handler can tell
                // which thumbnail raised the event.
                var galleryImage = new CachedImage { Source = imageController.GetThumbnailUrl(image.ImageUrl, imageSize), LoadingPlaceholder = "bar_logo.png", AutomationId = imageIndex.ToString(), Aspect = Aspect.AspectFit };
                var galleryImageTapped = new TapGestureRecognizer();
                galleryImageTapped.Tapped += async (s, _) =>
                {
                    if (s is CachedImage tappedImage)
                    {
                        // Parses the stored index back so the modal opens on the tapped image
                        // within the full list.
                        var index = Convert.ToInt32(tappedImage.AutomationId);
                        await this.Navigation.PushModalAsync(new Gallery(this._images, index));
                    }
                };

                galleryImage.GestureRecognizers.Add(galleryImageTapped);

                this.GalleryGrid.Add(galleryImage, col, row);
                imageIndex++;

                // Fills left to right and wraps. With 3 per row, images 0 to 2 go to row 0, and
                // image 3 goes to column 0 of row 1.
                if (col < imagesPerRow - 1)
                {
                    col++;
                }
                else
                {
                    col = 0;
                    row++;
                }
            }
        }
    }
}
