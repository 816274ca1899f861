/*
 * Contract for saving id, access and refresh tokens together, reading each back, checking for a
 * cached token, and removing them.
 */
using System.Threading.Tasks;

namespace Cydarex.Services
{
    public interface ITokenStorageService
    {
        Task<bool> TrySaveTokens(string idToken, string accessToken, string refreshToken);
        Task<string> GetIdToken();
        Task<string> GetValidAccessToken();
        void RemoveCachedTokens();
        Task<string> GetCachedRefreshToken();
        Task<bool> HasCachedToken();
    }
}
