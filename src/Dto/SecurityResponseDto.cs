/*
 * Reply to a security message, matched by its id, with a state and decimal longitude and latitude.
 */
using Elbenor.Enums;

namespace Elbenor.Dto
{
    public class SecurityResponseDto
    {
        public int SecurityMessageId { get; set; }
        public SecurityResponseState State { get; set; }
        public decimal Longitude { get; set; }
        public decimal Latitude { get; set; }
    }
}
