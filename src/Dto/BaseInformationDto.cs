/*
 * Holds a contact phone number, the latest security message with its id, and the current security
 * state.
 */
using Elbenor.Enums;

namespace Elbenor.Dto
{
    public class BaseInformationDto
    {
        public string? PhoneContactPerson { get; set; }
        public int LastSecurityMessageId { get; set; }
        public string? LastSecurityMessage { get; set; }
        public SecurityState SecurityState { get; set; }
    }
}
