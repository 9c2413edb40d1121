/*
 * Headed, observable group of events; the constructor adds items through Items, so no change
 * notifications fire during construction.
 */
using System.Collections.ObjectModel;

namespace Elbenor.Models;

public class GroupedBaseEvent : ObservableCollection<BaseEvent>
{
    public GroupedBaseEvent(IEnumerable<BaseEvent> events)
    {
        foreach (var e in events)
            Items.Add(e);
    }

    public string Heading { get; set; }
}
