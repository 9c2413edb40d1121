/*
 * Body of a password-grant token request.
 */
using System.Text.Json.Serialization;

namespace Elbenor.Dto
{
    public class TokenRequest
    {
        /// <summary>
        /// Read-only and fixed to "password", so it is written when serialized but never set from
        /// JSON.
        /// </summary>
        [JsonPropertyName("grant_type")]
        public string GrantType => "password";

        [JsonPropertyName("username")]
        public string? Username { get; set; }

        [JsonPropertyName("Password")]
        public string? Password { get; set; }
    }
}
