using System.Threading.Tasks;

namespace Cydarex.Services
{
    /// <summary>
    /// Provides simple tasks to determine user state and process logged user
    /// </summary>
    public interface IUserLoginService
    {
        /// <summary>
        /// Download logged user info, notifications, sets token refresh service.
        /// </summary>
        Task ProcessLoggedUser(bool isLoggedIn);
    }
}
