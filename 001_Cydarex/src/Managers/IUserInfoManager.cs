/*
 * UserInfo getter with two async setters, standard and Cognito, plus a clear.
 */
using System.Threading.Tasks;
using Cydarex.Models.Entities;

namespace Cydarex.Managers
{
    public interface IUserInfoManager
    {
        UserEntity UserInfo { get; }

        Task SetUserInfo();

        Task SetCognitoUserInfo();

        void ClearUserInfo();
    }
}
