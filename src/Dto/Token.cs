using System.Text.Json.Serialization;

namespace Elbenor.Dto;

public class Token
{
    /// <summary>
    /// The access token
    /// </summary>
    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    /// <summary>
    /// The TokenType
    /// </summary>
    [JsonPropertyName("token_type")]
    public string? TokenType { get; set; }

    /// <summary>
    /// The expiration of the token In Second
    /// </summary>
    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }

    /// <summary>
    /// The user name
    /// </summary>
    [JsonPropertyName("userName")]
    public string? UserName { get; set; }

    /// <summary>
    /// Leading-dot names match token response keys; both values stay strings and are not parsed.
    /// </summary>
    [JsonPropertyName(".issued")]
    public string? Issued { get; set; }

    [JsonPropertyName(".expires")]
    public string? Expires { get; set; }

}
