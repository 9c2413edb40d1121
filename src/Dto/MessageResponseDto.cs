/*
 * Pairs a message id with a MessageState value.
 */
using Elbenor.Enums;

namespace Elbenor.Dto
{
    public class MessageResponseDto
    {
        public int MessageId { get; set; }
        public MessageState State { get; set; }
    }

}
