/*
 * Event payload that hands a loaded content item to its subscribers.
 */
using Elbenor.Models;

namespace Elbenor.Events;

public class ContentLoadedEventArgs : EventArgs
{
    public Models.ContentItem ContentItem { get; set; }
}
