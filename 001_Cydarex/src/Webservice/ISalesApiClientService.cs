using System.Threading.Tasks;
using Cydarex.Models.Parameters;

namespace Cydarex.Webservice
{
    public interface ISalesApiClientService
    {
        /// <summary>
        /// Asks the Sales API whether the contact belongs to the centre; answers "true" or "false" (empty on failure).
        /// </summary>
        Task<string> ValidateContactAssociation(ContactAssociationParam param);
    }
}
