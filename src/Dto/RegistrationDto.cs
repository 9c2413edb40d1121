/*
 * Registration data: a Guid, first and last name, a phone suffix, the OS name and a device id.
 */
using System;

namespace Elbenor.Dto
{
    public class RegistrationDto
    {
        public Guid RegisterGuid { get; set; }
        public string? Firstname { get; set; }
        public string? Lastname { get; set; }
        public string? PhoneSuffix { get; set; }
        public string? OsName { get; set; }
        public string? DeviceId { get; set; }
    }
}
