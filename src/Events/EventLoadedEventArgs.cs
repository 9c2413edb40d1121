/*
 * Event payload that hands a loaded event model to its subscribers.
 */
namespace Elbenor.Events;

public class EventLoadedEventArgs : EventArgs
{
    public Models.Event Event { get; set; }
}
