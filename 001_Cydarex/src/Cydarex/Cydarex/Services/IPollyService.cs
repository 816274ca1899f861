using System;
using System.Threading.Tasks;

namespace Cydarex.Services
{
    /// <summary>
    /// Polly retry to execute action at designated number of times with interval provided
    /// </summary>
    public interface IPollyService
    {
        Task<T> Retry<T>(Func<Task<T>> func);

        Task<T> WaitAndRetry<T>(Func<Task<T>> func);

        Task WaitAndRetry(Func<Task> func);
    }
}
