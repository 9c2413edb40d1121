/*
 * Carries a device's FcmToken and its device id; both may be null.
 */
namespace Elbenor.Dto
{
	public class UserInfoDto
	{
		public string? FcmToken { get; set; }
        public string? DeviceId { get; set; }
    }
}
