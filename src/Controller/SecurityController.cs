/*
 * Sends emergency calls, fetches security information and reports the user's safety answer to the
 * server, keeping related state in ISettingService. Emergency calls share one GUID within a time
 * window, so repeated calls are sent under the same id. Fetching information stores the contact
 * phone and clears the stored answer unless the server reports Danger. Reporting an answer needs
 * internet and stores the answer only after the server confirms it.
 */
using Elbenor.Dto;
using Elbenor.Enums;
using Elbenor.Services;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using System.Diagnostics;

namespace Elbenor.Controller
{
    public class SecurityController : ISecurityController
    {
        private readonly IElbenorApi _elbenorApi;
        private readonly ISettingService _settingService;

        public SecurityController(IElbenorApi elbenorApi, ISettingService settingService)
        {
            _elbenorApi = elbenorApi;
            _settingService = settingService;
        }

        public async Task SendEmergencyCall(Location? position, bool setActive = false)
        {
            // The window counts from when the GUID was created, because EmergencyTime is set only
            // here. For example, after a first call at 10:00 UTC, a call at 11:00 (60 minutes)
            // reuses the GUID, and a call at 11:10 (70 minutes) gets a new GUID and resets the
            // time.
            if (DateTime.UtcNow.Subtract(_settingService.EmergencyTime).TotalMinutes > 65)
            {
                _settingService.EmergencyGuid = Guid.NewGuid();
                _settingService.EmergencyTime = DateTime.UtcNow;
            }

            // A missing position is sent as latitude 0 and longitude 0.
            var emergencyDto = new EmergencyDto
            {
                EmergencyId = _settingService.EmergencyGuid,
                Latitude = (decimal?)position?.Latitude ?? 0m,
                Longitude = (decimal?)position?.Longitude ?? 0m,
                SetActiveWhenClosed = setActive
            };

            // Exceptions from this request are not caught here and reach the caller.
            await _elbenorApi.EmergencyCall(emergencyDto);
        }

        public async Task<BaseInformationDto?> GetSecurityInformation()
        {
            BaseInformationDto? baseInformation = null;

            // Without a stored username or without internet access, null is returned and no
            // request is made.
            if (!string.IsNullOrEmpty(_settingService.Username) && Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    baseInformation = await _elbenorApi.GetBaseInformation();
                }
                catch (Exception exception)
                {
                    // A failed request is traced and then handled like no data.
                    Trace.WriteLine(exception);
                }
                if (baseInformation != null)
                {
                    if (!string.IsNullOrEmpty(baseInformation.PhoneContactPerson))
                    {
                        _settingService.PhoneContactPerson = baseInformation.PhoneContactPerson;
                    }
                    // Any state other than Danger clears the stored answer, so a Safe or NotSafe
                    // reply lasts only while danger is reported.
                    if (baseInformation.SecurityState != SecurityState.Danger)
                    {
                        _settingService.CurrentSecurityResponseState = SecurityResponseState.NoResponse;
                    }
                }
            }

            return baseInformation;
        }

        public async Task<ResultDto> SetSecurityResponse(SecurityResponseState myState, int messageId, decimal latitude = 0m, decimal longitude = 0m)
        {
            // Starts as success and is overwritten on each failure path.
            var result = new ResultDto { Success = true, Message = "Ihr Status wurde erfolgreich gemeldet." };

            var response = new SecurityResponseDto { State = myState, Latitude = latitude, Longitude = longitude, SecurityMessageId = messageId };

            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    var success = await _elbenorApi.SendSecurityResponse(response);

                    // The state is saved only when the server confirms. A false reply returns the
                    // failure result.
                    if (success)
                    {
                        _settingService.LastAnsweredSecurityMessageId = messageId;
                        _settingService.CurrentSecurityResponseState = myState;
                    }
                    else
                    {
                        result.Success = false;
                        result.Message = "Es ist ein Fehler beim Melden ihres Status aufgetreten.";
                    }

                }
                catch (Exception exception)
                {
                    // A network or server error gives the same failure message as a false reply
                    // and leaves the stored state unchanged.
                    Trace.WriteLine(exception);
                    result.Success = false;
                    result.Message = "Es ist ein Fehler beim Melden ihres Status aufgetreten.";
                }
            }
            else
            {
                // Without internet, nothing is sent and the stored answer stays as it was.
                result.Success = false;
                result.Message = "Sie benötigen eine Internetverbindung zum Melden des Status.";
            }

            return result;
        }
    }
}
