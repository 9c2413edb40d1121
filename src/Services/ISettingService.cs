/*
 * Holds the device's stored identity, credentials and security-alert state. DeviceId is read-only,
 * every other value can be assigned, and PhoneContactPerson is the only nullable string.
 */
using Elbenor.Enums;

namespace Elbenor.Services;

public interface ISettingService
{
	string DeviceId { get; }

	string RegisterGuid { get; set; }

	string PushToken { get; set; }

	string Username { get; set; }

	string Password { get; set; }

	System.Guid EmergencyGuid { get; set; }

	System.DateTime EmergencyTime { get; set; }

	string? PhoneContactPerson { get; set; }

	int LastAnsweredSecurityMessageId { get; set; }

	SecurityResponseState CurrentSecurityResponseState { get; set; }

	System.DateTime LastSliderUpdate { get; set; }
}
