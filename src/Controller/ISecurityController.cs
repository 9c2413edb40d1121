/*
 * Declares emergency calls, security information reads and safety-answer reporting; the
 * coordinates default to 0.
 */
using Elbenor.Dto;
using Elbenor.Enums;
using Microsoft.Maui.Devices.Sensors;

namespace Elbenor.Controller
{
    public interface ISecurityController
    {
        Task SendEmergencyCall(Location? position, bool setActive = false);

        Task<BaseInformationDto?> GetSecurityInformation();

        Task<ResultDto> SetSecurityResponse(SecurityResponseState myState, int messageId, decimal latitude = 0, decimal longitude = 0);
    }
}
