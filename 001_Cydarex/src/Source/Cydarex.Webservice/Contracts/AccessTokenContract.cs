/*
 * An empty class with only a parameterless constructor and no data.
 */
namespace Cydarex.Webservice.Contracts
{
    public class AccessTokenContract
    {
        public AccessTokenContract()
        {
        }
    }
}
