/*
 * Stored content entry indexed by menu item; Location and IsDownloaded are filled at runtime and
 * are not saved.
 */
using Elbenor.Enums;

namespace Elbenor.Models;

public class ContentItem
{
    [PrimaryKey]
    public int ContentId { get; set; }
    public string Title { get; set; }
    public string ShortDescription { get; set; }
    public string Content { get; set; }
    public ContentType ContentType { get; set; }
    [Indexed]
    public int MenuItemId { get; set; }
    public int LocationId { get; set; }
    public DateTime LastChange { get; set; }
    public bool HasEvents { get; set; }

    /// <summary>
    /// Only LocationId is persisted, so this object must be loaded separately.
    /// </summary>
    [Ignore]
    public Location? Location { get; set; }

    [Ignore]
    public bool IsDownloaded { get; set; }
}
