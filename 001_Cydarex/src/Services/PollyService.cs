/*
 * Runs async calls under Polly policies that retry on ApiClientException, GraphQLClientException
 * or HttpRequestException, either at once or with exponential backoff; other exceptions pass
 * straight through, and the last failure is rethrown.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Polly;
using Cydarex.Exceptions;

namespace Cydarex.Services
{
    public class PollyService : IPollyService
    {
        /// <summary>
        /// Retries come after the first call, so a failing func runs at most four times.
        /// </summary>
        private const int NUM_POLLY_RETRIES = 3;

        public async Task<T> Retry<T>(Func<Task<T>> func)
        {
            return await Policy.Handle<ApiClientException>()
                .Or<GraphQLClientException>()
                .Or<HttpRequestException>()
                .RetryAsync(NUM_POLLY_RETRIES)
                .ExecuteAsync(func);
        }
        public async Task<T> WaitAndRetry<T>(Func<Task<T>> func)
        {
            return await Policy.Handle<ApiClientException>()
                .Or<GraphQLClientException>()
                .Or<HttpRequestException>()
                .WaitAndRetryAsync(NUM_POLLY_RETRIES, (retryAttempt) => GetRetryTimeSpan(retryAttempt), onRetry: OnRetry)
                .ExecuteAsync(func);
        }

        public Task WaitAndRetry(Func<Task> func)
        {
            return Policy.Handle<ApiClientException>()
                .Or<GraphQLClientException>()
                .Or<HttpRequestException>()
                .WaitAndRetryAsync(NUM_POLLY_RETRIES, (retryAttempt) => GetRetryTimeSpan(retryAttempt), onRetry: OnRetry)
                .ExecuteAsync(func);
        }

        /// <summary>
        /// Runs before each wait and does nothing, so retries are not recorded.
        /// </summary>
        private void OnRetry(Exception exception, TimeSpan ts)
        {
        }

        private TimeSpan GetRetryTimeSpan(int retryAttempt)
        {
            // Polly numbers retries from 1, so the waits are 2, 4, then 8 seconds.
            return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
        }
    }
}
