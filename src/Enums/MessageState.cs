/*
 * Message states reported to the server; notification handling defaults to Received.
 */
namespace Elbenor.Enums
{
    public enum MessageState : int
    {
        Send = 0,
        Received = 1,
        Deleted = 2
    }
}
