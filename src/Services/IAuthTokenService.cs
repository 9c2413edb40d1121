/*
 * Supplies bearer tokens for an HTTP request or from credentials, possibly null.
 */
namespace Elbenor.Services
{
    public interface IAuthTokenService
    {
        Task<string?> GetBearerTokenAsync(HttpRequestMessage request);

        Task<string?> GetBearerTokenAsync(string username, string password);
    }
}
