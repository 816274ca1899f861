/*
 * Contract for reading the user's claims, menu-item claims, and checking one feature claim.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydarex.Services
{
    public interface IClaimsService
    {
        Task<List<string>> GetUserClaimsList();
        Task<List<string>> GetUserClaimsOnMenuItems();
        Task<bool> HasClaimOnFeature(string claim);
    }
}
