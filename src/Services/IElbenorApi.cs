/*
 * Declares the typed HTTP client that Refit generates for the content, account and security
 * endpoints. Each method maps to one route: path placeholders such as {menuId} are filled from the
 * argument of the same name, and the JSON reply is deserialized into the return type. A caller
 * first posts form credentials to GetBearerTokenAsync to get a Token, and every later call sends
 * the Bearer authorization header. The IfNewer and Has*Update pairs take the caller's last known
 * change time; the IfNewer variants return a nullable DTO and the Has variants return only a bool.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Elbenor.Dto;
using Elbenor.Enums;
using Refit;

namespace Elbenor.Services;

/// <summary>
/// Applies to every call: the client asks for gzip-encoded JSON; the methods below add the bearer
/// header, and the token call its form content type.
/// </summary>
[Headers("Accept: application/json", "Content-Type: application/json", "Accept-Encoding: gzip")]
public interface IElbenorApi
{
    /// <summary>
    /// Overrides the interface-level JSON content type, so the token request goes out as a form
    /// post and the credentials travel in the FormUrlEncodedContent.
    /// </summary>
    [Headers("Content-Type: application/x-www-form-urlencoded")]
    [Post("/Token")]
    Task<Token> GetBearerTokenAsync([Body(BodySerializationMethod.UrlEncoded)] FormUrlEncodedContent content);

    /// <summary>
    /// The attribute carries only the scheme name. Refit fills in the token value from the
    /// authorization header getter in its settings when one is configured, so this call and all the
    /// calls below need a token from GetBearerTokenAsync first.
    /// </summary>
    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetServerTime")]
    Task<System.DateTime> GetServerTime();

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetTopMenu")]
    Task<List<MenuItemDto>> GetTopMenuItems();

    /// <summary>
    /// All three arguments fill query placeholders. Width and lastUpdate are nullable, so a caller
    /// can leave them unset.
    /// </summary>
    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetSliderImages?imageCount={imageCount}&width={width}&lastUpdate={lastUpdate}")]
    Task<List<string>> GetSliderImages(int imageCount, int? width, System.DateTime? lastUpdate);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetSubMenuItems/{menuId}")]
    Task<List<MenuItemDto>> GetSubMenuItems(int menuId);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetMenuItem/{menuId}")]
    Task<MenuItemDto?> GetMenuItem(int menuId);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetBaseContent/{menuId}")]
    Task<BaseContentItemDto?> GetBaseContent(int menuId);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetContent/{menuId}")]
    Task<ContentItemDto?> GetContent(int menuId);

    /// <summary>
    /// The enum is nullable, so a reply without a content type still deserializes.
    /// </summary>
    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetContentType/{menuId}")]
    Task<ContentType?> GetContentType(int menuId);

    /// <summary>
    /// The nullable return allows an empty reply. HasContentUpdate takes the same menuId and
    /// lastChange but returns only a bool.
    /// </summary>
    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetContentIfNewer/{menuId}?lastChange={lastChange}")]
    Task<ContentItemDto?> GetContentIfNewer(int menuId, System.DateTime lastChange);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/HasContentUpdate/{menuId}?lastChange={lastChange}")]
    Task<bool> HasContentUpdate(int menuId, System.DateTime lastChange);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetLocation/{locationId}")]
    Task<LocationDto?> GetLocation(int locationId);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetLocationIfNewer/{locationId}?lastChange={lastChange}")]
    Task<LocationDto?> GetLocationIfNewer(int locationId, System.DateTime lastChange);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetCompleteContent")]
    Task<ContentDto?> GetCompleteContent();

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetEvents/{menuId}")]
    Task<List<BaseEventDto>> GetEvents(int menuId);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetEvent/{eventId}")]
    Task<EventDto?> GetEvent(int eventId);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/HasEventUpdate/{eventId}?lastChange={lastChange}")]
    Task<bool> HasEventUpdate(int eventId, System.DateTime lastChange);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Content/GetEventIfNewer/{eventId}?lastChange={lastChange}")]
    Task<EventDto?> GetEventIfNewer(int eventId, System.DateTime lastChange);

    [Headers("Authorization: Bearer")]
    [Post("/Api/Account/RegisterDevice")]
    Task<ResultDto> RegisterDevice([Body] RegistrationDto registration);

    [Headers("Authorization: Bearer")]
    [Get("/Api/Account/CheckRegistration/{registerGuid}")]
    Task<ResultDto> CheckRegistration(System.Guid registerGuid);

    [Headers("Authorization: Bearer")]
    [Post("/Api/Account/UpdateUserInfo")]
    Task<ResultDto> UpdateUserInfo(UserInfoDto userInfo);

    /// <summary>
    /// A bare Task ignores any reply body. Refit raises a non-success status as an exception, so
    /// that exception is the only feedback the caller gets.
    /// </summary>
    [Headers("Authorization: Bearer")]
    [Post("/Api/Security/EmergencyCall")]
    Task EmergencyCall([Body] EmergencyDto emergency);

    [Headers("Authorization: Bearer")]
    [Post("/Api/Security/SendMessageResponse")]
    Task SendMessageResponse([Body] MessageResponseDto messageResponse);

	/// <summary>
	/// Unlike the two posts above, this one returns a bool parsed from the reply.
	/// </summary>
	[Headers("Authorization: Bearer")]
	[Post("/Api/Security/SendSecurityResponse")]
	Task<bool> SendSecurityResponse([Body] SecurityResponseDto securityResponse);

	[Headers("Authorization: Bearer")]
	[Get("/Api/Security/GetBaseInformation")]
	Task<BaseInformationDto> GetBaseInformation();
}
