/*
 * Wraps an awaited task so its outcome becomes an AggregateTaskResult tagged with a
 * caller-supplied identifier. A successful value goes into ResultData and any other failure
 * becomes ErrorMessage, except UnAuthorizedException, which propagates to the caller.
 */
using Cydarex.Exceptions;
using System;
using System.Threading.Tasks;

namespace Cydarex.Infrastructure
{
    public class AggregateTask<TResult>
    {
        Task<TResult> _task;
        string _identifier;

        public AggregateTask(Task<TResult> task, string identifier)
        {
            _task = task;

            _identifier = identifier;
        }

        public async Task<AggregateTaskResult> ExecuteTask()
        {
            var aggregateResult = new AggregateTaskResult()
            {
                Identifier = _identifier
            };

            try
            {
                var result = await _task;
                aggregateResult.ResultData = result;
                return aggregateResult;
            }
            catch (UnAuthorizedException)
            {
                // Rethrown so an authorization failure stops the caller instead of being reported
                // as one item's error.
                throw;
            }
            catch (Exception ex)
            {
                aggregateResult.ErrorMessage = ex.Message;
                return aggregateResult;
            }
        }
    }

    public class AggregateTaskResult
    {
        public string Identifier { get; set; }

        public object ResultData { get; set; }

        public string ErrorMessage
        {
            get; set;
        }
    }
}
