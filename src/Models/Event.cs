/*
 * Extends BaseEvent with a description and maps to the same Events table.
 */
namespace Elbenor.Models;

[Table("Events")]
public class Event : BaseEvent
{
    public string? Description { get; set; }
    public DateTime? LastDescriptionChange { get; set; }

    [Ignore]
    public bool IsDownloaded { get; set; }
}
