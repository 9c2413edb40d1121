using System.Text.Json;
using Elbenor.Dto;
using Elbenor.Helper;
using Microsoft.Extensions.Caching.Memory;

namespace Elbenor.Services;

/// <summary>
/// Gets bearer tokens from the server's /Token endpoint and keeps the current one in the memory
/// cache until it expires, so every instance (one per request) shares it.
/// </summary>
public class AuthTokenService : IAuthTokenService
{
    private const string AuthBearerTokenCacheKey = "AuthBearerToken";

    /// <summary>
    /// The cached token, else one for the stored credentials; without credentials there is no
    /// token and only public content is served.
    /// </summary>
    public async Task<string?> GetBearerTokenAsync(HttpRequestMessage request)
    {
        if (ServiceHelper.GetService<IMemoryCache>().TryGetValue(AuthBearerTokenCacheKey, out string? token))
        {
            return token;
        }

        var settingService = ServiceHelper.GetService<ISettingService>();
        if (string.IsNullOrEmpty(settingService.Username) || string.IsNullOrEmpty(settingService.Password))
        {
            return null;
        }

        return await GetBearerTokenAsync(settingService.Username, settingService.Password);
    }

    /// <summary>
    /// Asks the server for a token for these credentials and caches it; a refused login throws
    /// the server's 401.
    /// </summary>
    public async Task<string?> GetBearerTokenAsync(string username, string password)
    {
        // The form fields carry TokenRequest's JSON names (grant_type, username, Password).
        var request = JsonSerializer.SerializeToElement(new TokenRequest { Username = username, Password = password });
        var form = new FormUrlEncodedContent(request.EnumerateObject().Select(field => new KeyValuePair<string, string>(field.Name, field.Value.GetString() ?? string.Empty)));

        var token = await ServiceHelper.GetService<IElbenorApi>().GetBearerTokenAsync(form);
        ServiceHelper.GetService<IMemoryCache>().Set(AuthBearerTokenCacheKey, token.AccessToken, DateTimeOffset.Now.AddSeconds(token.ExpiresIn));

        return token.AccessToken;
    }
}
