/*
 * Stored menu entry; ParentItemId is indexed for lookups by parent, and OrderNo holds the entry's
 * order number.
 */
namespace Elbenor.Models;

public class MenuItem
{
    [PrimaryKey]
    public int ItemId { get; set; }
    [Indexed]
    public int ParentItemId { get; set; }
    public string Label { get; set; }
    public string Icon { get; set; }
    public int OrderNo { get; set; }
    public DateTime LastChange { get; set; }
}
