/*
 * Menu entry with its own id, a parent id, a label, an icon and an order number.
 */
namespace Elbenor.Dto
{
    public class MenuItemDto
    {
        public int ItemId { get; set; }
        public int ParentItemId { get; set; }
        public string? Label { get; set; }
        public string? Icon { get; set; }
        public int OrderNo { get; set; }
    }
}
