/*
 * Describes one image in a gallery download: its number, the total ImageCount and its URL.
 */
namespace Elbenor.Models;

public class DownloadGalleryItem
{
    public string Gallery { get; set; }
    public int ImageNumber { get; set; }
    public int ImageCount { get; set; }
    public string Url { get; set; }
}
