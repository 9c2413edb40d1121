/*
 * Emergency identified by a Guid, with a flag and decimal longitude and latitude.
 */
using System;

namespace Elbenor.Dto
{
    public class EmergencyDto
    {
        public Guid EmergencyId { get; set; }
        public bool SetActiveWhenClosed { get; set; }
        public decimal Longitude { get; set; }
        public decimal Latitude { get; set; }
    }
}
