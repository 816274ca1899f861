/*
 * Contract pairing an async SetRetailerInfo with a RetailerInfo getter and synchronous clear.
 */
using Cydarex.Models.Entities;
using System.Threading.Tasks;

namespace Cydarex.Managers
{
    public interface IRetailerInfoManager
    {
        Task SetRetailerInfo();

        RetailerEntity RetailerInfo { get; }

        void ClearRetailerInfo();
    }
}
