/*
 * SQLite row model for the Events table. The [Ignore] members are not stored; they derive display
 * strings from Start and End and a translucent category colour.
 */
using Microsoft.Maui.Graphics;

namespace Elbenor.Models;

[Table("Events")]
public class BaseEvent
{
    [PrimaryKey]
    public int EventId { get; set; }
    public string Name { get; set; }
    public string Category { get; set; }
    public string CategoryColor { get; set; }
    public int? LocationId { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public DateTime LastChange { get; set; }

    [Ignore]
    public string EventDate => Start.ToShortDateString();

    [Ignore]
    public string EventTime => Start.ToShortTimeString() + " - " + End.ToShortTimeString();

    [Ignore]
    public string EventStart => Start.ToShortTimeString();

    [Ignore]
    public string EventEnd => End.ToShortTimeString();

    /// <summary>
    /// CategoryColor must be a hex string that Color.FromArgb accepts; the result is drawn at 30%
    /// opacity.
    /// </summary>
    [Ignore] public Color CategoryListColor => Color.FromArgb(CategoryColor).WithAlpha(0.3f);

}
