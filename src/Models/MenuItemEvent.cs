/*
 * Row linking a menu item to an event, stored in MenuItemEvents without a primary key.
 */
namespace Elbenor.Models;

[Table("MenuItemEvents")]
public class MenuItemEvent
{
    public int MenuItemId { get; set; }
    public int EventId { get; set; }
}
