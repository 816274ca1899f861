using System.Threading.Tasks;

namespace Cydarex.Infrastructure
{
    /// <summary>
    /// Single-run initialization for startup periods, e.g. loading and caching data.
    /// </summary>
    public interface IInitializable<TParam>
    {
        /// <summary>
        /// The function to do initiation tasks.
        /// </summary>
        Task InitializeWithParam(TParam param = default);
    }
}
