/*
 * Message kinds; notification data maps only exact "Security" to Security.
 */
namespace Elbenor.Enums
{
    public enum MessageType : int
    {
        News = 0,
        Security = 1
    }
}
