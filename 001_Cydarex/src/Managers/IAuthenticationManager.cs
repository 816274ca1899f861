/*
 * Contract for sign-in against Amazon Cognito: email and password sign-in, password reset,
 * forgot-password request and confirmation with a validation code, login checks, access and id
 * token retrieval, and logout.
 */
using Amazon.CognitoIdentityProvider.Model;
using System.Threading.Tasks;

namespace Cydarex.Managers
{
    public interface IAuthenticationManager
    {
        Task<bool> AuthenticateCognitoUser(string email, string password);

        Task<bool> CognitoUserResetPassword(string username, string oldPassword, string newPassword);

        Task<ForgotPasswordResponse> ForgotPassword(string username);

        Task<ConfirmForgotPasswordResponse> ConfirmForgotPassword(string validationCode, string username, string newPassword);

        string GenerateForgotPasswordLink();

        Task<bool> ShowAuthenticationPage();

        Task<bool> IsUserLoggedIn();
        Task<string> SetAccessToken(bool testExpired = false);
        Task<string> GetValidIdToken();

        /// <summary>
        /// Both logout forms exist: one returns a bool task and shows the authentication page, the
        /// other is synchronous and returns nothing.
        /// </summary>
        Task<bool> LogoutAndShowAuthenticationPage();
        void LogoutOnly();
    }
}
