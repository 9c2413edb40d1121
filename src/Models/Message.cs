/*
 * Plain message record with a title, content, a related item ID and a message type.
 */
using Elbenor.Enums;

namespace Elbenor.Models;

public class Message
{
    public int MessageId { get; set; }
    public string Title { get; set; }
    public string Content { get; set; }
    public int RelatedItem { get; set; }
    public MessageType MessageType { get; set; }
}
