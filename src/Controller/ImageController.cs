/*
 * Computes square gallery tile sizes from the device's two display dimensions. It builds image
 * URLs that ask for a resized version through width, height and mode query parameters. The
 * constructor reads both dimensions once, and every size method then uses the same tile formula,
 * which subtracts one margin per image in the row before dividing.
 */
using Microsoft.Maui.Devices;

namespace Elbenor.Controller
{
    public class ImageController
    {
        /// <summary>
        /// Static and writable, so a change affects every instance and every later size.
        /// </summary>
        public static int GalleryImageMargin = 2;
        public static int ImagesPerRow = 3;
        public static int ImageMaxSize = 3200;

        private readonly int _maxDisplaySize;
        private readonly int _minDisplaySize;

        public ImageController()
        {
            // The returned value is kept as the max size and the out value as the min size.
            // Portrait layouts use the min and landscape layouts use the max.
            _maxDisplaySize = DeviceInformation.GetMaximumDisplaySize(out var minDisplaySize, true);
            _minDisplaySize = minDisplaySize;
        }

        public int GetImagesPerRow(DisplayOrientation displayOrientation)
        {
            if (displayOrientation == DisplayOrientation.Landscape)
            {
                // Scales the row count by the ratio of the two sizes and rounds down. With 1920
                // and 1080, 3 * 1920 / 1080 is 5.33, so a row holds 5 images.
                return (int)Math.Floor(ImagesPerRow * ((double)_maxDisplaySize / _minDisplaySize));
            }
            return ImagesPerRow;
        }

        public string? GetMinThumbnailUrl(string? url)
        {
            // One margin plus (ImagesPerRow - 1) margins is one margin per image. With a min size
            // of 1080 this is (1080 - 2 - 4) / 3 = 358 pixels.
            var size = (_minDisplaySize - GalleryImageMargin - ((ImagesPerRow - 1) * GalleryImageMargin)) / (double)ImagesPerRow;

            return GetThumbnailUrl(url, (int)size);
        }

        public string? GetMaxThumbnailUrl(string? url)
        {
            // Repeats the landscape count from GetImagesPerRow, so the result matches
            // GetThumbnailUrl with Landscape.
            var imagesPerRow = (int)Math.Floor(ImagesPerRow * ((double)_maxDisplaySize / _minDisplaySize));

            var size = (_maxDisplaySize - GalleryImageMargin - ((imagesPerRow - 1) * GalleryImageMargin)) / (double)imagesPerRow;

            return GetThumbnailUrl(url, (int)size);
        }

        public string? GetThumbnailUrl(string? url, DisplayOrientation displayOrientation)
        {
            var imagesPerRow = GetImagesPerRow(displayOrientation);
            var displaySize = displayOrientation == DisplayOrientation.Landscape ? _maxDisplaySize : _minDisplaySize;

            var size = (displaySize - GalleryImageMargin - ((imagesPerRow - 1) * GalleryImageMargin)) / (double)imagesPerRow;

            return GetThumbnailUrl(url, (int)size);
        }

        public string? GetThumbnailUrl(string? url, int size)
        {
            // Null or empty input is returned unchanged. Otherwise new Uri needs an absolute URL
            // and throws on a relative one.
            return !string.IsNullOrEmpty(url) ? $"{new Uri(url).AbsoluteUri}?width={size}&height={size}&mode=crop" : url;
        }

        public int GetImageSize(DisplayOrientation displayOrientation)
        {
            var imagesPerRow = GetImagesPerRow(displayOrientation);
            var displaySize = displayOrientation == DisplayOrientation.Landscape ? _maxDisplaySize : _minDisplaySize;

            return (int)((displaySize - GalleryImageMargin - ((imagesPerRow - 1) * GalleryImageMargin)) / (double)imagesPerRow);
        }

        public string? GetFullsizeImageUrl(string? url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // Four times the larger size, capped at ImageMaxSize: 1920 gives 7680, which is
                // cut to 3200.
                var maxImageSize = _maxDisplaySize * 4; // 2 zoom level
                if (maxImageSize > ImageMaxSize)
                {
                    maxImageSize = ImageMaxSize;
                }
                return $"{new Uri(url).AbsoluteUri}?width={maxImageSize}&height={maxImageSize}&mode=max";
            }
            return url;
        }

    }
}
